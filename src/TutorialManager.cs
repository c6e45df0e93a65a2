/*
 * Loads tutorial steps from a CSV asset at main load, saves and restores their state through the
 * PersistenceManager signals, and drives the step shown by the TutorialOverlay. A step starts
 * through ShowTutorial, ShowTutorialById or ShowFullTutorial, which resets every step and begins
 * at the first loaded row. NextTutorialItem follows the current step's NextId; an id that matches
 * no step is raised as a custom tutorial event instead. Changing the current step updates the
 * overlay and fires sigTutorialItemChanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialManager : SingletonBehaviour<TutorialManager>
{
    //
    // Unity Inspector fields
    //
    [SerializeField]
    private TextAsset _csvTutorialItems;
    [SerializeField]
    private TutorialOverlay _tutorialOverlay;
    [SerializeField]
    private RectTransform _tutorialOverlayContainer;

    //
    // Members
    //
    private TutorialItem _tutorialItem;

    [SerializeField]
    private List<TutorialItem> _tutorialItems = new List<TutorialItem>();

    public static System.Action<string> sigCustomTutorialEvent;

    public static System.Action<TutorialItem> sigTutorialItemChanged;


    //
    // Properties
    //
    public TutorialOverlay TutorialOverlay { get { return _tutorialOverlay; } }


    // MonoBehaviour functions

    protected override void Awake()
    {
        base.Awake();

        AppManager.sigAppMainLoad.Add(MainLoad, 10);

        PersistenceManager.sigSaveState += SaveState;
        PersistenceManager.sigRestoreState.Add(RestoreState, 10);
        PersistenceManager.sigResetState.Add(ResetState, 10);

        if (_tutorialOverlay != null)
        {
            // Moves the overlay under the container and stretches it to fill it: anchors 0..1 with
            // zero offsets make its rect match the container's, and a unit scale resets any scale
            // picked up by the reparent.
            RectTransform tutorialOverlayTransform = _tutorialOverlay.transform as RectTransform;

            tutorialOverlayTransform.SetParent(_tutorialOverlayContainer);
            tutorialOverlayTransform.localScale = Vector3.one;
            tutorialOverlayTransform.anchorMin = Vector2.zero;
            tutorialOverlayTransform.anchorMax = Vector2.one;
            tutorialOverlayTransform.offsetMin = Vector2.zero;
            tutorialOverlayTransform.offsetMax = Vector2.zero;
        }
    }

    void MainLoad()
    {
        LoadTutorialItems();
    }

    void SaveState(PersistedState persistedState)
    {
        // Each item writes its own state into the shared PersistedState; restore and reset walk
        // the same list, so they cover only items loaded before they run.
        for (int ix = 0; ix < _tutorialItems.Count; ix++)
        {
            _tutorialItems[ix].SaveState(persistedState);
        }
    }

    void RestoreState(PersistedState persistedState)
    {
        for (int ix = 0; ix < _tutorialItems.Count; ix++)
        {
            _tutorialItems[ix].RestoreState(persistedState);
        }
    }

    void ResetState()
    {
        for (int ix = 0; ix < _tutorialItems.Count; ix++)
        {
            _tutorialItems[ix].Reset();
        }
    }

    void LoadTutorialItems()
    {
        if (_csvTutorialItems == null)
        {
            Debug.LogWarning("TutorialManager - no tutorial item csv file specified");
            return;
        }

        List<Dictionary<string, string>> table = new List<Dictionary<string, string>>();
        ParseCSV.parse(_csvTutorialItems.text, table);

        for (int ix = 0; ix < table.Count; ix++)
        {
            // Each row is a column-name-to-value map from the parser; rows with an empty id are
            // skipped.
            if (string.IsNullOrEmpty(table[ix]["id"]))
            {
                continue;
            }

            TutorialItem tutorialItem = new TutorialItem(table[ix]);
            _tutorialItems.Add(tutorialItem);
        }
    }

    void SetTutorialItem(TutorialItem tutorialItem)
    {
        // Repeated calls with the same item are ignored, so the overlay and listeners see each
        // change once.
        if (_tutorialItem != tutorialItem)
        {
            _tutorialItem = tutorialItem;

            if (_tutorialOverlay != null)
            {
                _tutorialOverlay.SetTutorialItem(_tutorialItem);
            }

            if (sigTutorialItemChanged != null)
            {
                sigTutorialItemChanged(_tutorialItem);
            }
        }
    }


    //
    // Public methods
    //
    public TutorialItem FindTutorialItem(string id)
    {
        // Returns the first item with that id, or null when none matches.
        return _tutorialItems.Find(x => x.Id == id);
    }

    public TutorialElement FindElement(string id, TutorialElementType elementType)
    {
        return _tutorialOverlay.FindElement(id, elementType);
    }

    public bool ShowFullTutorial()
    {
        TutorialItem tutorialItem = null;

        if (_tutorialItems.Count > 0)
        {
            tutorialItem = _tutorialItems[0];
        }

        // Clears every item's state before starting from the first one, so earlier progress is
        // wiped before the full run begins.
        ResetState();

        return ShowTutorial(tutorialItem);
    }

    public bool ShowTutorialById(string id)
    {
        TutorialItem tutorialItem = FindTutorialItem(id);

        return ShowTutorial(tutorialItem);
    }

    public bool ShowTutorial(TutorialItem tutorialItem)
    {
        bool didBegin = false;

        // Refuses when the component is disabled, the item is null (e.g. an unknown id) or the
        // item reports it cannot be shown; returns whether the step began.
        if (enabled && tutorialItem != null && tutorialItem.CanBeShown())
        {
            SetTutorialItem(tutorialItem);
            didBegin = true;
        }

        return didBegin;
    }

    public void NextTutorialItem()
    {
        if (_tutorialItem == null || !enabled)
        {
            return;
        }

        string customEventId = null;
        TutorialItem tutorialItem = null;

        // An empty NextId ends the tutorial: tutorialItem stays null, and SetTutorialItem(null)
        // clears the overlay.
        if (!string.IsNullOrEmpty(_tutorialItem.NextId))
        {
            tutorialItem = FindTutorialItem(_tutorialItem.NextId);
            if (tutorialItem == null)
            {
                // a custom event?
                customEventId = _tutorialItem.NextId;
            }
        }

        SetTutorialItem(tutorialItem);

        // The event fires after the current step has been cleared, so handlers see no active step
        // and may start another.
        if (!string.IsNullOrEmpty(customEventId))
        {
            SingletonBehaviour<TutorialManager>.Instance.InvokeCustomTutorialEvent(customEventId);
        }
    }

    public void Hide()
    {
        // Clears the current item first, which already passes null to the overlay; the overlay is
        // then hidden.
        SetTutorialItem(null);

        if (_tutorialOverlay != null)
        {
            _tutorialOverlay.Hide();
        }
    }

    public void InvokeCustomTutorialEvent(string id)
    {
        if (sigCustomTutorialEvent != null)
        {
            sigCustomTutorialEvent(id);
        }
    }
}
