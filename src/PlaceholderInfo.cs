/*
 * Shows a title and message through PlaceholderManager when clicked, wiring itself to a Button on
 * the same object if there is one.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlaceholderInfo : MonoBehaviour
{
    [SerializeField]
    private string _title;

    [SerializeField]
    private bool _localizeTitle;

    [SerializeField]
    [TextArea(3, 10)]
    private string _message;

    [SerializeField]
    private bool _localizeMessage;

    private void Awake()
    {
        Button button = GetComponent<Button>();
        if (button)
        {
            button.onClick.AddListener(ShowInfo);
        }
    }

    /// <summary>
    /// Does nothing when no PlaceholderManager exists. When a localize flag is set, that field is
    /// passed to LocalizationManager.Localize as a key; otherwise it is shown as written.
    /// </summary>
    public void ShowInfo()
    {
        if(PlaceholderManager.Instance)
        {
            string title = _title;
            string message = _message;
            if (_localizeTitle)
            {
                title = LocalizationManager.Localize(_title);
            }

            if (_localizeMessage)
            {
                message = LocalizationManager.Localize(_message);
            }
            PlaceholderManager.Instance.ShowDialog(title, message);
        }
    }
}
