/*
 * A tutorial element that shows text through its MarkupText label and ignores the text when no
 * label is assigned.
 */
using UnityEngine;

public class TutorialMessage : TutorialElement
{
    [SerializeField]
    private MarkupText _label;

    public void SetText(string text)
    {
        if (_label != null)
        {
            _label.Text = text;
        }
    }
}
