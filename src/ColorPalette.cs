/*
 * Loads id-to-colour tables from a CSV text asset and looks colours up by id, returning white when
 * none matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ColorItem
{
	private string _id = null;
	private Color _color;

	public ColorItem(Dictionary<string, string> row)
	{
		// Each row needs "id" and "col" columns, and the colour text is parsed as an HTML colour
		// string such as "#FF0000".
		_id = row["id"];
		string colorText = row["col"];

		ColorUtility.TryParseHtmlString(colorText, out _color);
	}

	public string Id { get { return _id; } }
	public Color Color { get { return _color; } }
}

[Serializable]
public class ColorPalette
{
	[SerializeField] private string _id;
	[SerializeField] private TextAsset _csv;

	private List<ColorItem> _items;

	public string Id { get { return _id; } }
	public List<ColorItem> Items { get { return _items; } }

	public void LoadColorItems()
	{
		if (_csv == null)
		{
			return;
		}

		var data = ParseCSV.parse(_csv.text);

		if (_items == null)
		{
			_items = new List<ColorItem>();
		}
		// Reloading replaces the previous items rather than appending.
		_items.Clear();
		for (int i = 0; i < data.Count; i++)
		{
			ColorItem colorItem = new ColorItem(data[i]);
			_items.Add(colorItem);
		}
	}

	public Color FindColor(string colorId)
	{
		Color color = Color.white;
		// The first match wins, and LoadColorItems must have created _items.
		ColorItem colorItem = _items.Find(x => x.Id == colorId);
		if (colorItem != null)
		{
			color = colorItem.Color;
		}
		return color;
	}
}
