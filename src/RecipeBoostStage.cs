using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One row of the boost-stage CSV; missing columns or non-numeric text make the constructor throw.
/// </summary>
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
        if (!string.IsNullOrEmpty(iconKey)) {
            _icon = SpriteManager.FindSprite(iconKey, true);
        }
        // float.Parse follows the current culture, so decimal separators in the CSV must suit it.
        _dialRange = float.Parse(row["dial_range"]);
        _dialFocusRadius = float.Parse(row["dial_focus_radius"]);
        _dialSpeed = float.Parse(row["dial_speed"]);
        _slowCost = float.Parse(row["slow_cost"]);
        // Value starts at 0 and is filled in only when this stage's dial is stopped.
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
