/*
 * Holds one tutorial step parsed from a table row of strings: its id, next id, show limit, message
 * location, highlight and element ids, and a character. Highlights and elements are looked up
 * through TutorialManager on first access and cached; the character is looked up on every access.
 * Only the show count and never-show-again flag are saved, as JSON under the item's id.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TutorialItem {
    private string _id;
    private string _nextId;
    private int _maxTimesToShow;
    private string _messageLocationId;

    /// <summary>
    /// Target names from highlight_target, kept as strings and exposed unchanged.
    /// </summary>
    private List<string> _highlightTargets = new List<string>();
    private List<string> _highlightIds = new List<string>();
    private List<TutorialHighlight> _highlights = new List<TutorialHighlight>();

    private List<string> _elementIds = new List<string>();
    private List<TutorialElement> _elements = new List<TutorialElement>();

    private string _characterId;
    /// <summary>
    /// False when the character column starts with '!'.
    /// </summary>
    private bool _useCharacterTransition = true;

    private bool _debug;

    /// <summary>
    /// The only two fields JsonUtility writes and reads, since only they carry SerializeField; the
    /// other private fields come from the row.
    /// </summary>
    [SerializeField]
    private int _timesShown = 0;

    [SerializeField]
    private bool _neverShowAgain = false;

    public TutorialItem(Dictionary<string, string> row) {
        // Every column read here must exist in the row or the indexer throws, and
        // max_times_to_show must parse as an integer.
        _id = row["id"];
        _nextId = row["next"];
        _maxTimesToShow = int.Parse(row["max_times_to_show"]);

        // Spaces are stripped and empty entries dropped: "a, b,,c" becomes a, b and c.
        string[] highlights = row["highlight_target"].Replace(" ", string.Empty).Split(',');
        for (int i = 0; i < highlights.Length; ++i) {
            if (!string.IsNullOrEmpty(highlights[i])) {
                _highlightTargets.Add(highlights[i]);
            }
        }

        highlights = row["highlight"].Replace(" ", string.Empty).Split(',');
        for (int i = 0; i < highlights.Length; ++i) {
            if (!string.IsNullOrEmpty(highlights[i])) {
                _highlightIds.Add(highlights[i]);
            }
        }

        _messageLocationId = row["message_location"];

        string[] elements = row["elements"].Replace(" ", string.Empty).Split(',');
        for (int i = 0; i < elements.Length; ++i) {
            if (!string.IsNullOrEmpty(elements[i])) {
                _elementIds.Add(elements[i]);
            }
        }

        _characterId = row["character"];
        // Example: "!x" gives character id x with the transition turned off.
        if (_characterId.StartsWith("!")) {
            _characterId = _characterId.Remove(0, 1);
            _useCharacterTransition = false;
        }
        // Only the exact text yes turns debug on.
        _debug = row["debug"] == "yes";
    }

    public string Id { get { return _id; } }
    public string NextId { get { return _nextId; } }
    public string MessageLocationId { get { return _messageLocationId; } }
    public List<string> HighlightTargets { get { return _highlightTargets; } }
    public List<TutorialHighlight> Highlights { get { return GetHighlights(); } }
    public List<TutorialElement> Elements { get { return GetElements(); } }
    public TutorialElement Character { get { return GetCharacter(); } }

    public bool UseCharacterTransition { get { return _useCharacterTransition; } }

    public void RestoreState(PersistedState persistedState) {
        if (persistedState.HasKey(_id)) {
            string json = persistedState.GetString(_id);
            if (!string.IsNullOrEmpty(json)) {
                // Overwrites the saved count and flag on this instance; an absent key or empty
                // string leaves them as they are.
                JsonUtility.FromJsonOverwrite(json, this);
            }
        }
    }

    public void SaveState(PersistedState persistedState) {
        string json = JsonUtility.ToJson(this);
        persistedState.SetString(_id, json);
    }

    // Reset

    public void Reset() {
        _timesShown = 0;
        _neverShowAgain = false;
    }

    public bool CanBeShown() {
        // A limit of 0 means unlimited. With limit 3, counts 0 to 2 allow showing and 3 does not;
        // the never-show flag blocks regardless.
        return ((_maxTimesToShow == 0 || _timesShown < _maxTimesToShow) && !_neverShowAgain);
    }

    public void IncrementTimesShown() {
        _timesShown++;
    }

    public void SetNeverShowAgain() {
        _neverShowAgain = true;
    }

    // Private

    private List<TutorialHighlight> GetHighlights() {
        // The cache is rebuilt whenever its size differs from the id count, so an id that resolves
        // to nothing makes each access search again.
        if (_highlights.Count != _highlightIds.Count) {
            _highlights.Clear();
            for (int i = 0; i < _highlightIds.Count; ++i) {
                string highlightId = _highlightIds[i];
                TutorialElement element = TutorialManager.Instance.FindElement(highlightId, TutorialElementType.Highlight);
                if (element == null) {
                    Debug.LogErrorFormat("No tutorial highlight found for id={0}", highlightId);
                }

                TutorialHighlight highlight = element as TutorialHighlight;
                // A missing element and a non-highlight element are both logged and skipped.
                if (highlight == null) {
                    Debug.LogErrorFormat("No tutorial element id={0} is not a TutorialHighlight!", highlightId);
                }

                if (highlight != null) {
                    _highlights.Add(highlight);
                }
            }
        }

        return _highlights;
    }

    private List<TutorialElement> GetElements() {
        if (_elements.Count != _elementIds.Count) {
            _elements.Clear();
            for (int i = 0; i < _elementIds.Count; ++i) {
                string elementId = _elementIds[i];
                // Element ids are looked up as Backdrop type.
                TutorialElement element = TutorialManager.Instance.FindElement(elementId, TutorialElementType.Backdrop);
                if (element == null) {
                    Debug.LogErrorFormat("No tutorial element found for id={0}", elementId);
                }

                if (element != null) {
                    _elements.Add(element);
                }
            }
        }

        return _elements;
    }

    private TutorialElement GetCharacter() {
        // Not cached: each read of Character searches again.
        return TutorialManager.Instance.FindElement(_characterId, TutorialElementType.Character);
    }
}
