/*
 * A string-keyed value store whose float, int and string entries survive Unity serialization as
 * text, with lookups that fall back to a parent store. Also here: a 2D line-versus-box test on the
 * XZ plane, a component that snaps its object onto colliders along its up axis, expiring debug
 * lines, serializable UnityEvent types, a scheduler that feeds progress values to timed events,
 * and a countdown timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;



[Serializable]
public class DatastoreElementValue
{
}

[Serializable]
public class DatastoreElement : ISerializationCallbackReceiver
{
	[SerializeField]
	public DatastoreElementType	type;

	[SerializeField]
	public System.Object		value;

	/// <summary>
	/// value is an object field, which Unity does not serialize, so its contents are carried as
	/// text in _string.
	/// </summary>
	[SerializeField, HideInInspector]
	private UnityEngine.Object _object;
	[SerializeField, HideInInspector]
	private string _string;

	/// <summary>
	/// Only String, Float and Int values are copied into _string; other types are not written
	/// here.
	/// </summary>
	public void OnBeforeSerialize()
	{
		if (type == DatastoreElementType.String)
		{
			_string = (string)value;
		}
		else if (type == DatastoreElementType.Float)
		{
			// A null value is written as 0. ToString and TryParse both use the current culture.
			var v = 0f;
			if(value != null)
				v = (float)value;
			_string = v.ToString();
		}
		else if (type == DatastoreElementType.Int)
		{
			var v = 0;
			if(value != null)
				v = (int)value;
			_string = v.ToString();
		}
	}

	public void OnAfterDeserialize()
	{
		if(type == DatastoreElementType.String)
		{
			value = _string;
		}
		else if(type == DatastoreElementType.Float)
		{
			float v;
			// When the text does not parse, value is left as it was.
			if (Single.TryParse(_string, out v))
			{
				value = v;
			}
		}
		else if(type == DatastoreElementType.Int)
		{
			int v;
			if (Int32.TryParse(_string, out v))
			{
				value = v;
			}
		}
	}
}

[Serializable]
public class SerializableDatastoreDictionary : SerializableDictionary<string, DatastoreElement>
{
}

[Serializable]
public class SerializableDatastore
{
	[SerializeField]
	protected SerializableDatastore _parent;
	[SerializeField]
	public SerializableDatastoreDictionary	dictionary = new SerializableDatastoreDictionary();

	public SerializableDatastore Parent
	{
		get
		{
			return _parent;
		}
		set
		{
			_parent = value;
		}
	}

	public void SetValue<T>(string key, T value)
	{
		var element = new DatastoreElement();
		// Only float, int and string are accepted; any other T logs an error and stores nothing.
		// An existing key is replaced.
		if(typeof(T) == typeof(float))
		{
			element.type = DatastoreElementType.Float;
		}
		else if (typeof(T) == typeof(int))
		{
			element.type = DatastoreElementType.Int;
		}
		else if (typeof(T) == typeof(string))
		{
			element.type = DatastoreElementType.String;
		}
		else
		{
			Debug.LogError("Cannot store '" +typeof(T)+ "' objects in SerializableDatastore");
			return;
		}
		element.value = value;
		dictionary[key] = element;
	}

	public T GetValue<T>(string key)
	{
		DatastoreElement element;
		if (dictionary.TryGetValue(key, out element))
		{
			// The stored object is cast straight to T, so T must match the stored type; for
			// example, an int read with GetValue<float> throws InvalidCastException. Missing keys
			// search the parent chain and end in default(T).
			return (T)element.value;
		}
		if(_parent != null)
		{
			return _parent.GetValue<T>(key);
		}
		return default(T);
	}
}

public class CollisionHelper
{
	public static bool LineIntersectBounds2D(
		Vector3 p1,
		Vector3 p2,
		Bounds bounds)
	{
		var p1x = p1.x;
		var p1y = p1.z;
		var p2x = p2.x;
		var p2y = p2.z;

		var bMinX = bounds.min.x;
		var bMinY = bounds.min.z;
		var bMaxX = bounds.max.x;
		var bMaxY = bounds.max.z;

		// Rejects the line when both endpoints lie beyond the same edge of the box's XZ rectangle.
		if( 
			p1x <= bMinX && p2x <= bMinX ||
			p1y <= bMinY && p2y <= bMinY ||
			p1x >= bMaxX && p2x >= bMaxX ||
			p1y >= bMaxY && p2y >= bMaxY)
		{
			return false;
		}


		float k;
		float newX,newY;

		// The line through both points is crossed with each edge line. For example, p1 (0,2) and
		// p2 (4,2) against a box spanning 1 to 3 give k = 0 and y = 2 at x = 1, which is inside
		// the open range, so the result is true.
		k = (p2y - p1y) / (p2x - p1x);
		newY = k * (bMinX - p1x) + p1y;
		if (newY > bMinY && newY < bMaxY)
			return true;

		newY = k * (bMaxX - p1x) + p1y;
		if (newY > bMinY && newY < bMaxY)
			return true;

		newX = (bMinY - p1y) / k + p1x;
		if (newX > bMinX && newX < bMaxX)
			return true;

		newX = (bMaxY - p1y) / k + p1x;
		if (newX > bMinX && newX < bMaxX)
			return true;

		return false;
	}
}

public class SnapToGround : MonoBehaviour
{
	public LayerMask				layerMask;
	public Vector3					up = Vector3.up;
	public float					rayLength = 999;

	// Use this for initialization
	void Start()
	{
	}


	void LateUpdate()
	{
		RaycastHit hitInfo;
		// The ray starts rayLength above the object along up and runs 2 × rayLength, so ground up
		// to rayLength above or below is found. With no hit, the position is unchanged.
		if(Physics.Raycast(
			transform.position + up * rayLength,
			-up,
			out hitInfo,
			rayLength * 2f,
			(int)layerMask))
		{
			transform.position = hitInfo.point;
		}
	}
}

public class DebugLines : MonoBehaviour
{
	public List<DebugLine>	lines = new List<DebugLine>();
	public bool onlyShowWhenSelected = true;

	// Use this for initialization
	void Start()
	{


	}

	// Update is called once per frame
	void Update()
	{
		if (!enabled)
			return;

		// Iterating backwards lets RemoveAt drop expired lines without skipping the next one.
		for (var i = lines.Count - 1; i >= 0 ; i-- )
		{
			var line = lines[i];
			line.time += Time.deltaTime;
			if(line.time > line.duration)
			{
				lines.RemoveAt(i);
			}
		}
	}

	public void AddLine(
		Vector3 p0, 
		Vector3 p1,
		Color color,
		bool worldSpace,
		float duration = 2f)
	{
		if (!enabled)
			return;

		var line = new DebugLine();
		if(worldSpace == false)
		{
			// Points that are not in world space are stored in this transform's local space.
			p0 = transform.InverseTransformPoint(p0);
			p1 = transform.InverseTransformPoint(p1);
		}
		line.p0 = p0;
		line.p1 = p1;
		line.color = color;
		line.worldSpace = worldSpace;
		line.duration = duration;
		line.time = 0f;
		lines.Add(line);
	}
}

namespace UnityEngine.Events
{
    /// <summary>
    /// Non-generic subclasses let Unity serialize these events as fields.
    /// </summary>
    [Serializable]
    public class VoidEvent : UnityEvent
    {
    }

    [Serializable]
    public class BoolEvent : UnityEvent<bool>
    {
    }

    [Serializable]
    public class FloatEvent : UnityEvent<float>
    {
    }

    [Serializable]
    public class RigidbodyEvent : UnityEvent<Rigidbody>
    {
    }

    [Serializable]
    public class CollisionEvent : UnityEvent<Collision>
    {
    }

    [Serializable]
    public class GameObjectEvent : UnityEvent<GameObject>
    {
    }
}

[Serializable]
public class TimedEvent
{
    public float time;
    public float duration;
    public UnityEngine.Events.FloatEvent sigEvent;

    public void Invoke(float progress)
    {
        sigEvent.Invoke(progress);
    }
}

public class TimedEventScheduler : MonoBehaviour
{
    public List<TimedEvent> events;
    public bool isRunning;
    public float timer;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (isRunning)
        {
            var timePrev = timer;
            timer += Time.deltaTime;

            for (var i = 0; i < events.Count; i++)
            {
                var evt = events[i];
                var evtProgress = -1f;

                // An event fires when its window, from time to time + duration, overlaps this
                // frame's step from timePrev to timer. With time 1 and duration 2, a step from 1.5
                // to 1.6 gives progress 0.3. The step that crosses 3 gives progress 1 once, and
                // later frames skip the event. A zero duration gives progress 1 on the frame that
                // passes its time.
                if (timePrev <= (evt.time + evt.duration) && 
                    evt.time < timer)
                {
                    if (evt.duration > 0f)
                    {
                        evtProgress = Mathf.Clamp01(
                            (timer - evt.time) / evt.duration);
                    }
                    else
                    {
                        evtProgress = 1f;
                    }
                }

                if (evtProgress >= 0f)
                {
                    evt.Invoke(evtProgress);
                }
            }
        }
    }

    public void Play()
    {
        // Play restarts from 0. Nothing here stops the scheduler, so it keeps running after the
        // last event.
        isRunning = true;
        timer = 0;
    }
}

public class Timer : MonoBehaviour
{
    public float duration;
    public bool useUnscaledTime;
    [SerializeField, HideInInspector]
    protected float _timer;

    [Header("Events")]
    public UnityEngine.Events.VoidEvent sigOnCompleted = new UnityEngine.Events.VoidEvent();

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // The event fires once, on the frame the countdown reaches 0. A duration of 0 or less
        // never fires it.
        if (_timer > 0f)
        {
            _timer -= useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            _timer = Mathf.Max(0f, _timer);
            if (_timer == 0f)
            {
                sigOnCompleted.Invoke();
            }
        }
    }

    public void StartTimer()
    {
        _timer = duration;
    }
}
