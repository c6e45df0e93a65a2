/// <summary>
/// On show it compares the integer scores of the research's next recipe and its prototype's current
/// recipe. It then chooses title, message and button terms for success, equal score or failure.
/// Those are published localized as Transient values, along with both scores and a preset flag.
/// ConfirmRecipe starts research only after a success, then pops the screen.
/// </summary>
public class RecipeBoostedScreen : SingletonBehaviour<RecipeBoostedScreen> {
    Screen _screen;
    bool _success;

    protected override void Awake() {
        base.Awake();

        _screen = GetComponent<Screen>();
        if (_screen != null) {
            _screen.sigShow += OnScreenShow;
        }
    }

    public void Show() {
        ScreenManager.Instance.Push(_screen);
    }

    void OnScreenShow(Screen screen, ScreenTransition trasition) {
        var newRecipe = ResearchManager.Instance.NextRecipe;
        var previousRecipe = newRecipe.Prototype.CurrentRecipe;
        // Casting truncates, so 7.9 against 7.2 compares as 7 and 7 and shows the same-score
        // message.
        var previousScore = (int)previousRecipe.Score;
        var newScore = (int)newRecipe.Score;
        // A higher score counts as success.
        _success = previousScore < newScore;
        string titleTerm = null;
        string msgTerm = null;
        string buttonTerm = null;
        if (_success) {
            titleTerm = "MENU_RESEARCH_SUCCESS_TITLE";
            msgTerm = "MENU_RESEARCH_SUCCESS_MSG";
            buttonTerm = "MENU_RESEARCH_SUCCESS_BTN";
        } else {
            titleTerm = "MENU_RESEARCH_FAILED_TITLE";
            buttonTerm = "MENU_RESEARCH_FAILED_BTN";
            if (previousScore == newScore) {
                msgTerm = "MENU_RESEARCH_SAME_SCORE_MSG";
            } else {
                msgTerm = "MENU_RESEARCH_FAILED_MSG";
            }
        }
        // The flag comes from whether the previous recipe is a preset.
        var isNewRecipe = previousRecipe.IsPreset;
        Transient.SetBool("RESEARCH_IS_NEW_RECIPE", isNewRecipe);
        Transient.SetInt("RESEARCH_FINISHED_OLD_SCORE", previousScore);
        Transient.SetInt("RESEARCH_FINISHED_NEW_SCORE", newScore);
        Transient.SetString("RESEARCH_FINISHED_TITLE", LocalizationManager.Localize(titleTerm));
        Transient.SetString("RESEARCH_FINISHED_MSG", LocalizationManager.Localize(msgTerm));
        Transient.SetString("RESEARCH_FINISHED_BTN", LocalizationManager.Localize(buttonTerm));
    }

    public void ConfirmRecipe() {
        if (_success) {
            ResearchManager.Instance.StartResearch();
        }
        ScreenManager.Instance.Pop();
    }
}
