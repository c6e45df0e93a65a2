/*
 * Shows a time in seconds as separate hour, minute and second digit labels. Each part is split
 * into decimal digits and left-padded with zeros to its label count. For example, 3725 s is 1 h, 2
 * min and 5 s, which shows as 01:02:05 with two labels per part.
 */
using UnityEngine;
using System.Collections.Generic;

public class ClockLabel : MonoBehaviour 
{
	[SerializeField] private List<MarkupText> _hourDigits;
	[SerializeField] private List<MarkupText> _minuteDigits;
	[SerializeField] private List<MarkupText> _secondDigits;

	private float _time;
	private List<int> _scratchDigits = new List<int>();

	public void SetTime(float time)
	{
		// Refresh runs only when the value changes.
		if(_time != time)
		{
			_time = time;
			Refresh();
		}
	}

	private void Refresh()
	{
		int hours   = (int)(_time / (60 * 60));
		int minutes = (int)((_time % (60 * 60)) / 60);
		// Seconds round down like hours and minutes, so 59.5 s shows 0:00:59 and 3599.5
		// s shows 0:59:59.
		int seconds = Mathf.FloorToInt(_time % 60.0f);

		IntToDigits(hours, _scratchDigits, _hourDigits.Count);
		// The loops run over the digit count, which matches the label count once the value is
		// padded.
		for(int i = 0; i < _scratchDigits.Count; i++)
		{
			if(_hourDigits[i] != null)
			{
				_hourDigits[i].SetText(_scratchDigits[i].ToString());
			}
		}

		IntToDigits(minutes, _scratchDigits, _minuteDigits.Count);
		for(int i = 0; i < _scratchDigits.Count; i++)
		{
			if(_minuteDigits[i] != null)
			{
				_minuteDigits[i].SetText(_scratchDigits[i].ToString());
			}
		}

		IntToDigits(seconds, _scratchDigits, _secondDigits.Count);
		for(int i = 0; i < _scratchDigits.Count; i++)
		{
			if(_secondDigits[i] != null)
			{
				_secondDigits[i].SetText(_scratchDigits[i].ToString());
			}
		}
	}

	private void IntToDigits(int value, List<int> digits, int decimalPlaces)
	{
		digits.Clear();
		
		// Digits are collected least significant first, so 5 with two places becomes [5], then [5,
		// 0], then [0, 5] after Reverse; a value of 0 yields only zeros.
		while(value > 0)
		{
			digits.Add(value % 10);
			value /= 10;
		}

		while(digits.Count < decimalPlaces)
		{
			digits.Add(0);
		}

		digits.Reverse();
	}
}
