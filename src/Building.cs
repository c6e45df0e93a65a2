/*
 * Builds one building definition from a table row keyed by column name, parsing numbers with the
 * invariant culture, loading its icon and prefab, and splitting a "key=value" list into a lookup.
 * Current cost and value are not stored but derived on each call: cost grows with the count bought
 * from BuildingManager, then UpgradeManager adjusts it by building type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[Serializable]
public class Building
{
    public Building(Dictionary<string, string> row, int index)
    {
        _id = row["id"];
        // A missing column makes the row lookup throw, and text that names no BuildingType member
        // makes Enum.Parse throw.
        _type = (BuildingType)Enum.Parse(typeof(BuildingType), row["type"]);
        string iconName = row["icon"];
        if (!string.IsNullOrEmpty(iconName))
        {
            _icon = SpriteManager.FindSprite(iconName, true);
        }
        _cost = float.Parse(row["cost"], CultureInfo.InvariantCulture);
        _costScale = float.Parse(row["cost_scale"], CultureInfo.InvariantCulture);
        _value = float.Parse(row["value"], CultureInfo.InvariantCulture);
        string prefabPath = row["prefabPath"];
        if (!string.IsNullOrEmpty(prefabPath))
        {
            _prefab = Resources.Load<GameObject>(prefabPath);
        }
        string data = row["data"];
        if (!string.IsNullOrEmpty(data))
        {
            // For "a=1,b=2" this stores two entries; pieces without exactly one '=' are skipped,
            // and a repeated key makes Add throw.
            foreach (string pair in data.Split(','))
            {
                string[] pairSplit = pair.Split('=');
                if (pairSplit.Length == 2)
                {
                    string key = pairSplit[0];
                    string value = pairSplit[1];
                    _data.Add(key, value);
                }
            }
        }

        _index = index;
    }

    public string Id { get { return _id; } }
    public BuildingType Type { get { return _type; } }
    public Sprite Icon { get { return _icon; } }
    public float Cost { get { return _cost; } }
    public float CostScale { get { return _costScale; } }
    public float Value { get { return _value; } }
    public GameObject Prefab { get { return _prefab; } }
    public int Index { get { return _index; } }

    public float GetCurrentCost()
    {
        float cost = _cost;
        int purchasedCount = SingletonBehaviour<BuildingManager>.Instance.GetPurchasedBuildingsCount(this);
        // Cost is base times scale once per purchase, e.g. base 10, scale 1.15, 2 bought gives 10
        // × 1.15 × 1.15 = 13.225.
        for (int i = 0; i < purchasedCount; i++)
        {
            cost *= _costScale;
        }

        // Vehicles get only VehicleCost upgrades, brewhouses get BrewhouseCost and then
        // BuildingCost, and every other type gets only BuildingCost.
        if (_type == BuildingType.BLD_VEHICLE)
        {
            cost = (float)SingletonBehaviour<UpgradeManager>.Instance.ApplyUpgrades(UpgradeTarget.VehicleCost, cost);
        }
        else
        {
            if (_type == BuildingType.BLD_BREWHOUSE)
            {
                cost = (float)SingletonBehaviour<UpgradeManager>.Instance.ApplyUpgrades(UpgradeTarget.BrewhouseCost, cost);
            }
            cost = (float)SingletonBehaviour<UpgradeManager>.Instance.ApplyUpgrades(UpgradeTarget.BuildingCost, cost);
        }

        return cost;
    }

    public float GetCurrentValue()
    {
        float value = _value;
        BuildingTypeInfo typeInfo = SingletonBehaviour<BuildingManager>.Instance.GetBuildingTypeInfo(_type);
        // With no type info the base value is returned unchanged.
        if (typeInfo != null)
        {
            value = (float)SingletonBehaviour<UpgradeManager>.Instance.ApplyUpgrades(typeInfo.UpgradeTarget, value);
        }

        return value;
    }

    public int GetInt(string key)
    {
        int value = 0;
        // A missing key logs an error and yields 0; int.Parse here uses the current culture and
        // throws on non-numeric text.
        if (_data.ContainsKey(key))
        {
            value = int.Parse(_data[key]);
        }
        else
        {
            Debug.LogErrorFormat("No value for '{0}' in '{1}'", key, _id);
        }

        return value;
    }

    #region Private And Protected Members

    [SerializeField]
    private string _id;
    [SerializeField]
    private BuildingType _type;
    [SerializeField]
    private Sprite _icon;
    [SerializeField]
    private float _cost;
    [SerializeField]
    private float _costScale;
    [SerializeField]
    private float _value;
    [SerializeField]
    private GameObject _prefab;
    [SerializeField]
    private int _index;
    /// <summary>
    /// Filled only by the constructor; Unity's serializer does not store dictionaries.
    /// </summary>
    private Dictionary<string, string> _data = new Dictionary<string, string>();

    #endregion
}
