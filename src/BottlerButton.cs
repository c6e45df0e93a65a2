/*
 * Wraps a child PushButton. On press it plays a scale punch, and while held it reports each
 * AppManager tick's time to BottlerManager. On every pointer up it plays a sound and reports a
 * press.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BottlerButton : MonoBehaviour
{
	[SerializeField] SFXPreset _sfxPreset = null;
	[SerializeField] float _punchTime = 0.1f, _punchScale = 1.05f;
	[SerializeField] iTween.EaseType _punchEaseType;

	int _pointerIx = 0;
	bool _pointerDown = false;
	PushButton _pushButtonRef = null;

	public PushButton PushButtonRef { get { return _pushButtonRef; } }

	void Awake()
	{
		_pushButtonRef = GetComponentInChildren<PushButton>();
		if(_pushButtonRef != null)
		{
			_pushButtonRef.sigPointerDown += OnPointerDown;
			_pushButtonRef.sigPointerUp += OnPointerUp;
		}
	}

	void OnDisable()
	{
		// Disabling ends the hold so the tick subscription is removed.
		SetPointerDown(false);
	}

	void Tick(float deltaTime)
	{
		BottlerManager.Instance.OnBottleButtonHeld(deltaTime);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if(!_pointerDown)
		{
			_pointerIx = eventData.pointerId;
			SetPointerDown(true);
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		SFXManager.PlaySFX(_sfxPreset);
		BottlerManager.Instance.OnBottleButtonPressed();
		// Only the pointer that started the hold can end it; the sound and the press report above
		// run for any pointer up.
		if(_pointerDown && _pointerIx == eventData.pointerId)
		{
			SetPointerDown(false);
		}
	}

	void SetPointerDown(bool pointerDown)
	{
		// Acting only on a change keeps Tick subscribed at most once.
		if(_pointerDown != pointerDown)
		{
			if(_pointerDown)
			{
				AppManager.sigTick -= Tick;
			}
			_pointerDown = pointerDown;
			if(_pointerDown)
			{
				AppManager.sigTick += Tick;
			}
			if(_pointerDown)
			{
				iTween.Stop(gameObject);
				// Starts the punch enlarged in x and y (1.05 by default) and tweens back to unit
				// scale over _punchTime. Stopping earlier tweens first lets a quick re-press
				// restart the punch.
				transform.localScale = new Vector3(_punchScale, _punchScale, 1f);
				iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "time", _punchTime, "easetype", _punchEaseType));
			}
		}
	}
}
