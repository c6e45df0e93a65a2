using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A research modifier loaded from a CSV row with "id" and "score" columns.
/// </summary>
public class RecipeTweak
{
    private string _id;
    private Color _color;
    private float _score;

    public RecipeTweak(Dictionary<string, string> row)
    {
        _id = row["id"];
        // Seeding from the id's hash gives each tweak a hue from its id, but it also reseeds the
        // global UnityEngine.Random for later callers.
        Random.InitState(_id.GetHashCode());
        _color = new ColorHSL(Random.value, 0.5f, 0.5f, 1f);

        // Throws if the score column is not a number in the invariant culture.
        _score = float.Parse(row["score"], CultureInfo.InvariantCulture);
    }

    public string Id { get { return _id; } }
    public Color Color { get { return _color; } }
    public float Score { get { return _score; } }

}
