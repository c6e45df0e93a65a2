/*
 * Swaps the sprite of an Image by a value in [0,1], picking from ranges that each start at a min
 * threshold. Setting Value or editing the component in the inspector runs the lookup again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
public class ProgressImageRanges : MonoBehaviour
{
    [Serializable]
    public struct Range
    {
        public float min;
        public Sprite sprite;
    }

    [SerializeField]
    private List<Range> _ranges;

    [SerializeField]
    private Image _image;

    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float _value;

	public float Value
	{
		get	{ return this._value;	}
		set { this.SetValue(value);		}
	}
	void Start ()
    {
        this.InitComponents();
	}

    private void InitComponents()
    {
        if(_image == null)
        {
            this._image = GetComponent<Image>();
        }
    }

	void SetValue(float value)
	{
		if(this._value != value)
		{
			this._value = value;
			this.UpdateSprite();
		}
	}

	void UpdateSprite()
	{
        if(this._image == null)
        {
            return;
        }

        // Scans from the last range back and takes the first one whose min is at or below the
        // value, so the list must be sorted by ascending min. With mins 0, 0.5 and 0.8 and a value
        // of 0.6, index 2 fails and index 1 wins. A value below every min leaves the sprite
        // unchanged.
        for(int ix = this._ranges.Count - 1; ix >= 0; ix--)
		{
			if(this._value >= this._ranges[ix].min)
			{
				this._image.sprite = this._ranges[ix].sprite;
				break;
			}
		}
	}

	private void OnValidate()
	{
		this.UpdateSprite();
	}
}
