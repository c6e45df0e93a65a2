// Stand-in for the iTween asset (tweening library, not rebuilt): each call adds an iTween component to
// the target that runs the tween over game time and calls back by method name or delegate.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad,
		easeOutQuad,
		easeInCubic,
		easeOutCubic,
		easeOutExpo,
		linear,
		easeInElastic,
		easeOutElastic,
		easeOutBack,
		easeOutBounce
	}

	public enum LoopType
	{
		none,
		loop,
		pingPong
	}

	string _type;
	string _method;
	Hashtable _args;
	string _name;
	float _time;
	float _wait;
	float _elapsed;
	float _last;
	EaseType _ease;
	LoopType _loop;
	bool _local;
	bool _realTime;
	bool _running;
	bool _reverse;
	bool _stopped;
	Vector3 _from;
	Vector3 _to;
	Vector3[] _path;
	Quaternion _rotation;

	// ------------------------------------------------------
	// Keys are made lower case: callers write "easeType", "onCompleteTarget" ...
	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable();
		for (int i = 0; i < args.Length - 1; i += 2)
		{
			table[((string)args[i]).ToLowerInvariant()] = args[i + 1];
		}
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", "to"); }
	public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, "move", "by"); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", "to"); }
	public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, "rotate", "by"); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value", "to"); }
	public static void PunchScale(GameObject target, Hashtable args) { Launch(target, args, "punch", "scale"); }
	public static void PunchScale(GameObject target, Vector3 amount, float time) { PunchScale(target, Hash("amount", amount, "time", time)); }
	public static void PunchRotation(GameObject target, Vector3 amount, float time) { Launch(target, Hash("amount", amount, "time", time), "punch", "rotation"); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, "shake", "position"); }
	public static void ShakeRotation(GameObject target, Hashtable args) { Launch(target, args, "shake", "rotation"); }

	static void Launch(GameObject target, Hashtable args, string type, string method)
	{
		var tween = target.AddComponent<iTween>();
		tween._type = type;
		tween._method = method;
		tween._args = args;
		tween._name = args["name"] as string;
		tween._time = Number(args, "time", 1f);
		tween._wait = Number(args, "delay", 0f);
		tween._ease = Parse(args["easetype"], EaseType.easeOutExpo);
		tween._loop = Parse(args["looptype"], LoopType.none);
		tween._local = args["islocal"] is bool local && local;
		tween._realTime = args["ignoretimescale"] is bool real && real;
	}

	// ------------------------------------------------------
	public static void Stop(GameObject target)
	{
		foreach (var tween in target.GetComponents<iTween>())
		{
			tween.Dispose();
		}
	}

	public static void StopByName(GameObject target, string name)
	{
		foreach (var tween in target.GetComponents<iTween>())
		{
			if (tween._name == name)
			{
				tween.Dispose();
			}
		}
	}

	// ------------------------------------------------------
	// Turns a share (time / deltaTime) of the way to the rotation each call, for use every frame.
	public static void RotateUpdate(GameObject target, Hashtable args)
	{
		var t = target.transform;
		bool local = args["islocal"] is bool b && b;
		Vector3 from = local ? t.localEulerAngles : t.eulerAngles;
		Vector3 v = from + Turn(from, Target(args, "rotation", from)) * Math.Min(1f, Time.deltaTime / Number(args, "time", 1f));
		if (local)
		{
			t.localEulerAngles = v;
		}
		else
		{
			t.eulerAngles = v;
		}
	}

	public static void PutOnPath(GameObject target, Vector3[] path, float percent)
	{
		target.transform.position = PointOnPath(path, percent);
	}

	// A Catmull-Rom curve through the nodes, each segment an equal share of the percentage.
	public static Vector3 PointOnPath(Vector3[] path, float percent)
	{
		int last = path.Length - 1;
		float f = percent * last;
		int i = Math.Min((int)f, last - 1);
		float u = f - i;
		Vector3 a = path[Math.Max(i - 1, 0)], b = path[i], c = path[i + 1], d = path[Math.Min(i + 2, last)];
		return 0.5f * (2f * b + (c - a) * u + (2f * a - 5f * b + 4f * c - d) * (u * u) + (3f * b - a - 3f * c + d) * (u * u * u));
	}

	// ------------------------------------------------------
	void Update()
	{
		if (_stopped)
		{
			return;
		}
		float dt = _realTime ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!_running)
		{
			_wait -= dt;
			if (_wait > 0f)
			{
				return;
			}
			dt = -_wait;
			Begin();
			if (_stopped)
			{
				return;
			}
		}
		_elapsed += dt;
		if (_elapsed < _time)
		{
			float p = _elapsed / _time;
			Apply(_reverse ? 1f - p : p);
			return;
		}
		Apply(_reverse ? 0f : 1f);
		if (_loop == LoopType.none)
		{
			Dispose();
		}
		else
		{
			_elapsed = 0f;
			_reverse = _loop == LoopType.pingPong && !_reverse;
			_last = _reverse ? 1f : 0f;
		}
		Callback("oncomplete", _args["oncompleteparams"]);
	}

	// After the delay: a running tween of the same kind on this object gives way to this one, or this
	// one is dropped when it is the same tween again; then the start values are taken.
	void Begin()
	{
		_running = true;
		foreach (var other in GetComponents<iTween>())
		{
			if (other != this && other._running && !other._stopped && other._type == _type && _type != "value")
			{
				if (other._method == _method && SameArgs(other._args))
				{
					Dispose();
					return;
				}
				other.Dispose();
			}
		}
		var t = transform;
		switch (_type + _method)
		{
			case "moveto":
				_from = _local ? t.localPosition : t.position;
				_to = Target(_args, "position", _from);
				_path = _args["path"] as Vector3[];
				break;
			case "rotateto":
				_from = _local ? t.localEulerAngles : t.eulerAngles;
				_to = _from + Turn(_from, Target(_args, "rotation", _from));
				break;
			case "rotateby":
				_to = Target(_args, "amount", Vector3.zero) * 360f;
				break;
			case "scaleto":
				_from = t.localScale;
				_to = Target(_args, "scale", _from);
				break;
			case "valueto":
				_from.x = Number(_args, "from", 0f);
				_to.x = Number(_args, "to", 0f);
				break;
			case "punchscale":
				_from = t.localScale;
				_to = Target(_args, "amount", Vector3.zero);
				break;
			case "shakeposition":
				_from = _local ? t.localPosition : t.position;
				_to = Target(_args, "amount", Vector3.zero);
				break;
			default: // moveby, punchrotation, shakerotation: an amount from where the object is
				_rotation = t.localRotation;
				_to = Target(_args, "amount", Vector3.zero);
				break;
		}
		if (_args.Contains("speed"))
		{
			_time = Vector3.Distance(_from, _to) / Number(_args, "speed", 1f);
		}
		Callback("onstart", _args["onstartparams"]);
	}

	// Sets the target's state at percentage p (0 start, 1 end); the ends are exact.
	void Apply(float p)
	{
		var t = transform;
		float e = p >= 1f ? 1f : (p <= 0f ? 0f : Ease(_ease, p));
		Vector3 v = e == 1f ? _to : _from + (_to - _from) * e;
		switch (_type + _method)
		{
			case "moveto":
				if (_path != null)
				{
					v = e == 1f ? _path[_path.Length - 1] : PointOnPath(_path, e);
				}
				SetPosition(v);
				break;
			case "moveby":
				t.position += t.rotation * (_to * (e - _last));
				break;
			case "rotateto":
				if (_local)
				{
					t.localEulerAngles = v;
				}
				else
				{
					t.eulerAngles = v;
				}
				break;
			case "rotateby":
				t.Rotate(_to * (e - _last));
				break;
			case "scaleto":
				t.localScale = v;
				break;
			case "punchscale":
				t.localScale = _from + _to * Punch(p);
				break;
			case "punchrotation":
				t.localRotation = _rotation * Quaternion.Euler(_to * Punch(p));
				break;
			case "shakeposition":
				SetPosition(_from + Shake(p));
				break;
			case "shakerotation":
				t.localRotation = _rotation * Quaternion.Euler(Shake(p));
				break;
		}
		_last = e;
		Callback("onupdate", _type == "value" ? v.x : _args["onupdateparams"]);
	}

	void SetPosition(Vector3 v)
	{
		if (_local)
		{
			transform.localPosition = v;
		}
		else
		{
			transform.position = v;
		}
	}

	// A method name is sent to the callback's target object (its own object by default), as
	// SendMessage does, private methods too; a delegate is invoked.
	void Callback(string name, object arg)
	{
		var callback = _args[name];
		if (callback is Action<object> action)
		{
			action(arg);
		}
		else if (callback is string method)
		{
			var target = _args[name + "target"] as GameObject ?? gameObject;
			target.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
		}
	}

	void Dispose()
	{
		_stopped = true;
		Destroy(this);
	}

	bool SameArgs(Hashtable other)
	{
		if (other.Count != _args.Count)
		{
			return false;
		}
		foreach (DictionaryEntry entry in _args)
		{
			if (!Equals(entry.Value, other[entry.Key]))
			{
				return false;
			}
		}
		return true;
	}

	// ------------------------------------------------------
	static float Number(Hashtable args, string key, float fallback)
	{
		return args.Contains(key) ? Convert.ToSingle(args[key]) : fallback;
	}

	static T Parse<T>(object value, T fallback) where T : struct
	{
		return value is string s ? (T)Enum.Parse(typeof(T), s) : (value is T v ? v : fallback);
	}

	// The vector under key (or v), with any of "x", "y", "z" replacing its parts.
	static Vector3 Target(Hashtable args, string key, Vector3 v)
	{
		if (args[key] is Vector3 given)
		{
			v = given;
		}
		v.x = Number(args, "x", v.x);
		v.y = Number(args, "y", v.y);
		v.z = Number(args, "z", v.z);
		return v;
	}

	// The shortest turn in degrees from each angle of a to the same angle of b.
	static Vector3 Turn(Vector3 a, Vector3 b)
	{
		return new Vector3(Turn(a.x, b.x), Turn(a.y, b.y), Turn(a.z, b.z));
	}

	static float Turn(float a, float b)
	{
		float d = (b - a) % 360f;
		return d > 180f ? d - 360f : (d < -180f ? d + 360f : d);
	}

	static float Ease(EaseType type, float t)
	{
		float u = 1f - t;
		switch (type)
		{
			case EaseType.easeInQuad: return t * t;
			case EaseType.easeOutQuad: return 1f - u * u;
			case EaseType.easeInCubic: return t * t * t;
			case EaseType.easeOutCubic: return 1f - u * u * u;
			case EaseType.easeOutExpo: return 1f - (float)Math.Pow(2, -10 * t);
			case EaseType.easeInElastic: return 1f - Elastic(u);
			case EaseType.easeOutElastic: return Elastic(t);
			case EaseType.easeOutBack: return 1f - u * u * (2.70158f * u - 1.70158f);
			case EaseType.easeOutBounce: return Bounce(t);
			default: return t;
		}
	}

	// Overshoots 1 and settles in swings of period 0.3 that halve every tenth.
	static float Elastic(float t)
	{
		return 1f + (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * 2 * Math.PI / 0.3));
	}

	// Falls onto 1 and bounces back up three times, each bounce a quarter of the height before.
	static float Bounce(float t)
	{
		const float k = 7.5625f;
		if (t < 1f / 2.75f) return k * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return k * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return k * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return k * t * t + 0.984375f;
	}

	// A punch: three swings out to the amount and back, dying away to rest at the end.
	static float Punch(float p)
	{
		return p <= 0f || p >= 1f ? 0f : (float)(Math.Sin(p * 6 * Math.PI) * (1 - p) * (1 - p));
	}

	// A shake: a random offset within the amount on each axis, shrinking to none at the end.
	Vector3 Shake(float p)
	{
		if (p <= 0f || p >= 1f)
		{
			return Vector3.zero;
		}
		return new Vector3(UnityEngine.Random.Range(-_to.x, _to.x), UnityEngine.Random.Range(-_to.y, _to.y), UnityEngine.Random.Range(-_to.z, _to.z)) * (1f - p);
	}
}
