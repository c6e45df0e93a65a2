/*
 * Shows a title and message in a message box with the OK action.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlaceholderManager : SingletonBehaviour<PlaceholderManager>
{
    public void ShowDialog(string title, string message)
    {
        MessageBoxManager.Instance.ShowMessageBox(title, message, MessageBoxManager.OkAction);
    }

}
