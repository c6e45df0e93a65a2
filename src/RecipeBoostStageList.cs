/*
 * Spawns one item per boost stage and forwards each item's dial-stopped signal as the item's index
 * plus its stage. The handler is attached on spawn and removed on despawn.
 */
using System;
using UnityEngine;

public class RecipeBoostStageList : BaseList<RecipeBoostStageListItem> {
    public Action<int, RecipeBoostStage> sigBoostStageStopped;

    public override RecipeBoostStageListItem SpawnItem(RecipeBoostStageListItem prefab) {
        var item = base.SpawnItem(prefab);
        item.sigBoostDialStopped += OnBoostDialStopped;
        return item;
    }

    public override void DespawnItem(RecipeBoostStageListItem item) {
        item.sigBoostDialStopped -= OnBoostDialStopped;
        base.DespawnItem(item);
    }

    public override void RefreshList() {
        // Clearing first keeps repeated refreshes from stacking items.
        Clear();
        var boostStages = RecipeBoostManager.Instance.BoostStages;
        if (boostStages == null) {
            return;
        }
        for (var i = 0; i < boostStages.Count; i++) {
            var boostStage = boostStages[i];
            var item = SpawnItem();
            item.SetBoostStage(boostStage);
        }
    }

    void OnBoostDialStopped(RecipeBoostStageListItem item) {
        // An item that is not in the list yields index -1.
        var ix = _items.FindIndex(x => x == item);
        sigBoostStageStopped?.Invoke(ix, item.BoostStage);
    }
}
