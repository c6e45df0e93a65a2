/*
 * Static layer over Unity PlayerPrefs that stores typed values, raises change events and keeps
 * encrypted variants of numbers and strings. Each setter records the key's type in _keysLookup,
 * reads whether the key exists and its old value through the matching getter, writes, and then
 * raises OnPrefValueChanged only when the key was new or the value differs. Secured values are
 * encrypted by Crypto with a key joined from a public key generated once and saved in PlayerPrefs,
 * _privateKey and the pref key, and are stored as Base64 text. CheckPublicKey runs before each
 * encrypt or decrypt so the public key is loaded. Secured float, int and bool are all stored as
 * the 8 bytes of a double.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using System.Text;

public class PrefsManager
{
	private static string _publicKey = string.Empty;
	private static string _privateKey = "PRIVATE_KEY_PLACEHOLDER";
	
	/// <summary>
	/// Per-key callback chains; a key gets an entry on its first AddChangedCallback and keeps it
	/// even after all its callbacks are removed.
	/// </summary>
	private static Dictionary<string, Action<string>> _valueChangedSignals = new Dictionary<string, Action<string>>();
	public static Action<string, PrefPrimitive> sigPrefValueChanged;
	public static Action<string> sigPrefValueDeleted;
	
	/// <summary>
	/// First primitive type seen for each key; a later use with another type only logs an error and
	/// does not replace it.
	/// </summary>
	private static Dictionary<string, PrefPrimitive> _keysLookup = new Dictionary<string, PrefPrimitive>();
	
	public static Dictionary<string, PrefPrimitive> KeysLookup
	{
		get { return _keysLookup; }
	}
	
	public static void ResetAll()
	{
		// Also removes the stored PublicKey, so the next CheckPublicKey generates and saves a new
		// one.
		PlayerPrefs.DeleteAll();
	}
	
	private static void CheckPublicKey()
	{
		if (PlayerPrefs.HasKey("PublicKey"))
		{
			_publicKey = PrefsManager.GetStringInternal("PublicKey");
		}
		else
		{
			// Each random byte is taken modulo the 62 allowed characters; for example byte 200
			// gives 200 % 62 = 14, which is 'o'.
			const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			int charAmount = 32;
			StringBuilder stringBuilder = new StringBuilder();
			byte[] randomBytes = new byte[charAmount];
			using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider())
			{
				random.GetBytes(randomBytes);
			}
			for (int i = 0; i < charAmount; i++)
			{
				stringBuilder.Append(chars[randomBytes[i] % chars.Length]);
			}
			_publicKey = stringBuilder.ToString();
			// Saved so that later runs keep using the same key for values already encrypted with
			// it.
			PrefsManager.SetStringInternal("PublicKey", _publicKey);
		}
	}
	
	public static void AddChangedCallback(string key, Action<string> callback)
	{
		if (!_valueChangedSignals.ContainsKey(key))
		{
			_valueChangedSignals.Add(key, null);
		}
		
		// Adding null first lets += combine onto an existing entry; a callback added twice runs
		// twice.
		_valueChangedSignals[key] += callback;
	}
	
	public static void RemoveChangedCallback(string key, Action<string> callback)
	{
		// Throws KeyNotFoundException for a key that never had a callback added.
		_valueChangedSignals[key] -= callback;
	}
	
	private static void OnPrefValueChanged(string key, PrefPrimitive primitive)
	{
		if (_valueChangedSignals.ContainsKey(key))
		{
			// Per-key listeners receive only the key; the global signal after them also receives
			// the primitive type.
			_valueChangedSignals[key].CallIfExists(key);
		}
		
		sigPrefValueChanged.CallIfExists(key, primitive);
	}

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(key);
		sigPrefValueDeleted.CallIfExists(key);
	}
	
	public static PrefPrimitive GetPrimitiveType(string key)
	{
		PrefPrimitive primitive = PrefPrimitive.None;
		if (_keysLookup.ContainsKey(key))
		{
			primitive = _keysLookup[key];
		}
		return primitive;
	}
	
	public static void UpdateKeyLookup(string key, PrefPrimitive primitive)
	{
		if (!_keysLookup.ContainsKey(key))
		{
			_keysLookup[key] = primitive;
		}
		else if (_keysLookup[key] != primitive)
		{
			Debug.LogErrorFormat("PrefsManager: The key {0} is being used for more than one primitive type ({1} and {2})!", key, _keysLookup[key], primitive);
		}
	}
	
	public static void SetFloat(string key, float value)
	{
		UpdateKeyLookup(key, PrefPrimitive.Float);
		bool exists = PlayerPrefs.HasKey(key);
		// Read before the write; together with the exists flag, a first write raises a change even
		// when the value equals the 0 default.
		float oldValue = GetFloat(key);
		PlayerPrefs.SetFloat(key, value);
		if (!exists || oldValue != value)
			OnPrefValueChanged(key, PrefPrimitive.Float);
	}
	
	public static float GetFloat(string key, float defaultValue = 0f)
	{
		UpdateKeyLookup(key, PrefPrimitive.Float);
		return PlayerPrefs.GetFloat(key, defaultValue);
	}

	public static void SetDouble(string key, double value)
	{
		UpdateKeyLookup(key, PrefPrimitive.Double);
		bool exists = PlayerPrefs.HasKey(key);
		double oldValue = GetDouble(key);
		// PlayerPrefs has only int, float and string slots, so the double is stored as its
		// ToString text.
		PlayerPrefs.SetString(key, value.ToString());
		if (!exists || oldValue != value)
			OnPrefValueChanged(key, PrefPrimitive.Double);
	}

	public static double GetDouble(string key, double defaultValue = 0.0d)
	{
		UpdateKeyLookup(key, PrefPrimitive.Double);
		double value = defaultValue;
		if (PlayerPrefs.HasKey(key))
		{
			string stringValue = PlayerPrefs.GetString(key);
			// On a parse failure TryParse sets value to 0, not to defaultValue.
			Double.TryParse(stringValue, out value);
		}
		return value;
	}

    private static string EncryptValue(string key, double value)
    {
		CheckPublicKey();
		byte[] toEncrypt = BitConverter.GetBytes(value);
		// Decrypt is called with the same joined string, so a value decodes only under the pref
		// key it was written with.
		byte[] encrypted = Crypto.Encrypt(toEncrypt, _publicKey + _privateKey + key);
		
		return Convert.ToBase64String(encrypted);
    }
	
    private static string EncryptValue(string key, string value)
    {
		CheckPublicKey();
		byte[] toEncrypt = Encoding.UTF8.GetBytes(value);
		byte[] encrypted = Crypto.Encrypt(toEncrypt, _publicKey + _privateKey + key);
		
		return Convert.ToBase64String(encrypted);
    }

	public static void SetSecuredString(string key, string value)
	{
		UpdateKeyLookup(key, PrefPrimitive.SecuredString);
		bool exists = PlayerPrefs.HasKey(key);
		string oldValue = GetSecuredString(key);
		string encrypted = EncryptValue(key, value);
		SetStringInternal(key, encrypted);
		if (!exists || oldValue != value)
			OnPrefValueChanged(key, PrefPrimitive.SecuredString);
	}

	/// <summary>
	/// Unlike the numeric getters, this records no type in _keysLookup; only SetSecuredString does.
	/// A missing key returns defaultValue without decrypting.
	/// </summary>
	public static string GetSecuredString(string key, string defaultValue = "")
	{
		CheckPublicKey();
		if (!PlayerPrefs.HasKey(key))
			return defaultValue;
		
		string value = defaultValue;
		string encrypted = PrefsManager.GetStringInternal(key);
		
		try
		{   
			byte[] fromEncrypt = Convert.FromBase64String(encrypted);
			byte[] decrypted = Crypto.Decrypt(fromEncrypt, _publicKey + _privateKey + key);
			value = Encoding.UTF8.GetString(decrypted);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Error decrypting pref " + key + " - reverting to default value");	
			// A value that is not valid Base64 or fails to decrypt is deleted, so the next read
			// returns defaultValue straight from the HasKey check.
			PlayerPrefs.DeleteKey(key);
		}

		return value;
	}
	
	public static void SetSecuredFloat(string key, float value)
	{
		UpdateKeyLookup(key, PrefPrimitive.SecuredFloat);
		bool exists = PlayerPrefs.HasKey(key);
		float oldValue = GetSecuredFloat(key);
		string encrypted = EncryptValue(key, value);
		SetStringInternal(key, encrypted);
		if (!exists || oldValue != value)
			OnPrefValueChanged(key, PrefPrimitive.SecuredFloat);
	}

	public static float GetSecuredFloat(string key, float defaultValue = 0f)
	{
		UpdateKeyLookup(key, PrefPrimitive.SecuredFloat);
		// Secured floats are stored as doubles and narrowed back here; 0.1f reads back as 0.1f,
		// because widening a float to double is exact.
		return (float)GetSecuredDoubleInternal(key, defaultValue);
	}

	public static void SetSecuredDouble(string key, double value)
	{
		UpdateKeyLookup(key, PrefPrimitive.SecuredDouble);
		bool exists = PlayerPrefs.HasKey(key);
		double oldValue = GetSecuredDouble(key);
		string encrypted = EncryptValue(key, value);
		SetStringInternal(key, encrypted);
		if (!exists || oldValue != value)
			OnPrefValueChanged(key, PrefPrimitive.SecuredDouble);
	}
	
	public static double GetSecuredDouble(string key, double defaultValue = 0.0d)
	{
		UpdateKeyLookup(key, PrefPrimitive.SecuredDouble);
		return GetSecuredDoubleInternal(key, defaultValue);
	}
	
	/// <summary>
	/// Shared decoder for every numeric secured type: decode the Base64, decrypt, then read the
	/// first 8 bytes as a double.
	/// </summary>
	public static double GetSecuredDoubleInternal(string key, double defaultValue)
	{
		CheckPublicKey();
		if (!PlayerPrefs.HasKey(key))
			return defaultValue;
		
		string encrypted = PrefsManager.GetStringInternal(key);

		double value = defaultValue;
		
		try
		{   
			byte[] fromEncrypt = Convert.FromBase64String(encrypted);
			byte[] decrypted = Crypto.Decrypt(fromEncrypt, _publicKey + _privateKey + key);
			value = BitConverter.ToDouble(decrypted, 0);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Error decrypting pref " + key + " - reverting to default value");	
			PlayerPrefs.DeleteKey(key);
		}
		
		return value;
	}
	
	public static void SetBool(string key, bool value)
	{
		UpdateKeyLookup(key, PrefPrimitive.Bool);
		bool exists = PlayerPrefs.HasKey(key);
		bool oldValue = GetBool(key);
		PlayerPrefs.SetInt(key, value ? 1 : 0);
		if (!exists || oldValue != value)
			OnPrefValueChanged(key, PrefPrimitive.Bool);
	}
	
	public static bool GetBool(string key, bool defaultValue = false)
	{
		UpdateKeyLookup(key, PrefPrimitive.Bool);
		int defaultIntValue = defaultValue ? 1 : 0;
		return PlayerPrefs.GetInt(key, defaultIntValue) != 0;
	}
	
	public static void SetInt(string key, int value)
	{
		UpdateKeyLookup(key, PrefPrimitive.Int);
		bool exists = PlayerPrefs.HasKey(key);
		int oldValue = GetInt(key);
		PlayerPrefs.SetInt(key, value);
		if (!exists || oldValue != value)
			OnPrefValueChanged(key, PrefPrimitive.Int);
	}
	
	public static int GetInt(string key, int defaultValue = 0)
	{
		UpdateKeyLookup(key, PrefPrimitive.Int);
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public static void SetSecuredInt(string key, int value)
	{
		UpdateKeyLookup(key, PrefPrimitive.SecuredInt);
		bool exists = PlayerPrefs.HasKey(key);
		int oldValue = GetSecuredInt(key);
		// The int converts implicitly to double and selects the double overload of EncryptValue,
		// so GetSecuredInt can decode it through GetSecuredDoubleInternal.
		string encrypted = EncryptValue(key, value);
		SetStringInternal(key, encrypted);
		if (!exists || oldValue != value)
			OnPrefValueChanged(key, PrefPrimitive.SecuredInt);
	}
	
	public static int GetSecuredInt(string key, int defaultValue = 0)
	{
		UpdateKeyLookup(key, PrefPrimitive.SecuredInt);
		// The cast to int truncates toward zero; a stored 7 comes back exactly, because every int
		// fits in a double.
		return (int)GetSecuredDoubleInternal(key, (float)defaultValue);
	}

    public static void SetSecuredBool(string key, bool value)
    {
		UpdateKeyLookup(key, PrefPrimitive.SecuredBool);
		bool exists = PlayerPrefs.HasKey(key);
		bool oldValue = GetSecuredBool(key);
		string encrypted = EncryptValue(key, value ? 1 : 0);
		SetStringInternal(key, encrypted);
		if (!exists || oldValue != value)
			OnPrefValueChanged(key, PrefPrimitive.SecuredBool);
    }

    public static bool GetSecuredBool(string key, bool defaultValue = false)
    {
		UpdateKeyLookup(key, PrefPrimitive.SecuredBool);
        // True only for a stored 1; any other decoded number, such as 0 or 2, reads as false.
        return GetSecuredDoubleInternal(key, defaultValue ? 1 : 0) == 1;
    }

    public static void SetString(string key, string value)
	{
		UpdateKeyLookup(key, PrefPrimitive.String);
		// There is no exists check here: with the "" default, writing "" to a missing key raises
		// no change event.
		string oldValue = GetStringInternal(key);
		SetStringInternal(key, value);
		if (oldValue != value)
			OnPrefValueChanged(key, PrefPrimitive.String);
	}

    /// <summary>
    /// Writes without a type record or change event; the secured setters and CheckPublicKey use it
    /// for ciphertext and for the public key.
    /// </summary>
    public static void SetStringInternal(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }
	
	public static string GetString(string key, string defaultValue = "")
	{
		UpdateKeyLookup(key, PrefPrimitive.String);
		return GetStringInternal(key, defaultValue);
	}

    private static string GetStringInternal(string key, string defaultValue = "")
    {
		return PlayerPrefs.GetString(key, defaultValue);
    }
}
