/*
 * Loads boost stage definitions when the app's main load runs, turning each CSV row into a
 * RecipeBoostStage. The stages go into a shared list that the boost screen and the stage list
 * read. Without an asset the list stays empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class RecipeBoostManager : SingletonBehaviour<RecipeBoostManager> {
    [SerializeField] private TextAsset _csvBoostStages;

    List<RecipeBoostStage> _boostStages = new List<RecipeBoostStage>();

    public List<RecipeBoostStage> BoostStages => _boostStages;

    protected override void Awake () {
        base.Awake();

        AppManager.sigAppMainLoad.Add (MainLoad, 5);
    }

    void MainLoad() {
        if (_csvBoostStages == null) {
            return;
        }
        var table = ParseCSV.parse(_csvBoostStages.text);
        for (var i = 0; i < table.Count; i++) {
            var boostStage = new RecipeBoostStage(table[i]);
            _boostStages.Add(boostStage);
        }
    }
}
