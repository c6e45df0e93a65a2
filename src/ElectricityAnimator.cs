/*
 * Draws a jagged electric loop through the given points with a LineRenderer and rebuilds it every
 * 0.045 seconds from a coroutine. Every steps-th position is anchored to the next point, the final
 * position closes the loop on the first point, and the positions in between are random, jittered
 * points between their neighbouring anchors.
 */
using UnityEngine;
using System.Collections;

public class ElectricityAnimator : MonoBehaviour
{
    public int steps;
    public Transform[] points;

    LineRenderer lineRenderer;

    private Vector3 p1;
    private Vector3 p2;

    private void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        // One anchor per point plus a closing position; for example, 3 points with steps 4 give 13
        // positions, with anchors at 0, 4 and 8 and index 12 back on points[0].
        lineRenderer.positionCount = points.Length * steps + 1;
    }

    private void OnEnable()
    {
        // Stopping first keeps repeated enables from running two loops.
        StopAllCoroutines();
        StartCoroutine("UpdateAnimation");
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator UpdateAnimation()
    {
        while (true)
        {
            PositionLineRenderer();
            yield return new WaitForSeconds(0.045f);
        }
    }

    void PositionLineRenderer()
    {
        int pointsIx = 0;
        int lastPointIx = 1;

        for (int i = 0; i < lineRenderer.positionCount; i++)
        {
            //if exactly the step size away from the last point chosen, choose next point
            if (i % steps == 0)
            {
                //if looping back around, choose first point
                if (i == lineRenderer.positionCount - 1)
                {
                    lineRenderer.SetPosition(i, points[0].position);
                }
                else
                {
                    lineRenderer.SetPosition(i, points[pointsIx].position);
                    pointsIx++;
                }

                // Resets the offset so the next in-between positions measure back to this anchor.
                lastPointIx = 1;
            }
            //if using this position would leave the correct amount for the last point, do so.
            else
            {
                if (i == lineRenderer.positionCount - (steps + 1))
                {
                    lineRenderer.SetPosition(i, GetPointBetweenPoints(lineRenderer.GetPosition(i - lastPointIx), lineRenderer.GetPosition(0)));
                }
                else
                {
                    // Picks between the preceding anchor and the following anchor, which has not
                    // yet been overwritten on this pass, so it holds the value written on the
                    // previous pass.
                    lineRenderer.SetPosition(i, GetPointBetweenPoints(lineRenderer.GetPosition(i - lastPointIx), lineRenderer.GetPosition(i - lastPointIx + steps)));
                }

                lastPointIx++;
            }
        }
    }

    Vector3 GetPointBetweenPoints(Vector3 a, Vector3 b)
    {
        float value = Random.value;
        // Jitter radius grows with squared distance; for anchors 2 units apart it is 4 * 0.03 =
        // 0.12.
        float distance = (b - a).sqrMagnitude * 0.03f;
        return (Vector3.Lerp(a, b, Random.value)) + (Random.insideUnitSphere * distance);
    }
}
