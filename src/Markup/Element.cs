/*
 * Base markup element holding a plain run of text, which subclasses replace with live values.
 * SetContents raises sigContentChanged only when the text actually differs. Clear empties the text
 * without raising the signal.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;


namespace Markup {
	[Serializable]
	class Element {

		// Delegate
		public Action<Element> sigContentChanged;

		// Serializable fields
		[SerializeField] protected string _contents = string.Empty;
		

		public Element() { }

		public Element(string contents) {
			_contents = contents;
		}
		
		public virtual void OnEnable() { }
		
		public virtual void OnDisable() { }

		public virtual void Clear() {
			_contents = string.Empty;
		}

		public virtual void Refresh() { }

		protected void SetContents(string contents) {

			if(_contents != contents) {
				_contents = contents;
				
				if(sigContentChanged != null) {
					sigContentChanged(this);
				}
			}
		}

		public override string ToString() {
			return _contents;
		}
	}
}
