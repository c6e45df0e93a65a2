using System;
using UnityEngine;

namespace JallaDex
{
    /// <summary>
    /// One named value, merged into Attributes by id.
    /// </summary>
    [Serializable]
    public class Attribute
    {
        [SerializeField] string _id;
        [SerializeField] float _value;

        public string Id { get { return _id; } }
        public float Value { get { return _value; } }
    }
}
