/*
 * Holds the base state of a prompt that shows a character and message and takes a yes or no
 * response. Respond records only the first response and starts a two-second timer, whose end
 * raises sigFinished. Message, response and finish signals let the UI follow along. State is saved
 * as a JSON list of the type name and the object's JSON, so a loader can read the type first and
 * then overwrite a matching instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public abstract class Situation
{
	[SerializeField] string _message;
	[SerializeField] protected CharacterDesc _characterDesc = new CharacterDesc();
	[SerializeField] protected SituationResponse _response;

	public Action<Situation,string> sigMessageChanged;
	public Action<Situation,SituationResponse> sigResponded;
	public Action<Situation> sigFinished;

	/// <summary>
	/// The delay in seconds between the first response and Finish.
	/// </summary>
	EasyTimer _finishTimer = new EasyTimer(2.0f);

	//////////////////////////////////////////////////////////

	public string Message
	{
		get { return _message; }
	}

	public CharacterDesc CharacterDesc
	{
		get { return _characterDesc; }
	}
	
	public SituationResponse Response
	{
		get { return _response; }
	}
	
	public virtual void Init()
	{
		// Init must run before Respond for the timer to reach Finish.
		_finishTimer.sigFinished += OnFinishTimerFinished;
	}

	public virtual void Clear()
	{
		SetMessage(null);
		// Resetting to None enables the responses again.
		SetResponse(SituationResponse.None);
	}

	public virtual void OnEnable() {}
	public virtual void OnDisable() {}

	public abstract string GetResponseDisplayText(SituationResponse option);

	public virtual SituationResponseOutcome GetResponseOutcome(SituationResponse response)
	{
		if (response == SituationResponse.Yes)
		{
			return SituationResponseOutcome.Good;
		}
		else if (response == SituationResponse.No)
		{
			return SituationResponseOutcome.Bad;
		}

		return SituationResponseOutcome.Neutral;
	}

	public virtual bool IsResponseEnabled(SituationResponse response)
	{
		return (_response == SituationResponse.None);
	}
	
	public virtual void Respond(SituationResponse response, PushButton button)
	{
		// Only the first response is stored and starts the timer. sigResponded fires on every
		// call.
		if (_response == SituationResponse.None)
		{
			_finishTimer.Start();
			SetResponse(response);
		}
		
		if (sigResponded != null)
		{
			sigResponded(this, response);
		}
	}

	void OnFinishTimerFinished()
	{
		Finish();
	}
	
	public virtual string SaveState()
	{
		List<string> saveList = new List<string>();

		// The format is a two-element list, such as the type name followed by the JsonUtility
		// output of this object.
		saveList.Add(GetType().Name);
		saveList.Add(JsonUtility.ToJson(this));

		return JsonHelper.ToJson(saveList);
	}

	public static string GetTypeFromState(string stateString)
	{
		string typeString = null;

		List<string> saveList = JsonHelper.FromJsonList<string>(stateString);
		// An empty list gives null.
		if (saveList.Count >= 1)
		{
			typeString = saveList[0];
		}

		return typeString;
	}
	
	public virtual void RestoreState(string stateString)
	{
		List<string> saveList = JsonHelper.FromJsonList<string>(stateString);
		if (saveList.Count >= 2)
		{
			// Overwrites this existing instance's serialized fields. With fewer than two entries
			// it changes nothing.
			JsonUtility.FromJsonOverwrite(saveList[1], this);
		}
	}
	
	protected void SetMessage(string message)
	{
		// The signal fires only on a real change.
		if (_message != message)
		{
			_message = message;

			if (sigMessageChanged != null)
			{
				sigMessageChanged(this, _message);
			}
		}
	}
	
	protected void SetResponse(SituationResponse response)
	{
		if (_response != response)
		{
			_response = response;
		}
	}
	
	public void Finish()
	{
		if (sigFinished != null)
		{
			sigFinished(this);
		}
	}
}
