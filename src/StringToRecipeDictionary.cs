/*
 * Declares a serializable dictionary type that maps string keys to Recipe values.
 */
using UnityEngine;
using JallaDex;

[System.Serializable]
public class StringToRecipeDictionary : SerializableDictionary<string, Recipe> { }
