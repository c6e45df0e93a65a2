using UnityEngine;
using System;

/// <summary>
/// Holds an object reference that is serialized as a string id. Subclasses map between ids and
/// objects.
/// </summary>
[Serializable]
public abstract class SerializableRef<T> : ISerializationCallbackReceiver where T : class
{
    // Identifier for serailized ref
    [SerializeField] string _objectId;

    T _object;

    public Action<T> sigObjectAboutToChange;
    public Action<T> sigObjectChanged;

    public T Object
    {
        get { return _object; }
        set
        {
            SetObject( value );
        }
    }

    // Implicit conversion of the serialized reference to it's object
    public static implicit operator T(SerializableRef<T> obj)
    {
        return obj._object;
    }

    #region ISerializationCallbackReceiver
    /// <summary>
    /// Resolves the id back to an object. An empty id gives null, and the change events fire only
    /// if the object actually differs.
    /// </summary>
    public void OnAfterDeserialize()
    {
        // If empty or undefined, object is null by default
        T obj = string.IsNullOrEmpty( _objectId ) ? null : GetObjectFromId( _objectId );

        // Update relationship in case objcct reference is different
        SetObject( obj );
    }

    public void OnBeforeSerialize()
    {
        // A null object is written as a null id.
        _objectId = _object != null ? GetIdFromObject( _object ) : null;
    }
    #endregion


    protected abstract T GetObjectFromId( string id );
    protected abstract string GetIdFromObject( T obj );


    /// <summary>
    /// The about-to-change event gets the new object, while _object still holds the old one.
    /// </summary>
    public void SetObject( T obj )
    {
        if ( _object != obj )
        {
            if ( sigObjectAboutToChange != null )
            {
                sigObjectAboutToChange( obj );
            }

            _object = obj;

            if ( sigObjectChanged != null )
            {
                sigObjectChanged( _object );
            }
        }
    }
}
