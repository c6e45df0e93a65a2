using System;
using System.Collections.Generic;

/// <summary>
/// Holds the current situation and a first-in first-out queue of waiting ones; when the current
/// one finishes the next one becomes current. The current and queued situations are saved and
/// restored.
/// </summary>
public class SituationManager : SingletonBehaviour<SituationManager>
{
	Situation _situation;
	List<Situation> _situationQueue = new List<Situation>();
	bool _finished;

	string _persistenceId = "SITUATIONS";

	public static Action<Situation> sigSituationChanged;

	public Situation Situation { get { return _situation; } }
	public List<Situation> SituationQueue { get { return _situationQueue; } }

	// ------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();

		PersistenceManager.sigSaveState += SaveState;
		// Shipment situations find their shipments by id, so shipments (6) are restored first.
		PersistenceManager.sigRestoreState.Add(RestoreState, 7);
		// Cleared before ShipmentSituationController (7) creates the new ones.
		PersistenceManager.sigResetState.Add(ResetState, 6);
	}

	/// <summary>
	/// The next situation is promoted a frame after the current one finishes, once every listener
	/// of its finish signal has run.
	/// </summary>
	void Update()
	{
		if (_finished)
		{
			_finished = false;
			SetSituation(TakeNextInQueue());
		}
	}

	// ------------------------------------------------------
	public T TakeSituation<T>() where T : Situation, new()
	{
		return (T)TakeSituation(typeof(T));
	}

	/// <summary>
	/// A new situation each time: a shipment situation keeps its shipment and message recipe
	/// through Clear, so a reused one given the same pooled shipment would show no message.
	/// </summary>
	Situation TakeSituation(Type type)
	{
		Situation situation = (Situation)Activator.CreateInstance(type);
		situation.Init();
		return situation;
	}

	public void PushSituation(Situation situation)
	{
		if (_situation == null)
		{
			SetSituation(situation);
		}
		else
		{
			_situationQueue.Add(situation);
		}
	}

	Situation TakeNextInQueue()
	{
		Situation next = null;
		if (_situationQueue.Count > 0)
		{
			next = _situationQueue[0];
			_situationQueue.RemoveAt(0);
		}

		return next;
	}

	void SetSituation(Situation situation)
	{
		if (_situation == situation) return;

		if (_situation != null)
		{
			_situation.sigFinished -= OnSituationFinished;
			_situation.OnDisable();
		}

		_situation = situation;

		if (_situation != null)
		{
			_situation.sigFinished += OnSituationFinished;
			_situation.OnEnable();
		}

		if (sigSituationChanged != null) sigSituationChanged(_situation);
	}

	void OnSituationFinished(Situation situation)
	{
		if (situation == _situation) _finished = true;
	}

	// ------------------------------------------------------
	void Clear()
	{
		_finished = false;

		SetSituation(null);
		_situationQueue.Clear();
	}

	void ResetState()
	{
		Clear();
	}

	/// <summary>
	/// Saves the current situation first, then the queue in order; one that has already finished
	/// is left out.
	/// </summary>
	void SaveState(PersistedState persistedState)
	{
		List<string> states = new List<string>();

		if (_situation != null && !_finished) states.Add(_situation.SaveState());

		for (int i = 0; i < _situationQueue.Count; ++i)
		{
			states.Add(_situationQueue[i].SaveState());
		}

		persistedState.SetStrings(_persistenceId, states);
	}

	/// <summary>
	/// Situations saved after they were answered were about to finish, so they are not brought back.
	/// </summary>
	void RestoreState(PersistedState persistedState)
	{
		Clear();

		List<string> states = persistedState.GetStrings(_persistenceId);
		if (states == null) return;

		for (int i = 0; i < states.Count; ++i)
		{
			Situation situation = TakeSituation(Type.GetType(Situation.GetTypeFromState(states[i])));
			situation.RestoreState(states[i]);

			if (situation.Response != SituationResponse.None) continue;

			PushSituation(situation);
		}
	}
}
