/*
 * Turns pointer events on a UI element into move, scale and rotate signals. Positions are stored
 * per pointer id. A pointer down records a baseline without emitting anything, and each drag event
 * updates the position and emits changes against the previous event. Pointer 0, or the mouse at
 * -1, drives movement. Pointers 0 and 1 together drive scaling, rotation and, when enabled,
 * movement by their midpoint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TouchGestures : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {

	[SerializeField] private bool _moveWithTwoFingers;
	/// <summary>
	/// When true, positions are normalized to 0..1 across the rect, so the signals do not depend on
	/// screen size.
	/// </summary>
	private bool _useObjectSpace;
	
	private Vector2 _mainPosition;
	private float _scaleDistance;
	private Vector2 _direction;
	
	Dictionary<int, Vector2> _pointerToPostion = new Dictionary<int, Vector2>();
    
	private RectTransform _rectTransform;
	private Graphic _graphic;

	public bool UseObjectSpace {
		get { return _useObjectSpace; }
		set { _useObjectSpace = value; }
	}
	public Vector2 MainPosition { get { return _mainPosition; } }
	
	public Action<Vector2> sigMove;
	public Action<float> sigScale;
	public Action<float> sigRotate;

	void Awake()
	{
		_rectTransform = GetComponent<RectTransform>();
		_graphic = GetComponent<Graphic>();
	}

	Vector2 ScreenToLocalPoint (Vector2 screenPos)
	{
		Vector2 worldPos = _graphic.ScreenToWorldPoint (screenPos);
		Vector2 localPos = _rectTransform.InverseTransformPoint (worldPos);

		// Normalizes against the rect bounds. With rect min x -50 and width 100, local x 0 becomes
		// 0.5.
		localPos.x = (localPos.x - _rectTransform.rect.min.x) / _rectTransform.rect.width;
		localPos.y = (localPos.y - _rectTransform.rect.min.y) / _rectTransform.rect.height;

		return localPos;
	}

	void SetMainPosition (Vector2 mainPosition, bool isMoveStart = false)
	{
		if (_mainPosition != mainPosition) {
			// Delta is old minus new, so moving from (10,10) to (12,10) emits (-2,0). On a move
			// start the position updates silently, so the first drag is measured from the press
			// point.
			Vector2 delta = _mainPosition - mainPosition;
			_mainPosition = mainPosition;

			if (!isMoveStart && sigMove != null) {
				sigMove (delta);
			}
		}
	}

	private void HandleInput(int pointerId, Vector2 position, bool isMoveStart)
	{
		if (_useObjectSpace) {
			position = ScreenToLocalPoint (position);
		}

		// pressed finger positions
		if (!_pointerToPostion.ContainsKey(pointerId)) {
			_pointerToPostion.Add(pointerId, position);
		}
		else {
			_pointerToPostion[pointerId] = position;
		}


		//--------------
		// 1 or 2 fingers touch - move
		//--------------

		if (_pointerToPostion.ContainsKey(0) && _pointerToPostion.ContainsKey(1)) {

			// two fingers move
			if (_moveWithTwoFingers) {
				SetMainPosition(Vector2.Lerp(_pointerToPostion[0], _pointerToPostion[1], 0.5f), isMoveStart);
			}
		}
		// move if one finger touch or use mouse
		else if (_pointerToPostion.ContainsKey(0)) {
			// Pointer 1 on its own never moves anything.
			SetMainPosition(_pointerToPostion[0], isMoveStart);
		}
		else if (_pointerToPostion.ContainsKey(-1)) {
			SetMainPosition(_pointerToPostion[-1], isMoveStart);
		}

		//--------------
		// 2 fingers touch - scale
		//--------------
		if (_pointerToPostion.ContainsKey(0) && _pointerToPostion.ContainsKey(1)) {
			if (isMoveStart) {
				// Pressing the second finger while the first is down sets the baseline distance
				// that later drags compare against.
				_scaleDistance = Vector2.Distance(_pointerToPostion[0], _pointerToPostion[1]);
			} 
			else {
				float scaleDistance = Vector2.Distance(_pointerToPostion[0], _pointerToPostion[1]);
				// The ratio is taken against the previous event, so each call is incremental. A
				// distance going from 100 to 120 gives 1.2.
				float scaleFactor = scaleDistance / _scaleDistance;

				if(sigScale != null) {
					sigScale(scaleFactor);
				}

				_scaleDistance = scaleDistance;
			}
		}
	
		//--------------
		// 2 fingers touch - rotate
		//--------------
		if (_pointerToPostion.ContainsKey(0) && _pointerToPostion.ContainsKey(1)) {
			if (isMoveStart) {
				_direction = (_pointerToPostion[0] - _pointerToPostion[1]).normalized;
			} 
			else {
				
				Vector2 newDirection = (_pointerToPostion[0] - _pointerToPostion[1]).normalized;
				
				// Arguments are the new direction, then the previous one. With y up, a
				// counterclockwise turn of the finger pair gives a negative angle: previous (1,0)
				// and new (0,1) give -90.
				float turnAngle = AngleSigned(newDirection, _direction); // + degree

				if(sigRotate != null) {
					sigRotate(turnAngle);
				}

				_direction = newDirection;
			}
		}
	}

	// calculate signed angle between vectors
	public static float AngleSigned(Vector2 v1, Vector2 v2) {
	    // Atan2 of the cross product's z and the dot product, converted to degrees, in the range
	    // -180..180.
	    return Mathf.Atan2(Vector3.Dot(Vector3.forward, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
	}

	
	public void OnPointerDown(PointerEventData eventData)
	{
		HandleInput(eventData.pointerId, eventData.position, true);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		// Lifting a finger removes only that pointer. Other pointers keep their stored positions.
		if (_pointerToPostion.ContainsKey(eventData.pointerId)) {
			_pointerToPostion.Remove(eventData.pointerId);
		}
	}
	
	public void OnBeginDrag(PointerEventData eventData)
	{

	}
	
	public void OnDrag(PointerEventData eventData)
	{	 
		HandleInput(eventData.pointerId, eventData.position, false);
	}

	public void OnEndDrag(PointerEventData eventData)
	{

	}

}
