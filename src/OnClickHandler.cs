/*
 * Base for components whose OnClick runs on either a Button click or a BuildingObject activation
 * on the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class OnClickHandler : MonoBehaviour
{
    protected Button _button;
    protected BuildingObject _building;

    protected abstract void OnClick();

    protected virtual void Awake()
    {
        InitComponents();
    }

    protected virtual void InitComponents()
    {
        // The null checks keep listeners from being added twice if an override calls
        // InitComponents again.
        if (_button == null)
        {
            _button = GetComponent<Button>();

            if (_button != null)
            {
                _button.onClick.AddListener(OnClick);
            }
        }

        if (_building == null)
        {
            _building = GetComponent<BuildingObject>();

            if (_building != null)
            {
                _building.sigActivated += OnBuildingHit;
            }
        }
    }

    private void OnBuildingHit(BuildingObject buildingObject)
    {
        OnClick();
    }
}
