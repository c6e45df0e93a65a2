/*
 * Holds one boost stage parsed from a CSV row: an id, an optional icon, and the dial range, focus
 * radius, speed and slow cost. A missing column makes the dictionary lookup throw, and a malformed
 * number makes float.Parse throw. Value starts at 0 and is written when the player stops the
 * stage's dial.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

public class RecipeBoostStage {
    string _id;
    Sprite _icon;
    float _dialRange;
    float _dialFocusRadius;
    float _dialSpeed;
    float _value;
    float _slowCost;

    public RecipeBoostStage(Dictionary<string, string> row) {
        _id = row["id"];
        var iconKey = row["icon"];
        // An empty icon key leaves the icon null.
        if (!string.IsNullOrEmpty(iconKey)) {
            _icon = SpriteManager.FindSprite(iconKey, true);
        }
        // Parsed with the invariant culture, so the CSV uses a dot as decimal separator.
        _dialRange = float.Parse(row["dial_range"], CultureInfo.InvariantCulture);
        _dialFocusRadius = float.Parse(row["dial_focus_radius"], CultureInfo.InvariantCulture);
        _dialSpeed = float.Parse(row["dial_speed"], CultureInfo.InvariantCulture);
        _slowCost = float.Parse(row["slow_cost"], CultureInfo.InvariantCulture);
        _value = 0;
    }

    public string Id => _id;
    public Sprite Icon => _icon;
    public float DialRange => _dialRange;
    public float DialFocusRadius => _dialFocusRadius;
    public float DialSpeed => _dialSpeed;

    public float Value {
        get => _value;
        set => SetValue(value);
    }

    public float SlowCost => _slowCost;

    public void SetValue(float value) {
        if (_value != value) {
            _value = value;
        }
    }
}
