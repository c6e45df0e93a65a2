/*
 * Loads translation tables from CSV text assets into rows keyed by column header, works out the
 * list of language columns, and builds an id-to-text lookup for the current language. On startup
 * the instance picks a language from the system language. Each language change rebuilds the lookup
 * and raises the static sigLanguageChanged signal so listeners can re-localize. The static helpers
 * go through the singleton and return the id itself when there is no instance, the component is
 * disabled or the key is missing. ParseAndLocalize expands {loc:id} and {name} tokens inside a
 * larger string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


[ExecuteInEditMode]

public class LocalizationManager : SingletonBehaviour<LocalizationManager>
{
	/// <summary>
	/// The language last applied. SetLanguage compares against it, so repeated calls with the same
	/// value skip the rebuild and the signal.
	/// </summary>
	private string _language;

	public enum LocalizeOption 
	{
		Default,
		SpacesForNewLines
	}

	public List<TextAsset> csvFiles = new List<TextAsset>();
	/// <summary>
	/// Editable in the inspector. Update passes it through SetLanguage, so a change here takes
	/// effect on the next Update.
	/// </summary>
	[SerializeField] private string language = "en-US";
	[SerializeField] private List<string> _languages = new List<string>();

	/// <summary>
	/// One dictionary per CSV row, keyed by column header. Every row needs an "id" entry, which
	/// RebuildLookup and LocalizeForLanguage read directly.
	/// </summary>
	private List<Dictionary<string,string>> _rows = new List<Dictionary<string, string>>();
	private Dictionary<string,string> _lookup = new Dictionary<string,string>();
	private StringBuilder _sb = new StringBuilder();


	public string Language { get { return _language; } }
	public List<string> Languages { get { return _languages; } }


	// change language delegate
	static public System.Action sigLanguageChanged;

	protected override void Awake()
	{
		base.Awake();

		// A second manager destroys its whole GameObject and skips initialization, so only the
		// stored instance loads the tables.
		if (this != _instance) {
			Destroy (gameObject);
			return;
		}

		CoreInit ();

		if (Application.isPlaying)
			DontDestroyOnLoad(gameObject);
	}
	
	void CoreInit()
	{
		// Tables load before the language is chosen, so the SetLanguage call below has rows to
		// build from. On a fresh instance _language is still null, so that first call always
		// rebuilds and signals.
		ReloadLanguages ();
		
		// Set default language
		switch (Application.systemLanguage)
		{
		case SystemLanguage.French:
			language = "fr-FR";
			break;
			
		case SystemLanguage.German:
			language = "de-DE";
			break;
			
		case SystemLanguage.Spanish:
			language = "es-ES";
			break;
			
			
		case SystemLanguage.Italian:
			language = "it-IT";
			break;
			
		case SystemLanguage.Polish:
			language = "pl-PL";
			break;
			
		case SystemLanguage.Russian:
			language = "ru-RU";
			break;
			
		case SystemLanguage.Chinese:
		case SystemLanguage.ChineseSimplified:
			language = "zh-CN";
			break;
			
		case SystemLanguage.ChineseTraditional:
			language = "zh-TW";
			break;
			
		case SystemLanguage.Portuguese:
			language = "pt-BR";
			break;
			
		case SystemLanguage.Japanese:
			language = "ja-JP";
			break;
			
		default:
			language = "en-US";
			break;
		}
		
		SetLanguage(language);
	}

	protected void OnDisable()
	{
		// While disabled the lookup stays empty, so HasKey reports false and Localize returns ids
		// unchanged until OnEnable rebuilds it.
		_lookup.Clear();
	}

	protected void OnEnable()
	{
		RebuildLookup();
	}
	
	void Update()
	{
		SetLanguage(language);
	}

	public void SetLanguage(string language)
	{
		if (_language != language) {
			// Both fields are set so that Update's later call with the serialized value matches
			// _language and does nothing.
			this.language = language;
			_language = language;
			
			RebuildLookup();
			
			// Language changed
			if (sigLanguageChanged != null)
				sigLanguageChanged();
		}
	}

	public void NextLanguage()
	{
		if (_languages.Count > 1) {
			// Wraps around the list. A current language missing from the list gives IndexOf -1, so
			// the first language is chosen. With three languages, index 2 goes to (2+1)%3 = 0.
			int next = (_languages.IndexOf(_language) + 1) % _languages.Count;
			SetLanguage(_languages[next]);
		}
	}
	
	void ParseCSVText(string csvText)
	{
		CSVTools.ParseCSV(csvText, _rows);
		
		for (int i=0; i<_rows.Count; i++) {
			if (i == 0) {
				// Only the keys of the first row in _rows are read, so the language columns come
				// from that row's headers. "id" is skipped, and names already listed are not added
				// again.
				Dictionary<string,string>.KeyCollection keys = _rows[i].Keys;
				foreach (string k in keys) {
					if (k == "id")
						continue;
					
					if (!_languages.Contains(k))
						_languages.Add(k);
				}
			}
		}
	}

	void ReloadLanguages()
	{
		_languages.Clear();
		_rows.Clear();
		
		for (int i=0; i<csvFiles.Count; i++) {
			 
			// Empty slots in the inspector list are skipped.
			if (csvFiles[i] == null)
				continue;
			
			ParseCSVText(csvFiles[i].text);
		}
		
		this.RebuildLookup();
	}
	
	
	void RebuildLookup()
	{
		_lookup.Clear();

		for (int i=0; i<_rows.Count; i++) {

			string id = _rows[i]["id"];
			string text;

			// Translation not available for our language
			if (!_rows[i].ContainsKey(this.language)) {
				Debug.LogError(string.Format("No {0} translation for {1}!", this.language, id));
				text = _rows[i][_languages[0]];
			}
			else {
				text = _rows[i][this.language];
			}

			text = PrepareForDisplay(text);
			// Assigned through the indexer, so a later row with a duplicate id overwrites the
			// earlier one.
			_lookup[id] = text;
		}
	}

	// Prepare new lines and other escape characters for display in unity text fields
	private string PrepareForDisplay(string value)
	{
		value = value.Replace("<nl>", "\n");
		value = value.Replace("<br>", "\n");

		return value;
	}

	private bool HasKeyInternal(string id)
	{
		return enabled ? _lookup.ContainsKey(id) : false;
	}

	public string LocalizeInternal(string id, UnityEngine.Object from = null)
	{
		// is failsafe
		if (!enabled || string.IsNullOrEmpty(id))
			return id;

		// try to locate loc_string
		if(_lookup.ContainsKey(id)) {
			return _lookup[id];
		}

		return id;
	}

	public string LocalizeForLanguage(string id, string language, LocalizationManager.LocalizeOption localizeOption = LocalizationManager.LocalizeOption.Default)
	{
		if (id == string.Empty) return id;

		for (int i=0; i<_rows.Count; i++) {
			// Scans the raw rows instead of the lookup, so any language column can be read without
			// switching languages. The first row whose id matches wins.
			if (_rows[i]["id"] == id && _rows[i].ContainsKey(language)) {
				string text = _rows[i][language];
				text = PrepareForDisplay(text);
				if (localizeOption == LocalizationManager.LocalizeOption.SpacesForNewLines)
				{
					// Applied after PrepareForDisplay, so "A<br>B" becomes "A\nB" and then "A B".
					text = text.Replace('\n', ' ');
				}
				return text;
			}
		}

		Debug.LogError(string.Format("No {0} translation for {1}!", language, id));
		return id;
	}

	//--------------------------
	// Static
	//--------------------------
	public static bool HasKey(string id)
	{
		return Instance != null ? SingletonBehaviour<LocalizationManager>.Instance.HasKeyInternal(id) : false;
	}

	public static string Localize(string id, UnityEngine.Object from = null)
	{
		return Instance != null ? SingletonBehaviour<LocalizationManager>.Instance.LocalizeInternal(id, from) : id;
	}
	
	
	public static string LocalizeFormat(string id, params object[] args)
	{
		if (Instance != null && !string.IsNullOrEmpty(id)) {
			// For a missing key LocalizeInternal returns the id, so the id itself is used as the
			// format string.
			return string.Format(SingletonBehaviour<LocalizationManager>.Instance.LocalizeInternal(id), args);
		}
		
		return id;
	}

	/// <summary>
	/// Parses the and localize text with embedded values and loc tags
	/// </summary>
	/// <param name="text">Text.</param>
	/// <param name="values">Values.</param>
	public string ParseAndLocalize(string text, Dictionary<string, string> values)
	{
		// begin replace
		string brace_in = "{";
		string brace_out = "}";

		// Loc embedded
		string loc_prefix = "loc:";

		// render static and loc stacked nodes
		_sb.Length = 0;
		
		int from = 0;
		int to = -1;
		// Walks brace pairs from left to right. to marks the end of the last consumed tag, or is
		// -1 before any tag is found. Example: "Hi {name}!" with name=Bob appends "Hi ", then
		// "Bob", then the tail "!", giving "Hi Bob!".
		while (from < text.Length && (from = text.IndexOf(brace_in, from)) != -1) {
			
			// append non tag text
			if (to != -1) {
				_sb.Append(text, to, from - to);
			} else {
				_sb.Append(text, 0, from);
			}
			
			to = text.IndexOf(brace_out, from + 1);
			if (to != -1) {
				int start = from + brace_in.Length;
				string token = text.Substring(start, to - start);
				
				// localized text value
				if (token.StartsWith(loc_prefix)) {
					string loc_token = token.Substring(loc_prefix.Length);
					string loc_text = LocalizeInternal(loc_token);
					_sb.Append(loc_text);
				}
				// embedded text value
				else if (values.ContainsKey(token)) {
					_sb.Append(values[token]);
				}
				
				// A token that is neither loc: nor a key in values matches neither branch and is
				// dropped. to then points just past the '}'.
				to += 1;
				from = to;
			}
			else {
				// unpaired token
				to = from;
				break;
			}
		}

		// append rest non tag text
		if (to != -1) {
			_sb.Append(text, to, text.Length - to);
			return _sb.ToString();
		}
		
		// Reached only when the text has no '{' at all, so the input is returned as it is.
		return text;
		// end replace
	}

}
