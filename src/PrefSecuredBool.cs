/*
 * A bool preference stored through PrefsManager's secured bool calls; a key string converts to one
 * implicitly.
 */
using UnityEngine;

[System.Serializable] public class PrefSecuredBool : PrefValue<bool>
{
    public PrefSecuredBool( string id ) : base(id) { }

    public static implicit operator PrefSecuredBool(string id)
    {
        return new PrefSecuredBool(id);
    }

    protected override PrefPrimitive Primitive { get { return PrefPrimitive.SecuredBool; } }
}
