/*
 * Click handler that runs one ScreenManager operation (push, pop, pop-to, or pop then push) on a
 * screen given by reference or looked up in Transient by _screenId.
 */
using System;
using UnityEngine;

public class ScreenAction : OnClickHandler
{
    public enum Action
    {
        Push,
        Pop,
        PopTo,
        PopAndPush
    }

    [SerializeField]
    private Action _action;

    [SerializeField]
    private Screen _screen;

    [SerializeField]
    private string _screenId;

    protected override void OnClick()
    {
        if (_screen == null)
        {
            // The looked-up screen is kept in _screen, so later clicks skip the lookup.
            _screen = Transient.GetObject<Screen>(_screenId);
        }

        switch (_action)
        {
            case Action.Push:
                ScreenManager.Instance.Push(_screen);
                break;
            case Action.Pop:
                ScreenManager.Instance.Pop();
                break;
            case Action.PopTo:
                ScreenManager.Instance.PopTo(_screen);
                break;
            case Action.PopAndPush:
                // Pop followed by Push replaces the top screen with _screen.
                ScreenManager.Instance.Pop();
                ScreenManager.Instance.Push(_screen);
                break;
        }
    }
}
