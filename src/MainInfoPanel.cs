/*
 * Drives a panel's show and minimise animator flags and a set of child popups, of which at most
 * one stays showing, with a background fade that follows it. Popups are collected and hidden in
 * Start. An insufficient-funds event opens the popup whose stat id matches the stat that ran
 * short.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainInfoPanel : MonoBehaviour
{
    [SerializeField] FadeCanvasGroup _popupBackgroundFade;
    [SerializeField] Animator _animator;
    
    List<MainInfoPanelPopup> _popups = new List<MainInfoPanelPopup>();

    private void Start()
    {
        // force the main info panel right to touch the right edge of the screen
        RectTransform rect = GetComponent<RectTransform>();
        RectTransform safeAreaContainer = Transient.GetObject<RectTransform>("MAIN_INFO_PANEL_CONTAINER");
        if (rect != null && safeAreaContainer != null)
        {
            rect.FitToParent(safeAreaContainer);
        }

        // find the popups and hide them by default
        GetComponentsInChildren<MainInfoPanelPopup>(true, _popups);
        for (int i = 0; i < _popups.Count; ++i)
        {
            _popups[i].gameObject.SetActive(false);
        }

        // listen to stat decrementer
        StatDecrementer.sigInsufficientFunds += OnInsufficientFunds;
    }

    void OnInsufficientFunds(StatInstance statInstance, float amount)
    {
        // find the popup of the stat correspondent to the statId
        MainInfoPanelPopup popup = _popups.Find(x => x.InsufficentFundsStatId == statInstance.StatId);

        if (popup != null)
        {
            // Hiding everything first makes the following toggle always open the popup, rather
            // than close it when it was already showing.
            HideAllPopups();
            TogglePopup(popup);
        }        
    }

    public void Show(bool show)
    {
        if (_animator != null)
        {
            _animator.SetBool("Show", show);
        }
    }

    public void Minimise(bool minimise)
    {
        if (_animator != null)
        {
            _animator.SetBool("IsMinimised", minimise);
        }
    }

    public void HideAllPopups()
    {
        TogglePopup(null);
    }

    public void TogglePopup(MainInfoPanelPopup popup)
    {
        if (popup != null)
        {
            popup.Toggle();
        }

        for (int i = 0; i < _popups.Count; ++i)
        {
            if (popup == _popups[i]) continue;

            if (_popups[i].IsShowing)
            {
                _popups[i].Hide();
            }
        }

        if (_popupBackgroundFade != null)
        {
            // Fades in only when the requested popup ended up showing; passing null, or toggling a
            // popup closed, fades out.
            if (popup == null || !popup.IsShowing)
            {
                _popupBackgroundFade.FadeOut();
            }
            else
            {
                _popupBackgroundFade.FadeIn();
            }
        }
    }
}
