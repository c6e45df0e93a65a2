/*
 * Formats numbers for display from a unit definition read out of a table row. Format applies the
 * offset, then the scale, then a layout chosen by unit type. RaceTime fills a template with day,
 * hour, minute, second and centisecond fields. Time and TimeShort join the localized nonzero parts
 * with spaces. Other types fill a template's value and unit placeholders, with optional style
 * tags. One StringBuilder is reused across calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Globalization;

[Serializable]
public class StatUnit
{
	public enum Type
	{
		Float,
		Integer,
		TimeShort,
		Time,
		RaceTime,
		ListPosition,
	}

	[SerializeField] string _id;
	[SerializeField] string _singleId;
	[SerializeField] string _pluralId;
	[SerializeField] Type _unitType;
	[SerializeField] float _offset;
	[SerializeField] float _scale;
	[SerializeField] string _stringFormat;

	StringBuilder _sb = new StringBuilder();

	/// <summary>
	/// Every column must be present. Type must name an enum member. Offset and Scale are parsed
	/// with the invariant culture, so "0.5" reads the same in every locale.
	/// </summary>
	public StatUnit(Dictionary<string, string> row)
	{
		_id = row["Id"];
		_singleId = row["SingleId"];
		_pluralId = row["PluralId"];
		_unitType = (Type)System.Enum.Parse(typeof(Type), row["Type"]);
		_offset = float.Parse(row["Offset"], CultureInfo.InvariantCulture);
		_scale = float.Parse(row["Scale"], CultureInfo.InvariantCulture);
		_stringFormat = row["StringFormat"];
	}

	public string Id { get { return _id; } }
	public string SingleId { get { return _singleId; } }
	public string PluralId { get { return _pluralId; } }
	public Type UnitType { get { return _unitType; } }
	public float Offset { get { return _offset; } }
	public float Scale { get { return _scale; } }
	public string StringFormat { get { return _stringFormat; } }

	public string Format(float value)
	{
		return Format((double)value);
	}

	public string Format(double value, string unitStyle = null, string valueStyle = null)
	{
		string finalString = String.Empty;
		// Offset comes before scale: value 2, offset 1 and scale 60 give 180.
		value += _offset;
		value *= _scale;

		if (_unitType == Type.RaceTime)
		{
			// Example: 3725.5 gives hours 1 and minutes 2. With {ms} it gives seconds 5 and
			// centiseconds 50.
			int days = (int)(value / 86400);
			int hours = (int)(value / 3600);
			int minutes = (int)((value % 3600) / 60);
			_sb.Length = 0;
			_sb.Append(_stringFormat);
			_sb.Replace("{d}", days.ToString("D2"));
			_sb.Replace("{h}", hours.ToString("D2"));
			_sb.Replace("{m}", minutes.ToString("D2"));


			if (_stringFormat.Contains("{ms}"))
			{
				int seconds = (int)Math.Floor(value % 60);
				int milliseconds = ((int)(value * 100)) % 100;
				_sb.Replace("{s}", seconds.ToString("D2"));
				_sb.Replace("{ms}", milliseconds.ToString("D2"));
			}
			else
			{
				// Without {ms}, seconds round up, so the same 3725.5 shows 06.
				int seconds = (int)Math.Ceiling(value % 60);
				_sb.Replace("{s}", seconds.ToString("D2"));
			}
			finalString = _sb.ToString();
		}
		else if (_unitType == Type.Time || _unitType == Type.TimeShort)
		{
			// Example: 90061 gives 1 day, 1 hour, 1 minute and 1 second.
			int days = (int)(value / 86400);
			int hours = (int)((value % 86400) / 3600);
			int minutes = (int)((value % 3600) / 60);
			int seconds = (int)Math.Round(value % 60);
			_sb.Length = 0;
			bool needSpace = false;
			if (days > 0)
			{
				if (_unitType == Type.TimeShort)
				{
					_sb.Append(StatsManager.FormatUnitValue("UNIT_DAYS_SHORT", days));
				}
				else
				{
					_sb.Append(StatsManager.FormatUnitValue("UNIT_DAYS", days));
				}

				needSpace = true;
			}

			// Once days are shown, hours are shown even when zero. Zero minutes and seconds are
			// skipped, so a value of 0 gives an empty string.
			if (hours > 0 || needSpace)
			{
				if (needSpace)
				{
					_sb.Append(" ");
				}

				if (_unitType == Type.TimeShort)
				{
					_sb.Append(StatsManager.FormatUnitValue("UNIT_HOURS_SHORT", hours));
				}
				else
				{
					_sb.Append(StatsManager.FormatUnitValue("UNIT_HOURS", hours));
				}
				needSpace = true;
			}

			if (minutes > 0)
			{
				if (needSpace)
				{
					_sb.Append(" ");
				}

				if (_unitType == Type.TimeShort)
				{
					_sb.Append(StatsManager.FormatUnitValue("UNIT_MINUTES_SHORT", minutes));
				}
				else
				{
					_sb.Append(StatsManager.FormatUnitValue("UNIT_MINUTES", minutes));
				}
				needSpace = true;
			}

			if (seconds > 0)
			{
				if (needSpace)
				{
					_sb.Append(" ");
				}

				if (_unitType == Type.TimeShort)
				{
					_sb.Append(StatsManager.FormatUnitValue("UNIT_SECONDS_ROUNDED_SHORT", seconds));
				}
				else
				{
					_sb.Append(StatsManager.FormatUnitValue("UNIT_SECONDS_ROUNDED", seconds));
				}
			}
			finalString = _sb.ToString();
		}
		else
		{
			_sb.Length = 0;
			_sb.Append(_stringFormat);
			String valueString = string.Empty;
			if (_unitType == Type.Float)
			{
				// N1 and N0 use the current culture with group separators, for example 1234.56 as
				// "1,234.6" under en-US.
				valueString = value.ToString(@"N1");
			}
			else if (_unitType == Type.Integer)
			{
				valueString = value.ToString(@"N0");
			}
			else
			{
				valueString = value.ToString();
			}
			if (!string.IsNullOrEmpty(valueStyle))
			{
				valueString = String.Format(@"<style={0}>{1}</style>", valueStyle, valueString);
			}
			_sb.Replace("{1.Value}", valueString);
			// Singular or plural is chosen from the value after offset and scale.
			string unitString = GetLocalisedUnit(value);
			if (!string.IsNullOrEmpty(unitStyle))
			{
				unitString = String.Format(@"<style={0}>{1}</style>", unitStyle, unitString);
			}
			_sb.Replace("{1.Units}", unitString);
			finalString = _sb.ToString();
		}

		return finalString;
	}

	public string GetLocalisedUnit(float value)
	{
		return GetLocalisedUnit((double)value);
	}

	public string GetLocalisedUnit(double value)
	{
		string key = _pluralId;
		// Only exactly 1 takes the singular form, so 1.5 and 0 use the plural.
		if (value == 1)
		{
			key = _singleId;
		}
		return LocalizationManager.Localize(key);
	}
}
