/*
 * Fills a list with one UpgradeListItem per upgrade from UpgradeManager, in manager order,
 * optionally limited to one tier and to one cost stat. A pooled tier title row goes before each
 * run of upgrades that share a tier. The list is rebuilt when the app signals main-ready and
 * whenever SetTier changes the tier.
 */
using UnityEngine;

public class UpgradeList : BaseList<UpgradeListItem>
{
	[SerializeField] MarkupText _tierTitlePrefab;
	[SerializeField] string _statFilter;

	PrefabPool<MarkupText> _tierTitlePool;

	int _tier = 0;

	protected override void Awake()
	{
		base.Awake();

		if(_tierTitlePrefab != null)
		{
			_tierTitlePool = new PrefabPool<MarkupText>(_tierTitlePrefab);

			// The title prefab is hidden so only the pooled copies appear.
			_tierTitlePrefab.gameObject.SetActive(false);
		}

		AppManager.sigAppMainReady += () => { RefreshList(); } ;
	}

	public override void Clear()
	{
		base.Clear();

		if(_tierTitlePool != null) _tierTitlePool.Clear();
	}

	public void SetTier(int tier)
	{
		if(_tier != tier)
		{
			_tier = tier;

			RefreshList();
		}
	}

	public override void RefreshList()
	{
		// RefreshList does nothing until list content exists and the manager instance is
		// available.
		if(_listContent == null) return;

		UpgradeManager manager = UpgradeManager.Instance;
		if(manager == null) return;

		Clear();

		var upgrades = manager.Upgrades;

		int lastTier = 0;

		for(int i = 0; i < upgrades.Count; ++i)
		{
			// A tier of 0 means no tier filter.
			if(_tier > 0 && upgrades[i].Tier != _tier) continue;
			if(!string.IsNullOrEmpty(_statFilter) && upgrades[i].CostStat != _statFilter) continue;
				
			// Negative tiers are never listed, even when no filter is set.
			if(upgrades[i].Tier < 0) continue;

			// lastTier starts at 0, so the first kept upgrade always gets a title. A tier that
			// reappears after a different tier gets a second title.
			if(lastTier != upgrades[i].Tier)
			{
				if(_tierTitlePool != null)
				{
					MarkupText titleItem = _tierTitlePool.Take();

					AddToListContents(titleItem.transform);

					string tierStr = StatsManager.FormatUnitValue("UNIT_TIER", upgrades[i].Tier);
					titleItem.SetText(tierStr);
				}

				lastTier = upgrades[i].Tier;
			}

			UpgradeListItem item = SpawnItem();
			item.SetUpgrade(upgrades[i]);
			item.transform.SetAsLastSibling();
		}
	}
}
