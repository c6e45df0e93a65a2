using UnityEngine;
using System.Collections;

public class RandomUVScript : MonoBehaviour
{
    //Set this in the editor
    public Material material;
    public float stepSize;

    public float timeStep;

    //Enable the coroutine when the script is enabled
    void OnEnable()
    {
        StartCoroutine("ChangeUVLoop");
    }

    //Disable the coroutine when scropt is disabled
    void OnDisable()
    {
        StopCoroutine("ChangeUVLoop");
    }

    IEnumerator ChangeUVLoop()
    {
        while (true)
        {
            RandomiseUV();
            yield return new WaitForSeconds(timeStep);
        }
    }

    void RandomiseUV()
    {
        // Gives 0, 1 or 2 per axis, so one of nine cells of stepSize spacing.
        int xIx = (int)(Random.value * 3.0f);
        int yIx = (int)(Random.value * 3.0f);

        float x = xIx * stepSize;
        float y = yIx * stepSize;
        Vector2 offset = new Vector2(x, y);
        // Changes the shared material, so every user of it shifts together.
        material.SetTextureOffset("_MainTex", offset);
    }
}
