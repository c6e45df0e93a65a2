/*
 * Lets a decimal survive Unity serialization. The unserialized _value is copied into _data as the
 * four ints of decimal.GetBits before saving, and rebuilt from them after loading.
 */
using System;
using UnityEngine;

[Serializable]
public struct UberDecimal : ISerializationCallbackReceiver {
    private decimal _value;

    [SerializeField]
    private int[]   _data;

    public UberDecimal(decimal value) {
        _value = value;
        _data = null;
        
    }

    public decimal Value {
        get { return _value; }
        set { _value = value; }
    }

    public static implicit operator UberDecimal(decimal value) {
        return new UberDecimal(value);
    }

    public static implicit operator UberDecimal(int value) {
        return new UberDecimal(value);
    }

    public static implicit operator decimal(UberDecimal src) {
        return src.Value;
    }

    public void OnBeforeSerialize() {
        _data = decimal.GetBits(_value);
    }

    public void OnAfterDeserialize() {
        // Data of any other shape leaves _value as it was. For example, 1.5m is stored as {15, 0,
        // 0, 65536}.
        if (_data != null && _data.Length == 4) {
            _value = new decimal(_data);
        }
    }
}
