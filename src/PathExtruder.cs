/*
 * Offsets float 2D paths by a distance using Clipper's ClipperOffset, to thicken lines into
 * outlines or to grow and shrink polygons. Each path is scaled to integers by FixedPointScale when
 * added, with the join and end style that PathType selects. DoExtrude scales the distance by the
 * same factor and converts the result back. Call Clear between uses, since added paths accumulate
 * in _co.
 */
using System.Collections.Generic;
using UnityEngine;

using ClipperLib;

public class PathExtruder
{
    public enum PathType
    {
        OpenLineRound,
        OpenLineSquare,
        OpenLineButt,
        ClosedLineRound,
        ClosedLineSquare,
        PolygonRound,
        PolygonSquare
    }

    /// <summary>
    /// Miter limit 2, a multiple of delta, and arc tolerance 0.25 integer units; at scale 100,
    /// round arcs stray at most 0.0025 units from a true curve.
    /// </summary>
    private ClipperOffset _co = new ClipperOffset( 2.0, 0.25);
    private float _fixedPointScale = 100f;
    private IntPathPool _intPathPool = new IntPathPool();

    public float FixedPointScale
    {
        get { return _fixedPointScale; }
        set { _fixedPointScale = value; }
    }

    public void Clear()
    {
        _co.Clear();
        _intPathPool.Clear();
    }

    public void AddPath( List<Vector2> path, PathType pathType )
    {
        List<IntPoint> cpr = Handy.PathToIntPath( path, _fixedPointScale );

        JoinType joinType = JoinType.jtRound;
        EndType endType = EndType.etOpenRound;
        
        // Open types cap line ends round, square or flat. ClosedLine outlines both sides of a
        // loop, and Polygon offsets the boundary of the filled shape.
        switch( pathType )
        {
            case PathType.OpenLineRound:
                joinType = JoinType.jtRound;
                endType = EndType.etOpenRound;
                break;
            case PathType.OpenLineSquare:
                joinType = JoinType.jtSquare;
                endType = EndType.etOpenSquare;
                break;
            case PathType.OpenLineButt:
                joinType = JoinType.jtSquare;
                endType = EndType.etOpenButt;
                break;
            case PathType.ClosedLineRound:
                joinType = JoinType.jtRound;
                endType = EndType.etClosedLine;
                break;
            case PathType.ClosedLineSquare:
                joinType = JoinType.jtSquare;
                endType = EndType.etClosedLine;
                break;
            case PathType.PolygonRound:
                joinType = JoinType.jtRound;
                endType = EndType.etClosedPolygon;
                break;
            case PathType.PolygonSquare:
                joinType = JoinType.jtSquare;
                endType = EndType.etClosedPolygon;
                break;
        }

        _co.AddPath( cpr, joinType, endType );
    }

    public void AddPaths( List<List<Vector2>> paths, PathType pathType )
    {
        for ( int i = 0; i < paths.Count; i++ )
        {
            AddPath( paths[i], pathType );
        }
    }

    public void AddPaths( ListOfListOfVector2 paths, PathType pathType )
    {
        for( int i=0; i<paths.Count; i++ )
        {
            AddPath(paths[i], pathType);
        }
    }

    public ListOfListOfVector2 DoExtrude( float delta )
    {
        List<List<IntPoint>> expa = new List<List<IntPoint>>();

        // Delta is scaled as well; e.g. delta 0.5 at scale 100 offsets by 50 integer units, and a
        // negative delta shrinks polygons.
        _co.Execute( ref expa, delta * _fixedPointScale );

        return Handy.IntPathsToPaths( expa, _fixedPointScale );
    }

    public void DoExtrude( PathPool pathPool, float delta )
    {
        _intPathPool.Clear();

        _co.Execute(_intPathPool, delta * _fixedPointScale);

        Handy.IntPathsToPathsPool(pathPool, _intPathPool.Active, _fixedPointScale);
    }
    
}
