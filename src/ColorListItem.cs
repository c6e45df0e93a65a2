/*
 * One color swatch that paints its Graphic and raises sigColorSelected when a press is released
 * over it or when a press that began on a swatch is dragged onto it, so sliding across swatches
 * selects each one in turn.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;

public class ColorListItem : MonoBehaviour, IListItem, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler {

	private Color _color;

	[SerializeField] private Graphic _graphic;

	public Action<Color> sigColorSelected;
	
	private bool _pointerInBounds;

	public Color Color { get { return _color; } }


	public void SetColor(Color color)
	{
		if(_color != color)
		{
			_color = color;
			Refresh();
		}
	}

	public void Clear()
	{
		// Clearing resets the swatch to white.
		SetColor(Color.white);
	}

	public void Refresh()
	{
		if(_graphic != null)
		{
			_graphic.color = _color;

		}
	}

	/// <summary>
	/// Handling pointer down makes this swatch the pressed object, which the EventSystem needs
	/// before it sends OnPointerUp here.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData)
	{

	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		// Selection fires on release only if the pointer is still over the swatch.
		if(_pointerInBounds && sigColorSelected != null)
		{
			sigColorSelected(_color);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Entering while a press that started on another swatch is held selects this color as the
		// drag passes.
		if(eventData.pointerPress != null && eventData.pointerPress.GetComponent<ColorListItem>())
		{
			if(sigColorSelected != null)
			{
				sigColorSelected(_color);
			}
		}
		_pointerInBounds = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		_pointerInBounds = false;
	}
	
}
