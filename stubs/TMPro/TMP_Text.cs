// Stand-in for TextMesh Pro's text and input field (TMPro; the package is not served): the text is
// kept, the input field fires its events; nothing is drawn.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] string _text = "";

		public virtual string text
		{
			get { return _text; }
			set { _text = value ?? ""; }
		}

		public void SetText(StringBuilder sourceText)
		{
			text = sourceText.ToString();
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	// ------------------------------------------------------
	public class TMP_InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[Serializable]
		public class SelectionEvent : UnityEvent<string> { }

		[SerializeField] string _text = "";
		[SerializeField] OnChangeEvent _onValueChanged = new OnChangeEvent();
		[SerializeField] SubmitEvent _onSubmit = new SubmitEvent();
		[SerializeField] SelectionEvent _onSelect = new SelectionEvent();
		[SerializeField] SelectionEvent _onDeselect = new SelectionEvent();

		public OnChangeEvent onValueChanged { get { return _onValueChanged; } }
		public SubmitEvent onSubmit { get { return _onSubmit; } }
		public SelectionEvent onSelect { get { return _onSelect; } }
		public SelectionEvent onDeselect { get { return _onDeselect; } }

		/// <summary>A change fires onValueChanged.</summary>
		public string text
		{
			get { return _text; }
			set
			{
				string v = value ?? "";
				if (v != _text)
				{
					_text = v;
					_onValueChanged.Invoke(v);
				}
			}
		}

		// Opens the field for typing: the start types through text and onSubmit.
		public void ActivateInputField()
		{
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			_onSelect.Invoke(_text);
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);
			_onDeselect.Invoke(_text);
		}
	}
}
