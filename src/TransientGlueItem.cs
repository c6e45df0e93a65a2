/*
 * Binds one reflected property to one Transient value in both directions. Connect subscribes to
 * Transient changes for the id and to the link item's change signal, then syncs one side to the
 * other according to _initWithTransientValue. Each direction reads and writes with the accessor
 * matching the property type. Disconnect removes both subscriptions.
 */
using System;
using UnityEngine;

[Serializable]
public class TransientGlueItem
{
    // SERIALIZE FIELDS

    [SerializeField] private string _propertyId;
    [SerializeField] private string _transientId;
    [SerializeField] private bool _initWithTransientValue;

    // MEMBERS

    private TransientLinkItem _linkItem;

    // PROPERTIES

    public string PropertyId { get { return _propertyId; } }
    public string TransientId { get { return _transientId; } }
    public bool InitWithTransientValue { get { return _initWithTransientValue; } set { _initWithTransientValue = value; } }

    // PUBLIC METHODS

    public void Connect(TransientLinkItem linkItem)
    {
        // Connecting the same link item again returns early so the callbacks are not added twice.
        if (_linkItem == linkItem)
        {
            return;
        }

        _linkItem = linkItem;

        Transient.AddChangedCallback(_transientId, OnTransientValueChanged);
        _linkItem.sigPropertyValueChanged += OnPropertyValueChanged;

        // The initial sync picks a source: either the Transient value overwrites the property, or
        // the property's current value is written to Transient.
        if (_initWithTransientValue)
        {
            OnTransientValueChanged(_transientId);
        }
        else
        {
            OnPropertyValueChanged(_linkItem);
        }
    }

    public void Disconnect(TransientLinkItem linkItem)
    {
        // This uses the stored link item rather than the argument, so Connect must have been
        // called first.
        Transient.RemoveChangedCallback(_transientId, OnTransientValueChanged);
        _linkItem.sigPropertyValueChanged -= OnPropertyValueChanged;
        _linkItem = null;
    }

    // PRIVATE METHODS

    void OnTransientValueChanged(string id)
    {
        if (_linkItem != null)
        {
            // Only six property types are handled, and others are left unchanged; missing
            // Transient values fall back to zero, false or an empty string.
            if (_linkItem.PropertyInfo.PropertyType == typeof(int))
            {
                // SetValue raises sigPropertyValueChanged only when the value differs, so this
                // write may echo once through OnPropertyValueChanged back to Transient, and a
                // repeat of the same value stops there.
                _linkItem.SetValue(Transient.GetInt(id, 0));
            }
            else if (_linkItem.PropertyInfo.PropertyType == typeof(decimal))
            {
                _linkItem.SetValue(Transient.GetDecimal(id, 0m));
            }
            else if (_linkItem.PropertyInfo.PropertyType == typeof(float))
            {
                _linkItem.SetValue(Transient.GetFloat(id, 0f));
            }
            else if (_linkItem.PropertyInfo.PropertyType == typeof(double))
            {
                _linkItem.SetValue(Transient.GetDouble(id, 0d));
            }
            else if (_linkItem.PropertyInfo.PropertyType == typeof(bool))
            {
                _linkItem.SetValue(Transient.GetBool(id, false));
            }
            else if (_linkItem.PropertyInfo.PropertyType == typeof(string))
            {
                _linkItem.SetValue(Transient.GetString(id, string.Empty));
            }
        }
    }

    /// <summary>
    /// This is the sigPropertyValueChanged handler; it ignores its argument and uses the connected
    /// _linkItem.
    /// </summary>
    public void OnPropertyValueChanged(TransientLinkItem linkItem)
    {
        if (_linkItem != null)
        {
            // Only int, decimal, float, double, bool and string properties are written back to
            // Transient.
            if (_linkItem.PropertyInfo.PropertyType == typeof(int))
            {
                int intValue = _linkItem.GetValue<int>();
                Transient.SetInt(_transientId, intValue);
            }
            else if (_linkItem.PropertyInfo.PropertyType == typeof(decimal))
            {
                decimal decValue = _linkItem.GetValue<decimal>();
                Transient.SetDecimal(_transientId, decValue);
            }
            else if (_linkItem.PropertyInfo.PropertyType == typeof(float))
            {
                float floatValue = _linkItem.GetValue<float>();
                Transient.SetFloat(_transientId, floatValue);
            }
            else if (_linkItem.PropertyInfo.PropertyType == typeof(double))
            {
                double doubleValue = _linkItem.GetValue<double>();
                Transient.SetDouble(_transientId, doubleValue);
            }
            else if (_linkItem.PropertyInfo.PropertyType == typeof(bool))
            {
                bool boolValue = _linkItem.GetValue<bool>();
                Transient.SetBool(_transientId, boolValue);
            }
            else if (_linkItem.PropertyInfo.PropertyType == typeof(string))
            {
                string stringValue = _linkItem.GetValue<string>();
                Transient.SetString(_transientId, stringValue);
            }
        }
    }
}
