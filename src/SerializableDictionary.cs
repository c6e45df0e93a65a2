/*
 * Lets Unity serialize a Dictionary by copying keys and values into two parallel lists before
 * serialization and rebuilding from them afterward; since Add is used, a duplicate key throws, and
 * _values needs an entry for every key.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [SerializeField]
    List<TKey> _keys;

    [SerializeField]
    List<TValue> _values;

    public void OnBeforeSerialize()
    {
        _keys = this.Keys.ToList();
        _values = this.Values.ToList();
    }

    public void OnAfterDeserialize()
    {
        this.Clear();

        for (int i = 0; i < _keys.Count; ++i)
        {
            this.Add(_keys[i], _values[i]);
        }
    }
}
