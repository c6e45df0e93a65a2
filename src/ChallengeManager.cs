/*
 * A singleton that owns every challenge and connects it to app loading and persistence. On main
 * load it parses the CSV into Challenge objects. It writes each challenge that is not in None
 * state as JSON under "CHALLENGE_" plus its id. Restore resets each challenge before overlaying
 * its stored data, so a challenge with no stored key ends in None.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChallengeManager : SingletonBehaviour<ChallengeManager> {

	[SerializeField]
	private TextAsset				_csvChallenges;

	private List<Challenge>			_challenges = new List<Challenge>();


	public List<Challenge> Challenges {
		get { return _challenges; }
	}

	protected override void Awake() {
		base.Awake();

		// Hooks into the app load and the persistence reset and restore lists with a numeric
		// argument, and into save through a plain event.
		AppManager.sigAppMainLoad.Add(OnLoad, 3);
		PersistenceManager.sigResetState.Add(ResetState, 3);
		PersistenceManager.sigSaveState += SaveState;
		PersistenceManager.sigRestoreState.Add(RestoreState, 3);
	}

	private void OnLoad() {
		LoadChallenges(_csvChallenges);
	}

	//------------------------------------------------------------------------
	private void ResetState() {
		for (int i = 0; i < _challenges.Count; ++i) {
			Challenge challenge = _challenges[i];
			challenge.Reset();
		}
	}

	private void SaveState(PersistedState persistedState) {
		for (int i = 0; i < _challenges.Count; ++i) {
			Challenge challenge = _challenges[i];
			// A challenge with id "speed" is stored under "CHALLENGE_speed".
			string key = "CHALLENGE_" + challenge.Id;

			// Challenges in None state are not written; the store is cleared before each save, so no
			// stale key remains.
			if (challenge.State != ChallengeState.None) {
				string challengeJson = JsonUtility.ToJson(challenge);
				persistedState.SetString(key, challengeJson);
			}
		}
	}

	private void RestoreState(PersistedState persistedState) {
		for (int i = 0; i < _challenges.Count; ++i) {
			Challenge challenge = _challenges[i];
			string key = "CHALLENGE_" + challenge.Id;
			// Resetting first matters because a challenge saved in None state has no key, and it
			// must not keep progress from before the restore.
			challenge.Reset();
			persistedState.Restore(key, challenge);
		}
	}
	

	//------------------------------------------------------------------------
	private void LoadChallenges(TextAsset cvsTextAsset) {
		if (cvsTextAsset == null) {
			Debug.LogError("ChallengeManager.LoadChallenges - Missing csv file");
			return;
		}

		List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
		// Each parsed row becomes one Challenge, in file order.
		CSVTools.ParseCSV(cvsTextAsset.text, rows);

		for (int i = 0; i < rows.Count; ++i) {
			Challenge challenge = new Challenge(rows[i]);
			_challenges.Add(challenge);
		}
	}


	//------------------------------------------------------------------------
	public Challenge GetChallenge(string id) {
		Challenge result = null;

		if (string.IsNullOrEmpty(id) == false) {
			// Returns the first challenge with a matching id; a null or empty id gives null and
			// logs an error.
			result = _challenges.Find((x) => x.Id == id);
		}

		if (result == null) {
			Debug.LogErrorFormat("ChallengeManager.GetChallenge - Could not find challenge with id={0}", id);
		}

		return result;
	}

	//------------------------------------------------------------------------
	static public double ApplyLevelScale(double value, float scale, float bump, int level) {
		// Computes value times scale raised to level, plus bump times level. For example, 100,
		// 1.5, 10, 2 gives 100 × 2.25 + 20 = 245, and level 0 returns the value unchanged.
		return value * Mathf.Pow(scale, level) + bump * level;
	}
}
