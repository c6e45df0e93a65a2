/*
 * Wraps one property of one object through reflection. GetValue reads the property and casts it.
 * SetValue writes only when the property is writable and the new value differs, then raises
 * sigPropertyValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class TransientLinkItem
{
    // MEMBERS

    private string _id;
    private object _obj;
    private PropertyInfo _propertyInfo;

    // EVENTS

    public Action<TransientLinkItem> sigPropertyValueChanged;

    // PROPERTIES

    public string Id { get { return _id; } }
    public object Obj { get { return _obj; } }
    public PropertyInfo PropertyInfo { get { return _propertyInfo; } }

    // CONSTRUCTION

    public TransientLinkItem(string id, object obj, PropertyInfo propertyInfo)
    {
        _id = id;
        _obj = obj;
        _propertyInfo = propertyInfo;
    }

    // PUBLIC METHODS

    public T GetValue<T>()
    {
        return (T)_propertyInfo.GetValue(_obj, null);
    }

    public bool SetValue<T>(T value)
    {
        bool valueChanged = false;
        // EqualityComparer<T>.Default lets an unchanged value skip both the write and the signal;
        // e.g. setting 5 on a property already holding 5 returns false.
        if (_propertyInfo.CanWrite && !EqualityComparer<T>.Default.Equals(GetValue<T>(), value))
        {
            _propertyInfo.SetValue(_obj, value, null);
            valueChanged = true;
        }

        if (valueChanged && sigPropertyValueChanged != null)
        {
            sigPropertyValueChanged(this);
        }

        return valueChanged;
    }
}
