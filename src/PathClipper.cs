/*
 * Wraps a Clipper instance to run boolean operations on float 2D polygons, converting points to
 * integer paths scaled by FixedPointScale and back. Callers Clear, add subject and clip paths with
 * AddPath or AddPaths, then call one of the DoClip overloads. One overload fills a PathPool and
 * the other returns a new list. _intPathPool holds the integer result between Execute and the
 * conversion back.
 */
using ClipperLib;
using System.Collections.Generic;
using UnityEngine;

public class PathClipper
{

    public enum ClipType
    {
        Difference,
        Intersection,
        Union,
        Xor
    };

    public enum PathType
    {
        Subject,
        Clip
    };

    private Clipper _c = new Clipper( );
    /// <summary>
    /// Scale applied when converting points to and from Clipper's integer coordinates. Added paths
    /// keep the scale in force when they were added, while DoClip converts back with the current
    /// one, so set it before AddPath.
    /// </summary>
    private float _fixedPointScale = 100f;
    private IntPathPool _intPathPool = new IntPathPool();

    public float FixedPointScale
    {
        get { return _fixedPointScale; }
        set { _fixedPointScale = value; }
    }

    public void Clear()
    {
        _c.Clear();
        _intPathPool.Clear();
    }

    public void AddPath( List<Vector2> path, PathType pathType )
    {
        PolyType polyType = PolyType.ptSubject;

        if ( pathType == PathType.Clip )
        {
            polyType = PolyType.ptClip;
        }

        List<IntPoint> cpr = Handy.PathToIntPath( path, _fixedPointScale );
        // Every path is added as a closed polygon.
        _c.AddPath( cpr, polyType, true );
    }

    public void AddPaths( List<List<Vector2>> paths, PathType pathType )
    {
        for ( int i = 0; i < paths.Count; i++ )
        {
            AddPath( paths[i], pathType );
        }
    }

    public void DoClip( PathPool outPool, ClipType clipType )
    {
        ClipperLib.ClipType clippLibType = ClipperLib.ClipType.ctDifference;
        // Even-odd filling decides inside or outside by crossing parity. Union switches both sets
        // to positive fill, so any region with a winding count above zero is merged.
        ClipperLib.PolyFillType subjectFillType = ClipperLib.PolyFillType.pftEvenOdd;
        ClipperLib.PolyFillType clipFillType = ClipperLib.PolyFillType.pftEvenOdd;

        if ( clipType == ClipType.Intersection )
        {
            clippLibType = ClipperLib.ClipType.ctIntersection;
        }
        else if ( clipType == ClipType.Union )
        {
            clippLibType = ClipperLib.ClipType.ctUnion;
            subjectFillType = clipFillType = ClipperLib.PolyFillType.pftPositive;
        }
        else if ( clipType == ClipType.Xor )
        {
            clippLibType = ClipperLib.ClipType.ctXor;
        }

        // The pool is cleared so that results from an earlier clip are not mixed into this one.
        _intPathPool.Clear();

        _c.Execute( clippLibType, _intPathPool, subjectFillType, clipFillType );

        Handy.IntPathsToPathsPool( outPool, _intPathPool.Active, _fixedPointScale );
    }

    public ListOfListOfVector2 DoClip( ClipType clipType )
    {
        ClipperLib.ClipType clippLibType = ClipperLib.ClipType.ctDifference;
        ClipperLib.PolyFillType subjectFillType = ClipperLib.PolyFillType.pftEvenOdd;
        ClipperLib.PolyFillType clipFillType = ClipperLib.PolyFillType.pftEvenOdd;

        if ( clipType == ClipType.Intersection )
        {
            clippLibType = ClipperLib.ClipType.ctIntersection;
        }
        else if ( clipType == ClipType.Union )
        {
            clippLibType = ClipperLib.ClipType.ctUnion;
            subjectFillType = clipFillType = ClipperLib.PolyFillType.pftPositive;
        }
        else if ( clipType == ClipType.Xor )
        {
            clippLibType = ClipperLib.ClipType.ctXor;
        }

        _intPathPool.Clear();

        _c.Execute( clippLibType, _intPathPool, subjectFillType, clipFillType );

        return Handy.IntPathsToPaths( _intPathPool.Active, _fixedPointScale );
    }
}
