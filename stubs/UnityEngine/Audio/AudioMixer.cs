// Stand-in for UnityEngine.Audio.AudioMixer (the engine is not rebuilt): it keeps the values set on
// its exposed parameters and logs each change; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> _values = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			if (!_values.TryGetValue(name, out float old) || old != value)
			{
				Debug.Log("AudioMixer " + this.name + ": " + name + " = " + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
			_values[name] = value;
			return true;
		}
	}
}
