/*
 * Displays the current tutorial step over the UI: backdrop elements, a character, a message at the
 * step's chosen location, and pooled highlights attached to transforms registered in Transient.
 * SetTutorialItem swaps the step, counts the outgoing step as shown, shows or hides the overlay,
 * and rebuilds everything through Refresh. Any PushButton click advances the tutorial through
 * TutorialManager, unless the delay timer started by the last step change is still running. Hiding
 * clears the step at once but deactivates the GameObject only when the hide timer finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialOverlay : MonoBehaviour
{
    //
    // Unity Inspector fields
    //
    [SerializeField]
    private RectTransform _highlightParent;

    //
    // Members
    //
    private MultiPrefabPool<TutorialHighlight> _highlightPool;
    private TutorialItem _tutorialItem;
    private TutorialItem _nextItem;

    private List<TutorialElement> _allElements = new List<TutorialElement>();
    private List<TutorialMessage> _messages = new List<TutorialMessage>();

    private List<TutorialElement> _backdropElements;
    private TutorialElement _character;
    private TutorialMessage _message;

    /// <summary>
    /// Logical shown state: it flips to true together with activation, but on hide it turns false
    /// before the GameObject is deactivated by the timer.
    /// </summary>
    private bool _shown;

    /// <summary>
    /// Runs between Hide and OnHideCompleted, which deactivates the GameObject.
    /// </summary>
    private EasyTimer _hideTimer = new EasyTimer(0.3f);
    /// <summary>
    /// Started on each step change; while it runs, clicks do not advance, so rapid clicks cannot
    /// skip a step unseen.
    /// </summary>
    private EasyTimer _delayTimer = new EasyTimer(0.2f);

    public System.Action<TutorialItem> sigTutorialItemChanged;

    //
    // Properties
    //
    public TutorialItem TutorialItem { get { return _tutorialItem; } }

    // MonoBehaviour functions

    void Awake()
    {
        // The true flag includes inactive children, needed because every element is deactivated
        // just below.
        GetComponentsInChildren<TutorialMessage>(true, _messages);

        _highlightPool = new MultiPrefabPool<TutorialHighlight>();
        _highlightPool.ClearFunc = (x) => {
            x.SetTarget(null);
            x.gameObject.SetActive(false);
        };

        // Messages are collected here too, since TutorialMessage is a TutorialElement, so every
        // element starts inactive.
        GetComponentsInChildren<TutorialElement>(true, _allElements);

        for (int ix = 0; ix < _allElements.Count; ix++)
        {
            _allElements[ix].gameObject.SetActive(false);
        }

        PushButton.sigStaticButtonClick += OnPushButtonClick;

        _hideTimer.sigFinished += OnHideCompleted;

        // Starts with the GameObject inactive and _shown false; Refresh with no item clears
        // backdrops, character, highlights and message.
        OnHideCompleted();
        Refresh();
    }

    void OnDestroy()
    {
        PushButton.sigStaticButtonClick -= OnPushButtonClick;
    }

    /// <summary>
    /// Activates the GameObject and cancels a pending hide, so a step set during the hide delay is
    /// not deactivated under it.
    /// </summary>
    void Show()
    {
        if (_shown)
        {
            return;
        }

        _shown = true;
        gameObject.SetActive(true);

        _hideTimer.Cancel();
    }

    public void Hide()
    {
        if (!_shown)
        {
            return;
        }

        _shown = false;

        // Hide and SetTutorialItem call each other; clearing _shown first makes
        // SetTutorialItem(null) skip its own Hide call.
        SetTutorialItem(null);

        _hideTimer.Start();
    }

    public void OnHideCompleted()
    {
        gameObject.SetActive(false);
    }

    public void SetTutorialItem(TutorialItem item)
    {
        if (_tutorialItem != item)
        {
            if (_tutorialItem != null)
            {
                // The outgoing item counts as shown once when it is replaced, including when it is
                // cleared to null.
                _tutorialItem.IncrementTimesShown();
            }
            _tutorialItem = item;

            // Show and Hide run only on the switch between having and not having an item; moving
            // between two items keeps the overlay shown.
            if (_tutorialItem != null && !_shown)
            {
                Show();
            }
            else if (_tutorialItem == null && _shown)
            {
                Hide();
            }

            Refresh();
            _delayTimer.Start();

            if (sigTutorialItemChanged != null)
            {
                sigTutorialItemChanged(_tutorialItem);
            }
        }
    }

    public void NextTutorialItem()
    {
        // Advances only when the delay timer is not running.
        if (!_delayTimer.IsStarted)
        {
            SingletonBehaviour<TutorialManager>.Instance.NextTutorialItem();
        }
    }

    public TutorialElement FindElement(string id, TutorialElementType elementType)
    {
        return _allElements.Find(x => x.Id == id && x.ElementType == elementType);
    }

    void SetBackdropElements(List<TutorialElement> elements)
    {
        // Compares old and new lists by membership, so elements kept across steps are neither
        // hidden nor shown again.
        if (_backdropElements != null)
        {
            // go through the listed backdrop elements, and hide any that are no longer on the list
            for (int ix = 0; ix < _backdropElements.Count; ix++)
            {
                TutorialElement element = _backdropElements[ix];
                if (elements == null || !elements.Contains(element))
                {
                    element.Hide();
                }
            }
        }

        if (elements != null)
        {
            // go through the new backdrop elements, and show any that weren't showing before
            for (int ix = 0; ix < elements.Count; ix++)
            {
                TutorialElement element = elements[ix];
                if (_backdropElements == null || !_backdropElements.Contains(element))
                {
                    element.Show();
                }
            }
        }

        // Keeps the item's own list reference; the next comparison runs against it.
        _backdropElements = elements;
    }

    /// <summary>
    /// useTransition selects animated Show/Hide or the Immediately variants, for both the outgoing
    /// and the incoming character.
    /// </summary>
    void SetCharacter(TutorialElement character, bool useTransition)
    {
        if (_character != character)
        {
            if (_character != null)
            {
                if (useTransition)
                {
                    _character.Hide();
                }
                else
                {
                    _character.HideImmediately();
                }
            }

            _character = character;

            if (_character != null)
            {
                if (useTransition)
                {
                    _character.Show();
                }
                else
                {
                    _character.ShowImmediately();
                }
            }
        }
    }

    void SetMessage(TutorialMessage message)
    {
        if (_message != message)
        {
            if (_message != null)
            {
                _message.Hide();
            }

            _message = message;

            if (_message != null)
            {
                _message.Show();
            }
        }
    }

    void Refresh()
    {
        List<TutorialElement> backdropElements = _tutorialItem != null ? _tutorialItem.Elements : null;
        SetBackdropElements(backdropElements);

        TutorialElement character = _tutorialItem != null ? _tutorialItem.Character : null;
        // With no item, the outgoing character is hidden with a transition.
        bool useTransition = _tutorialItem != null ? _tutorialItem.UseCharacterTransition : true;
        SetCharacter(character, useTransition);

        RefreshHighlights();

        RefreshMessage();
    }

    void RefreshMessage()
    {
        TutorialMessage messageLocation = null;

        if (_tutorialItem != null)
        {
            // The location is the message element whose Id equals the step's MessageLocationId; no
            // match means no message is shown.
            messageLocation = _messages.Find(x => x.Id == _tutorialItem.MessageLocationId);
        }

        if (messageLocation != null)
        {
            string message = null;

            if (_tutorialItem != null)
            {
                // The text is localized using the step's Id as the key.
                message = LocalizationManager.Localize(_tutorialItem.Id);
            }

            messageLocation.SetText(message);
        }

        SetMessage(messageLocation);
    }

    void RefreshHighlights()
    {
        // All highlights go back to the pool on every refresh and are taken again for the new
        // step.
        _highlightPool.Clear();

        if (_tutorialItem == null)
        {
            return;
        }

        // Every target gets one copy of each highlight prefab: e.g. 2 targets and 3 prefabs yield
        // 6 pooled instances. Targets not stored in Transient as a Transform are skipped.
        for (int ix = 0; ix < _tutorialItem.HighlightTargets.Count; ix++)
        {
            string highlightTargetId = _tutorialItem.HighlightTargets[ix];
            Transform highlightTarget = Transient.GetObject<Transform>(highlightTargetId, null);

            if (highlightTarget == null)
            {
                continue;
            }

            List<TutorialHighlight> highlights = _tutorialItem.Highlights;

            for (int iy = 0; iy < highlights.Count; iy++)
            {
                TutorialHighlight highlight = highlights[iy];
                if (highlight == null)
                {
                    continue;
                }
                TutorialHighlight item = _highlightPool.Take(highlight);
                RectTransform itemTransform = item.transform as RectTransform;
                itemTransform.SetParent(_highlightParent);
                itemTransform.localScale = Vector3.one;

                // make sure the stencil is behind the highlighted item
                if (highlight.GetComponentInChildren<StencilCutout>() != null)
                {
                    itemTransform.SetAsFirstSibling();
                }

                item.SetTarget(highlightTarget);
            }
        }
    }

    void OnPushButtonClick(PushButton pushButton)
    {
        // Only this component's enabled flag gates advancing; which button was clicked is ignored.
        if (enabled)
        {
            NextTutorialItem();
        }
    }
}
