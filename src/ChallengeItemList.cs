/*
 * Shows one row for each item of the bound challenge, and rebuilds only when a different challenge
 * is set.
 */
using UnityEngine;

public class ChallengeItemList : BaseList<ChallengeItemListItem> {

	private Challenge		_challenge;


	//------------------------------------------------------------------------
	public void SetChallenge(Challenge challenge) {
		if (_challenge != challenge) {
			_challenge = challenge;
			RefreshList();
		}
	}


	//------------------------------------------------------------------------
	public override void RefreshList() {
		// If the content or prefab is missing, it returns before Clear, so existing rows stay in
		// place.
		if (_listContent == null || _itemPrefab == null) {
			return;
		}

		Clear();

		if (_challenge == null) {
			return;
		}

		var items = _challenge.Items;
		for (int i = 0; i < items.Count; ++i) {
			ChallengeItem challengeItem = items[i];

			// Items with an empty stat id get no row.
			if (!string.IsNullOrEmpty(challengeItem.StatId)) {
				ChallengeItemListItem item = SpawnItem();
				item.SetChallengeItem(challengeItem);
			}
		}
	}
}
