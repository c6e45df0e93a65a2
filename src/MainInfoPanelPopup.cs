/*
 * Tracks whether a popup is showing and drives its animator Show flag. Show activates the object
 * and broadcasts this popup's stat id. Hide only clears the flag, leaving the object active until
 * OnHideComplete deactivates it.
 */
using UnityEngine;

public class MainInfoPanelPopup : MonoBehaviour
{
    [SerializeField] string _insufficentFundsStatId;
    
    Animator _animator;
    bool _showing;

    public static System.Action<string> sigMainInfoPanelShown;

    public string InsufficentFundsStatId => _insufficentFundsStatId;
    public bool IsShowing => _showing;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    public void Toggle()
    {
        if (_showing)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    public void Show()
    {
        // The early returns make Show and Hide no-ops when the state already matches, so the
        // signal is not broadcast twice.
        if (_showing) return;

        gameObject.SetActive(true);
        _showing = true;

        if (sigMainInfoPanelShown != null)
        {
            sigMainInfoPanelShown(_insufficentFundsStatId);
        }

        if (_animator != null)
        {
            _animator.SetBool("Show", true);
        }
    }

    public void Hide()
    {
        if (!_showing) return;

        _showing = false;

        if (_animator != null)
        {
            _animator.SetBool("Show", false);
        }
    }

    public void OnHideComplete()
    {
        gameObject.SetActive(false);
    }
}
