// The start's commands: the player's presses, each as a scene's button would make it, and `show`,
// which prints the top screen's id and every active text on the canvas.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Commands
{
	/// <summary>Runs one command line; false when the start should end. As the engine does, an
	/// exception thrown in a press's handler is logged, and the game goes on.</summary>
	public bool Run(string line)
	{
		try
		{
			return RunLine(line);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			EngineHost.RunFrame(Program.FrameTime);
			return true;
		}
	}

	bool RunLine(string line)
	{
		if (line.Length == 0 || line.StartsWith("#"))
		{
			return true;
		}
		string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		string rest = line.Substring(words[0].Length).Trim();
		switch (words[0])
		{
			case "wait":
				Wait(float.Parse(rest, CultureInfo.InvariantCulture));
				return true;
			case "push":
				PressScreenAction(ScreenAction.Action.Push, rest);
				break;
			case "pop":
				PressScreenAction(ScreenAction.Action.Pop, null);
				break;
			case "call":
				Call(words);
				break;
			case "tap":
				Tap(rest);
				break;
			case "hold":
				Hold(words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "1");
				break;
			case "drag":
				Drag(words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
				break;
			case "pinch":
				Pinch(words.Length > 1 ? words[1] : "", words.Length > 3 ? words[2] : "1", words.Length > 3 ? words[3] : "0");
				break;
			case "type":
				TypeText(words.Length > 1 ? words[1] : "", words.Length > 2 ? rest.Substring(words[1].Length).Trim() : "");
				break;
			case "show":
				Show();
				return true;
			case "inspect":
				Inspect(rest);
				return true;
			case "pause":
				EngineHost.SendApplicationPause(true);
				break;
			case "resume":
				EngineHost.SendApplicationPause(false);
				break;
			case "quit":
				EngineHost.SendApplicationQuit();
				Console.Out.Flush();
				return false;
			default:
				Console.WriteLine("unknown command: " + words[0]);
				return true;
		}
		// A press settles in the frame after it, as it would on a device.
		EngineHost.RunFrame(Program.FrameTime);
		return true;
	}

	static void Wait(float seconds)
	{
		int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Program.FrameTime));
		for (int i = 0; i < frames; i++)
		{
			EngineHost.RunFrame(Program.FrameTime);
		}
	}

	// ------------------------------------------------------
	static void PressScreenAction(ScreenAction.Action action, string screenId)
	{
		var button = SceneBuilder.ScreenActionButton;
		var screenAction = button.GetComponent<ScreenAction>();
		SceneBuilder.SetField(screenAction, "_action", action);
		SceneBuilder.SetField(screenAction, "_screen", null);
		SceneBuilder.SetField(screenAction, "_screenId", screenId);
		if (screenId != null && Transient.GetObject<Screen>(screenId) == null)
		{
			Console.WriteLine("unknown screen: " + screenId);
			return;
		}
		button.onClick.Invoke();
	}

	// ------------------------------------------------------
	static void Call(string[] words)
	{
		if (words.Length < 2 || !words[1].Contains("."))
		{
			Console.WriteLine("usage: call TYPE[#N].METHOD [ARG ...]");
			return;
		}
		string target = words[1].Substring(0, words[1].LastIndexOf('.'));
		string methodName = words[1].Substring(target.Length + 1);
		int index = 0;
		if (target.Contains("#"))
		{
			index = int.Parse(target.Substring(target.IndexOf('#') + 1));
			target = target.Substring(0, target.IndexOf('#'));
		}
		var component = ActiveComponents(target).Skip(index).FirstOrDefault();
		if (component == null)
		{
			Console.WriteLine("no active component: " + words[1].Substring(0, words[1].LastIndexOf('.')));
			return;
		}
		string[] args = words.Skip(2).ToArray();
		var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
			.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
		if (method == null)
		{
			Console.WriteLine("no public method " + methodName + " with " + args.Length + " arguments on " + target);
			return;
		}
		var parameters = method.GetParameters();
		var values = new object[args.Length];
		for (int i = 0; i < args.Length; i++)
		{
			values[i] = Convert(args[i], parameters[i].ParameterType);
		}
		try
		{
			method.Invoke(component, values);
		}
		catch (TargetInvocationException e)
		{
			Debug.LogException(e.InnerException);
		}
	}

	static IEnumerable<Component> ActiveComponents(string typeName)
	{
		foreach (var go in AllActive())
		{
			foreach (var c in go.GetComponents<Component>())
			{
				if (c.GetType().Name == typeName)
				{
					yield return c;
				}
			}
		}
	}

	static object Convert(string text, Type type)
	{
		if (type == typeof(string))
		{
			return text;
		}
		if (type.IsEnum)
		{
			return Enum.Parse(type, text);
		}
		if (typeof(Screen).IsAssignableFrom(type))
		{
			return Transient.GetObject<Screen>(text);
		}
		return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	// ------------------------------------------------------
	static GameObject FindActive(string name)
	{
		var go = AllActive().FirstOrDefault(o => o.name == name);
		if (go == null)
		{
			Console.WriteLine("no active object: " + name);
		}
		return go;
	}

	static IEnumerable<GameObject> AllActive()
	{
		foreach (var root in EngineHost.SceneRoots())
		{
			foreach (var t in root.GetComponentsInChildren<Transform>())
			{
				yield return t.gameObject;
			}
		}
	}

	static void Tap(string name)
	{
		Hold(name, "0");
	}

	// A touch held for that many seconds of game time: it enters the object as it presses and
	// leaves it as it lifts.
	static void Hold(string name, string seconds)
	{
		var go = FindActive(name);
		if (go == null)
		{
			return;
		}
		var data = new PointerEventData(EventSystem.current);
		ExecuteUp(go, data, ExecuteEvents.pointerEnterHandler);
		ExecuteUp(go, data, ExecuteEvents.pointerDownHandler);
		if (seconds != "0")
		{
			Wait(float.Parse(seconds, CultureInfo.InvariantCulture));
		}
		ExecuteUp(go, data, ExecuteEvents.pointerUpHandler);
		var clicked = ExecuteUp(go, data, ExecuteEvents.pointerClickHandler);
		ExecuteUp(go, data, ExecuteEvents.pointerExitHandler);
		if (clicked == null)
		{
			// Nothing on the canvas takes it: the town's raycast hands the tap to the object it hits.
			go.SendMessage("Hit", new RaycastHit(), SendMessageOptions.DontRequireReceiver);
		}
	}

	// As the event system does: the event goes to the nearest object up the hierarchy that handles it.
	static GameObject ExecuteUp<T>(GameObject go, PointerEventData data, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
	{
		for (var t = go.transform; t != null; t = t.parent)
		{
			if (ExecuteEvents.Execute(t.gameObject, data, handler))
			{
				return t.gameObject;
			}
		}
		return null;
	}

	// A finger pressed on one object, moved past the drag threshold towards the other, over it,
	// and lifted there; the pointer is seen by the game's polling as it would be on a device, and
	// the drag events go to what handles them, as the event system sends them.
	static void Drag(string from, string to)
	{
		var item = FindActive(from);
		var target = item != null ? FindActive(to) : null;
		if (target == null)
		{
			return;
		}
		Vector2 start = ScreenPoint(item), end = ScreenPoint(target), step = end - start;
		step = Mathf.Abs(step.x) > Mathf.Abs(step.y) ? new Vector2(step.x < 0f ? -40f : 40f, 0f) : new Vector2(0f, step.y < 0f ? -40f : 40f);
		var data = new PointerEventData(EventSystem.current) { position = start };
		EngineHost.SetPointer(start, true);
		var pressed = ExecuteUp(item, data, ExecuteEvents.pointerDownHandler);
		EngineHost.RunFrame(Program.FrameTime);
		EngineHost.SetPointer(start + step, true);
		data.position = start + step;
		data.dragging = true;
		var dragged = ExecuteUp(item, data, ExecuteEvents.beginDragHandler);
		ExecuteUp(item, data, ExecuteEvents.dragHandler);
		EngineHost.RunFrame(Program.FrameTime);
		EngineHost.SetPointer(end, true);
		data.position = end;
		ExecuteUp(item, data, ExecuteEvents.dragHandler);
		EngineHost.RunFrame(Program.FrameTime);
		ExecuteUp(target, data, ExecuteEvents.pointerEnterHandler);
		EngineHost.SetPointer(end, false);
		ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
		if (dragged != null)
		{
			ExecuteEvents.Execute(dragged, data, ExecuteEvents.endDragHandler);
		}
	}

	// Two fingers pressed on an object, either side of its centre, then spread by a factor and
	// turned by an angle (degrees, anticlockwise) and lifted.
	static void Pinch(string name, string scaleText, string degreesText)
	{
		var go = FindActive(name);
		if (go == null)
		{
			return;
		}
		Vector2 center = ScreenPoint(go), half = new Vector2(50f, 0f);
		Vector2 turned = Quaternion.Euler(0f, 0f, float.Parse(degreesText, CultureInfo.InvariantCulture)) * half * float.Parse(scaleText, CultureInfo.InvariantCulture);
		var fingers = new[]
		{
			new PointerEventData(EventSystem.current) { pointerId = 0, position = center - half },
			new PointerEventData(EventSystem.current) { pointerId = 1, position = center + half },
		};
		foreach (var finger in fingers)
		{
			ExecuteUp(go, finger, ExecuteEvents.pointerDownHandler);
			ExecuteUp(go, finger, ExecuteEvents.beginDragHandler);
		}
		fingers[0].position = center - turned;
		fingers[1].position = center + turned;
		foreach (var finger in fingers)
		{
			ExecuteUp(go, finger, ExecuteEvents.dragHandler);
		}
		foreach (var finger in fingers)
		{
			ExecuteUp(go, finger, ExecuteEvents.endDragHandler);
			ExecuteUp(go, finger, ExecuteEvents.pointerUpHandler);
		}
	}

	static Vector2 ScreenPoint(GameObject go)
	{
		var rt = go.transform as RectTransform;
		return rt != null ? (Vector2)rt.TransformPoint(rt.rect.center) : (Vector2)go.transform.position;
	}

	static void TypeText(string name, string text)
	{
		var go = FindActive(name);
		if (go == null)
		{
			return;
		}
		var input = go.GetComponent<TMP_InputField>();
		if (input == null)
		{
			Console.WriteLine("no input field: " + name);
			return;
		}
		input.text = text;
		input.onSubmit.Invoke(text);
	}

	// ------------------------------------------------------
	// An object's local pose, and the colour and texture its graphic or renderer draws with.
	static void Inspect(string name)
	{
		var go = FindActive(name);
		if (go == null)
		{
			return;
		}
		var t = go.transform;
		string line = name + ": position " + t.localPosition + " rotation " + t.localEulerAngles;
		var graphic = go.GetComponent<Graphic>();
		var renderer = go.GetComponent<Renderer>();
		if (graphic != null)
		{
			line += " colour " + graphic.color + (graphic is RawImage raw ? " texture " + (raw.texture != null) : "");
		}
		else if (renderer != null)
		{
			var block = new MaterialPropertyBlock();
			renderer.GetPropertyBlock(block);
			line += " colour " + block.GetColor("_Color") + " texture " + (block.GetTexture("_MainTex") != null);
		}
		Console.WriteLine(line);
		Console.Out.Flush();
	}

	// ------------------------------------------------------
	static void Show()
	{
		var screen = ScreenManager.Instance != null ? ScreenManager.Instance.Screen : null;
		Console.WriteLine(screen != null ? screen.Id : "(no screen)");
		foreach (var t in SceneBuilder.Canvas.GetComponentsInChildren<Transform>())
		{
			var text = t.GetComponent<TMP_Text>();
			if (text != null && text.enabled)
			{
				Console.WriteLine(t.name + ": " + text.text);
			}
			var uiText = t.GetComponent<Text>();
			if (uiText != null && uiText.enabled)
			{
				Console.WriteLine(t.name + ": " + uiText.text);
			}
		}
		Console.Out.Flush();
	}
}
