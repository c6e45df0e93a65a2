using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// This class controls the size of its transform whenever a keyboard is open
/// Usefull to stop UI bars at the bottom of the screen from dissapearing please note that this component has to be placed in a CANVAS space
/// </summary>
public class VirtualKeyboardArea : MonoBehaviour 
{
	[SerializeField]
	private TMP_InputField		_inputField;

	private Canvas				_canvas;
	private RectTransform		_canvasRectTransform;
	
	private LayoutElement		_layoutElement;

	private bool				_keyboardVisible;

	#region Unity:

	// Use this for initialization
	void Awake () 
	{
		if(_inputField == null)
		{
			_inputField = GetComponent<TMP_InputField>();
		}
		if(_inputField != null)
		{
			_inputField.onSelect.AddListener( OnSelect );
			_inputField.onDeselect.AddListener( OnDeselect );
		}

		InitCanvasReference();

		_layoutElement = GetComponent<LayoutElement>();
	}

	// Update is called once per frame
	void Update () 
	{
		if(_layoutElement != null)
		{
			_layoutElement.minHeight = GetKeyboardHeight();
		}
	}

	#endregion

	void OnTransformParentChanged()
	{
		InitCanvasReference();
	}

	private void InitCanvasReference()
	{
		_canvas = GetComponentInParent<Canvas>();
		if(_canvas != null)
		{
			_canvasRectTransform = _canvas.GetComponent<RectTransform>();
		}
	}

	// callbacks ------------------------------
	
	private void OnSelect( string text )
	{
		_keyboardVisible = true;
	}

	private void OnDeselect( string text )
	{
		_keyboardVisible = false;
	}

	private float GetKeyboardHeight()
	{
		if(!_keyboardVisible)
		{
			return 0.0f;
		}

		Vector2 canvasSizeDelta = Vector2.zero;
		Vector2 Keyboardarea = TouchScreenKeyboard.area.size;
				

		if(_canvasRectTransform != null)
		{
			//--- take info from canvas transform
			canvasSizeDelta = _canvasRectTransform.sizeDelta;
		}
		else
		{
			//--- take info from screen
			canvasSizeDelta.x = UnityEngine.Screen.width;
			canvasSizeDelta.y = UnityEngine.Screen.height;
		}

		//-- patch; for some reason on the editor we cannot obtain the keyboard size
		if(Application.isEditor)
		{
			Keyboardarea.x = canvasSizeDelta.x;
			Keyboardarea.y = canvasSizeDelta.y * 0.4f;
		}
		
		if(!Application.isEditor)
		{
			// prepared to query information form this method as well
	#if UNITY_ANDROID
			// Obtain current Android Activity
			using(AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				// Obtain the player view, that can be unity surface or some external custom view
				AndroidJavaObject currentActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
				AndroidJavaObject hostView = currentActivity.Get<AndroidJavaObject>("mUnityPlayer").Call<AndroidJavaObject>("getView"); 
				
				using(AndroidJavaObject rect = new AndroidJavaObject("android.graphics.Rect")) 
				{
					hostView.Call("getWindowVisibleDisplayFrame", rect);
					Keyboardarea.x = rect.Call<int>("width");
					Keyboardarea.y = hostView.Call<int>("getHeight") - rect.Call<int>("height");
				}
			}
	#endif
		}

		float canvasScale = Keyboardarea.x > 0.0f ? canvasSizeDelta.x / Keyboardarea.x : 0.0f;
		return Keyboardarea.y * canvasScale;
	}
}
