/*
 * Turns a markup string into a list of elements, joins their current text and writes it to an
 * attached legacy Text label, a TextMeshPro label, or both. SetText reparses: it clears the old
 * elements, creates one element per literal run or recognized token, and refreshes them. When an
 * element changes its content it only sets a dirty flag, and LateUpdate rebuilds the label once
 * per frame while that flag is set. In the editor outside play mode, LateUpdate also re-reads the
 * serialized text, preview text and style every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using TMPro;

[ExecuteInEditMode]

// Attach to Text or TMPText
public class MarkupText : MonoBehaviour {

	[TextArea, Multiline]  // permits embedded line feeds and text wrapping
	public string text; 
	[TextArea, Multiline]  // permits embedded line feeds and text wrapping
	public string _previewText;

	public string style;
	private string _style;

	/// <summary>
	/// The last applied markup. SetText compares against it, so setting the same string does not
	/// rebuild the elements.
	/// </summary>
	private string _text; // the text being displayed by this widget

	// A reference to the source Text widget
	private Text _label;
	// A reference to the source TMPText widget
	private TMPro.TMP_Text _labelTMP;

	private bool _dirty = true;

	private List<Markup.Element> _elements = new List<Markup.Element>();

	private StringBuilder _sb = new StringBuilder();

	public string Text { 
		get { return _text; }
		set { SetText(value); }
	}

	void Awake() {

		InitComponents();

		// Skipped if _text already holds a value, so an earlier SetText is not overwritten by the
		// serialized text.
		if(string.IsNullOrEmpty(_text)) {
			SetText(text);
		}

		if(string.IsNullOrEmpty(_style)) {
			SetStyle(style);
		}
	}

	void OnEnable() {

		// Forwarded so that elements which subscribe only while enabled, such as transient values,
		// follow this component's state.
		for(int i = _elements.Count - 1; i >= 0; i--) {
			_elements[i].OnEnable();
		}
	}

	void OnDisable() {
		
		for(int i = _elements.Count - 1; i >= 0; i--) {
			_elements[i].OnDisable();
		}
	}

	void InitComponents() {

		// Cache the attached Text widget ref
		if (_label == null) {
			_label = GetComponent<Text>();	// Unity legacy text widget
		}
		if (_labelTMP == null) {
			_labelTMP = GetComponent<TMP_Text>();	// TMPro text widget
		}
	}
	
	public void SetText(string text) {
		
		if(_text != text) {
			_text = text;

			CreateElements();
		}
	}

	public void SetStyle(string style) {

		if(_style != style) {
			_style = style;
			this.style = style;
			_dirty = true;
		}

	}

	/// <summary>
	/// Wraps the id as {loc:id}, so "TITLE" becomes "{loc:TITLE}" and parses into one localized
	/// element.
	/// </summary>
	public void SetLocalizedId(string id) {
		_sb.Length = 0;
		_sb.Append("{loc:");
		_sb.Append(id);
		_sb.Append("}");

		SetText(_sb.ToString());
	}

	void LateUpdate() {
		
		// Serialize in edit mode
		if (Application.isEditor && !Application.isPlaying) {

			SetStyle(style);

			string editorText = text;
			// Preview text overrides text in the editor without changing the serialized field.
			if(!string.IsNullOrEmpty(_previewText)) {
				editorText = _previewText;
			}

			SetText(editorText);
		}

		if(_dirty) {
			UpdateLabel();
		}
	}

	#region elements_core

	void CreateElements() {
		
		ClearElements();

		MarkupParse.Parse(_text, delegate (string token) {

			CreateElementForToken(token);
		},
		delegate (string content) {
			
			Markup.Element element = new Markup.Element(content);
			AddElement(element);
		});

		RefreshElements();
	}

	/// <summary>
	/// Picks an element by token prefix in the order loc:, t, p, stat:. The t and p checks match
	/// any token starting with that letter. A token matching none of them creates no element, so it
	/// is left out of the label.
	/// </summary>
	void CreateElementForToken(string token) {

		string id;

		// markup/embedded - localized text label
		if (token.StartsWith("loc:")) {
			
			id = token.Substring(4);
			Markup.Element element = new Markup.Element_LocalizedText(id, this);

			AddElement(element);
		}
		// markup/embedded - transient
		else if(token.StartsWith("t")) {
			
			// embedded units
			string unit = "UNIT_NULL";
			#region format
			// Example: "t:pct:score" gives units_start 2 and a second colon at 5, so unit is "pct"
			// and id is "score". "t:score" keeps unit "UNIT_NULL" with id "score".
			int units_start = token.IndexOf(':') + 1;
			int units_delim = token.IndexOf(':', units_start);
			if(units_delim != -1) {
				unit = token.Substring(units_start, units_delim - units_start);
				units_start = units_delim + 1;
			}

			id = token.Substring(units_start);
			#endregion

			Markup.Element element = new Markup.Element_TransientValue(id, unit);
			AddElement(element);
		}
		// markup/embedded - pref value
		else if(token.StartsWith("p")) {
			
			// embedded units
			string unit = "UNIT_NULL";
			#region format
			int units_start = token.IndexOf(':') + 1;
			int units_delim = token.IndexOf(':', units_start);
			if(units_delim != -1) {
				unit = token.Substring(units_start, units_delim - units_start);
				units_start = units_delim + 1;
			}
			
			id = token.Substring(units_start);
			#endregion

			Markup.Element element = new Markup.Element_PrefValue(id, unit);
			AddElement(element);
		}
		// markup/embedded - stat value, supports embedded units
		else if (token.StartsWith("stat:")) {

			// stat with embedded formating
			if (token.StartsWith("stat:")) {
				// embedded units
				string unit = null;
				
				#region format
				// Unlike t and p tokens, a missing unit stays null here, which makes the stat
				// element use the stat's own formatter.
				int units_start = token.IndexOf(':') + 1;
				int units_delim = token.IndexOf(':', units_start);
				if(units_delim != -1) {
					unit = token.Substring(units_start, units_delim - units_start);
					units_start = units_delim + 1;
				}
				
				id = token.Substring(units_start);
				#endregion
				
				Markup.Element element = new Markup.Element_StatValue(id, unit);
				AddElement(element);
			}
		}

	}

	void RefreshElements() {

		for(int i = 0; i < _elements.Count; i++) {
			_elements[i].Refresh();
		}

		// Set even when no element changed, so a reparse always redraws the label.
		_dirty = true;
	}

	void ClearElements() {
		
		// Walks backward because ClearElement removes each element from the list.
		for (int i = _elements.Count - 1; i >= 0; i--) {
			ClearElement(_elements[i]);
		}
		
		_elements.Clear();
	}
	
	void AddElement(Markup.Element element) {
		
		element.sigContentChanged += OnElementContentChanged;
		
		_elements.Add(element);
	}
	
	void ClearElement(Markup.Element element) {
		
		// Clear lets the element drop its own subscriptions before this component stops listening
		// to it.
		element.Clear();
		
		element.sigContentChanged -= OnElementContentChanged;
		
		_elements.Remove(element);
	}
	
	void OnElementContentChanged(Markup.Element element) {
		_dirty = true;
	}

	string GetLabelText() {
		
		string richText = string.Empty;
		
		// Read label text from matched component
		if (_label != null) {
			richText = _label.text;
		}
		if (_labelTMP != null) {
			richText = _labelTMP.text;
		}

		return richText;
	}

	void UpdateLabel() {
		
		_sb.Length = 0;

		// A non-empty style wraps the text in a rich-text style tag. For example, style "H1" gives
		// <style="H1">...</style>.
		if (!string.IsNullOrEmpty(_style)) {
			_sb.Append("<style=\"");
			_sb.Append(_style);
			_sb.Append("\">");
		}

		for(int i = 0; i < _elements.Count; i++) {
			_sb.Append(_elements[i].ToString());
		}

		if (!string.IsNullOrEmpty(_style)) {
			_sb.Append("</style>");
		}
		
		if (_label != null) {
			_label.text = _sb.ToString();
		}
		if (_labelTMP != null) {
			// TMP takes the StringBuilder directly. If both label types are attached, both receive
			// the same text.
			_labelTMP.SetText(_sb);
		}
		
		_dirty = false;
	}

	#endregion elements_core


}
