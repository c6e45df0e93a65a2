/*
 * Wraps a tutorial piece known by type and id, animating its visibility through a
 * ShowHideComponent when one is attached and toggling the GameObject otherwise.
 */
using UnityEngine;

public class TutorialElement : MonoBehaviour {
    [SerializeField]
    private TutorialElementType _elementType;

    [SerializeField]
    private string _id;

    private ShowHideComponent _showHideComponent;

    public TutorialElementType ElementType { get { return _elementType; } }
    public string Id { get { return _id; } }

    protected virtual void Awake() {
        // An element with a ShowHideComponent always starts hidden; without one its starting
        // active state is left as is.
        _showHideComponent = GetComponent<ShowHideComponent>();
        if (_showHideComponent != null) {
            _showHideComponent.HideImmediately();
        }
    }

    public void Show() {
        // Activating first lets the component run on an object that was inactive.
        gameObject.SetActive(true);
        if (_showHideComponent != null) {
            _showHideComponent.Show();
        } else {
            ShowImmediately();
        }
    }

    public void ShowImmediately() {
        gameObject.SetActive(true);
        if (_showHideComponent != null) {
            _showHideComponent.ShowImmediately();
        } else {
            gameObject.SetActive(true);
        }
    }

    public void Hide() {
        if (_showHideComponent != null) {
            _showHideComponent.Hide();
        } else {
            HideImmediately();
        }
    }

    public void HideImmediately() {
        if (_showHideComponent != null) {
            _showHideComponent.HideImmediately();
        } else {
            // Without a ShowHideComponent, hiding deactivates the GameObject.
            gameObject.SetActive(false);
        }
    }
}
