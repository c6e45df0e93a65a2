/*
 * Extends the alert into a full-screen dialog whose buttons report the chosen index through
 * sigAction. Each start and end of a show or hide is counted with the transition counter of
 * ScreenManager. Button labels are filled in, and button objects shown or hidden, to match the
 * requested actions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MessageBox : AlertPrefab {

    [SerializeField] private List<MarkupText> _actionLabels;
    [SerializeField] private List<GameObject> _actionObjects;

    public Action<int> sigAction;

    protected override void Awake() {
        base.Awake();

        sigShow += OnStartTransition;
        sigShowCompleted += OnEndTransition;
        sigHide += OnStartTransition;
        sigHideCompleted += OnEndTransition;

        // Stretches the box to fill its parent with zero offsets.
        var rect = GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    private void OnStartTransition(AlertPrefab alert) {
        SingletonBehaviour<ScreenManager>.Instance.IncrementTransitionsInProgress();
    }

    private void OnEndTransition(AlertPrefab alert) {
        SingletonBehaviour<ScreenManager>.Instance.DecrementTransitionsInProgress();
    }

    /// <summary>
    /// Dropping sigAction stops callbacks from an earlier use firing if the instance is shown
    /// again.
    /// </summary>
    public override void Clear() {
        base.Clear();

        sigAction = null;
    }

    /// <summary>
    /// The callback runs before Hide, so it sees the box still in its shown state.
    /// </summary>
    public void HideWithAction(int ix) {
        if (sigAction != null) {
            sigAction(ix);
        }

        Hide();
    }

    /// <summary>
    /// With three action objects and two texts, objects 0 and 1 get their labels and are activated,
    /// and object 2 is deactivated; texts beyond the length of either list are skipped.
    /// </summary>
    public void SetActionsText(List<string> actionsText) {
        for (int ix = 0; ix < actionsText.Count; ix++) {
            if (ix < _actionLabels.Count && _actionLabels[ix] != null) {
                _actionLabels[ix].SetText(actionsText[ix]);
            }

            if (ix < _actionObjects.Count && _actionObjects[ix] != null) {
                _actionObjects[ix].gameObject.SetActive(true);
            }
        }

        for (int ix = actionsText.Count; ix < _actionObjects.Count; ix++) {
            if (_actionObjects[ix] != null) {
                _actionObjects[ix].gameObject.SetActive(false);
            }
        }
    }
}

public class MessageBoxConfig {
    public string title;
    public string message;

    public List<string> actions;
    public Action<int>  actionCallback;
    public MessageBox   prefab;
}
