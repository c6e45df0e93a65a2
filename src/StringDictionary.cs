/*
 * Concrete, non-generic serializable form of a string-to-string SerializableDictionary.
 */
using UnityEngine;

[System.Serializable]
public class StringDictionary : SerializableDictionary<string, string> {
}
