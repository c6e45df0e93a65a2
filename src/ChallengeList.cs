/*
 * Fills the list with one row for each challenge held by ChallengeManager, in that manager's
 * order.
 */
using UnityEngine;

public class ChallengeList : BaseList<ChallengeListItem> {

	[SerializeField]
	private MissionType		_scope;


	//------------------------------------------------------------------------
	public override void RefreshList() {
		if (_listContent == null || _itemPrefab == null) {
			return;
		}

		// With no manager present, the list keeps its current rows.
		if (ChallengeManager.Instance == null) {
			return;
		}

		Clear();

		var challenges = ChallengeManager.Instance.Challenges;
		for (int i = 0; i < challenges.Count; ++i) {
			Challenge challenge = challenges[i];
			ChallengeListItem item = SpawnItem();
			item.SetChallenge(challenge);
		}
	}
}
