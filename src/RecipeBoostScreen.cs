/// <summary>
/// Runs the boost sequence: on show it resets to stage 0, and each stage the list reports as
/// stopped advances to the next one. When the last stage stops, it averages all stage values,
/// publishes and applies the total boost, and replaces itself with the boosted screen.
/// </summary>
public class RecipeBoostScreen : SingletonBehaviour<RecipeBoostScreen> {
    Screen _screen;
    [UnityEngine.SerializeField] private float _finalBoost = 0;
    [UnityEngine.SerializeField] private RecipeBoostStageList _boostStageList;
    [UnityEngine.SerializeField] private ScrollRectGridSnap _boostListGridSnap;

    int _boostStageIx;
    float _totalBoost;

    protected override void Awake() {
        base.Awake();

        _screen = GetComponent<Screen>();
        if (_screen != null) {
            _screen.sigShow += OnScreenShow;
        }

        if (_boostStageList != null) {
            _boostStageList.sigBoostStageStopped += OnBoostStageStopped;
        }
    }

    public void Show() {
        ScreenManager.Instance.Push(_screen);
    }

    void OnScreenShow(Screen screen, ScreenTransition trasition) {
        SetBoostStageIx(0);
        // A direct scroll is needed because SetBoostStageIx does nothing when the index is already
        // 0.
        if (_boostListGridSnap != null) {
            _boostListGridSnap.ScrollToIx(0);
        }
    }

    void SetBoostStageIx(int ix) {
        if (_boostStageIx != ix) {
            _boostStageIx = ix;
            if (_boostListGridSnap != null) {
                _boostListGridSnap.AutoScrollToIx(_boostStageIx);
            }
        }
    }

    public void OnBoostStageStopped(int ix, RecipeBoostStage boostStage) {
        UnityEngine.Debug.LogFormat("{0} Stopped at {1}", boostStage.Id, boostStage.Value);
        var boostStages = RecipeBoostManager.Instance.BoostStages;
        if (ix < boostStages.Count - 1) {
            SetBoostStageIx(ix + 1);
        }
        if (ix == boostStages.Count - 1) {
            var totalBoost = 0f;
            var boostCount = boostStages.Count;
            // Averages all stage values: 1, 0.75 and 0.25 over three stages give about 0.667.
            for (var i = 0; i < boostCount; i++) {
                totalBoost += boostStages[i].Value / boostCount;
            }
            SetTotalBoost(totalBoost);
            // Reads the field that SetTotalBoost just set, which equals totalBoost whether or not
            // it changed.
            ResearchManager.Instance.ApplyBoost(_totalBoost);
            ScreenManager.Instance.Pop();
            ScreenManager.Instance.Push(Transient.GetObject<Screen>("SCREEN_RECIPE_BOOSTED"));
        }
    }

    void SetTotalBoost(float totalBoost) {
        if (_totalBoost != totalBoost) {
            _totalBoost = totalBoost;
            Transient.SetFloat("RECIPE_BOOST_TOTAL", _totalBoost);
        }
    }
}
