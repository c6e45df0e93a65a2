/*
 * Creates message boxes through the sibling AlertManager, fills in their actions and wires an
 * optional callback. It broadcasts static signals when a box is created and when that box starts
 * hiding. Awake also builds the shared default action lists once; each entry is label text that
 * SetActionsText later places on a button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof (AlertManager))]
public class MessageBoxManager : SingletonBehaviour<MessageBoxManager> {

    [SerializeField] private MessageBox _messageBoxPrefab;

    public static Action<MessageBox> sigShowMessageBox;
    public static Action<MessageBox> sigHideMessageBox;

    public static List<string> YesNoActions;
    public static List<string> OkayCancelActions;
    public static List<string> OkAction;
    
    private AlertManager _alertManager;

    protected override void Awake() {
        base.Awake();

        InitProperties();

        if (YesNoActions == null) {
            YesNoActions = new List<string>();
            YesNoActions.Add("{loc:MENU_YES}");
            YesNoActions.Add("{loc:MENU_NO}");
        }

        if (OkayCancelActions == null) {
            OkayCancelActions = new List<string>();
            OkayCancelActions.Add("{loc:MENU_OK}");
            OkayCancelActions.Add("{loc:MENU_CANCEL}");
        }

        if (OkAction == null) {
            OkAction = new List<string>();
            OkAction.Add("{loc:MENU_OK}");
        }
    }

    private void InitProperties() {
        if (_alertManager == null) {
            _alertManager = GetComponent<AlertManager>();
        }
    }

    /// <summary>
    /// InitProperties is repeated so the call works even if it arrives before Awake. A duration of
    /// 0 leaves the alert timer off, so the box stays until Hide or HideWithAction is called.
    /// </summary>
    public MessageBox ShowMessageBox(string title, string message, List<String> actions, Action<int> actionCallback = null, MessageBox prefab = null) {

        InitProperties();

        if (prefab == null) {
            prefab = _messageBoxPrefab;
        }

        var messageBox = _alertManager.CreateAlert<MessageBox>(prefab, message, title, null, 0f);
        messageBox.SetActionsText(actions);

        if (actionCallback != null) {
            messageBox.sigAction += actionCallback;
        }

        if (sigShowMessageBox != null) {
            sigShowMessageBox(messageBox);
        }

        messageBox.sigHide += OnHideMessageBox;

        return messageBox;
    }

    /// <summary>
    /// Unsubscribes itself, so each ShowMessageBox call produces at most one sigHideMessageBox for
    /// its box.
    /// </summary>
    private void OnHideMessageBox(AlertPrefab messageBox) {
        if (sigHideMessageBox != null) {
            sigHideMessageBox((MessageBox)messageBox);
        }

        messageBox.sigHide -= OnHideMessageBox;
    }
}
