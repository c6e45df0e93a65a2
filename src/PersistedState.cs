/*
 * Holds save data as a string-to-string map that is written to and read from JSON with
 * JsonUtility. Numbers are stored as their ToString text and lists as JsonHelper JSON. Restore
 * overwrites an object's fields from JSON stored under a key, and every file write also passes the
 * JSON to sigOnWriteToFile.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

public class PersistedState
{
	/// <summary>
	/// SerializableDictionary is used because JsonUtility does not serialize a plain Dictionary.
	/// </summary>
	SerializableDictionary<string, string> _lookup = new SerializableDictionary<string, string>();

    public static Action<string> sigOnWriteToFile;

	public PersistedState()
	{ }

	public void Clear()
	{
		_lookup.Clear();
	}

	public void WriteToFile( string filename )
	{
        string json = JsonUtility.ToJson( _lookup );

		File.WriteAllText( filename, json );

		if(sigOnWriteToFile != null)
		{
			sigOnWriteToFile (json);
		}
    }

	/// <summary>
	/// The map is cleared first, so a missing file leaves it empty and the method returns false.
	/// </summary>
	public bool ReadFromFile( string filename )
	{
		bool dataRead = false;
		_lookup.Clear();

		if ( File.Exists( filename ) )
		{
            string json = File.ReadAllText( filename );

            JsonUtility.FromJsonOverwrite( json, _lookup );

            dataRead = true;
		}

		return dataRead;
	}

	public void ReadFromString(string data)
	{
		_lookup.Clear();

        JsonUtility.FromJsonOverwrite( data, _lookup );
    }

	public bool HasKey(string key)
	{
		return _lookup.ContainsKey( key );
	}

	public void SetString(string key, string value)
	{
        // Adds a new entry if it doesn't exist
        _lookup[key] = value;
	}

	public string GetString(string key, string defaultValue = null)
	{
		string value = defaultValue;
		if ( _lookup.ContainsKey( key ) )
		{
			value = _lookup[key];
		}

		return value;
	}


    /// <summary>
    /// An absent key leaves the object untouched; FromJsonOverwrite changes only the fields present
    /// in the JSON.
    /// </summary>
    public void Restore( string key, object objectToOverwrite )
    {
        if ( HasKey( key ) )
        {
            string json = GetString( key );
            JsonUtility.FromJsonOverwrite( json, objectToOverwrite );
        }
    }

    #region Lists
    public void SetList<T>( string key, List<T> value )
	{
        string json = JsonHelper.ToJson( value );
        SetString( key, json );
	}

    /// <summary>
    /// Returns null, not an empty list, when the key is missing or holds an empty string.
    /// </summary>
    public List<T> GetList<T>(string key)
	{
        List<T> value = null;

        string json = GetString( key );
        if ( string.IsNullOrEmpty(json) == false )
        {
            value = JsonHelper.FromJsonList<T>( json );
        }

		return value;
	}

	public void SetStrings(string key, List<string> strings)
	{
		SetList( key, strings );
	}

	public List<string> GetStrings(string key)
	{
		return GetList<string>(key);
	}
    #endregion

    #region Value types
    public void SetDouble(string key, double value)
	{
        SetString( key, value.ToString() );
	}

	public	double GetDouble(string key, double defaultValue = 0)
	{
		double value = defaultValue;
		if ( HasKey( key ) )
		{
			string valueStr = GetString( key );
			double.TryParse( valueStr, out value );
		}

		return value;
	}
    
	public void SetInt(string key, int value)
	{
        SetString(key, value.ToString());
	}

	public int GetInt(string key, int defaultValue = 0)
	{
		int value = defaultValue;
		if (HasKey(key))
		{
			string valueStr = GetString(key);
			int.TryParse(valueStr, out value);
		}

		return value;
	}
    #endregion
}
