/*
 * Shows a banner title for one building slot, made of the localized building type and its level,
 * and keeps it updated while enabled. It binds to the BuildingInstance for its configured type and
 * slot on enable and unbinds on disable. It binds again when the app's main setup becomes ready,
 * because OnEnable binds nothing while BuildingManager has no instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenBanner : MonoBehaviour {

    #region variables

    [SerializeField] private BuildingType _buildingType;
    [SerializeField] private int _buildingSlot;

    [SerializeField] private MarkupText _titleLabel;
    [SerializeField] private MarkupText _subtitleLabel;

    private BuildingInstance _buildingInstance;

    #endregion

    #region Unity

    void Awake() {
        AppManager.sigAppMainReady += OnMainReady;
    }

    void OnMainReady() {
        // Re-runs the binding only when the component is enabled, matching what OnEnable would do.
        if (enabled) {
            OnEnable();
        }
    }

    void OnEnable() {
        if (BuildingManager.Instance != null) {
            var instance = BuildingManager.Instance.GetBuildingInstance(_buildingType, _buildingSlot);
            SetBuildingInstance(instance);
        }
    }

    void OnDisable() {
        SetBuildingInstance(null);
    }

    void OnDestroy() {
        AppManager.sigAppMainReady -= OnMainReady;
    }

    #endregion

    #region buildings

    /// <summary>
    /// Moves the change subscription to the new instance. Refresh runs only for a non-null
    /// instance, so unbinding leaves the last title shown.
    /// </summary>
    void SetBuildingInstance(BuildingInstance buildingInstance) {
        if (_buildingInstance != buildingInstance) {
            if (_buildingInstance != null) {
                _buildingInstance.sigBuildingChanged -= OnBuildingChanged;
            }

            _buildingInstance = buildingInstance;

            if (_buildingInstance != null) {
                _buildingInstance.sigBuildingChanged += OnBuildingChanged;

                Refresh();
            }
        }
    }

    void OnBuildingChanged(BuildingInstance instance, Building building) {
        Refresh();
    }

    #endregion

    #region refresh

    void Refresh() {
        if (_buildingInstance == null) {
            return;
        }

        if (_titleLabel != null) {
            string title = LocalizationManager.Localize(_buildingInstance.BuildingType.ToString());
            title += " - ";
            title += StatsManager.FormatUnitValue("UNIT_LEVEL", _buildingInstance.BuildingIndex);
            _titleLabel.SetText(title);
        }
    }

    #endregion
}
