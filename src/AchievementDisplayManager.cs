/*
 * Shows an alert for each earned achievement. Start gets the required AlertManager and subscribes
 * to SocialManager.sigAchievementEarned. Each event localizes the achievement's title and
 * post-earn description and passes them, with its icon, the serialized prefab and a fixed
 * duration, to AlertManager.CreateAlert.
 */
using UnityEngine;

[RequireComponent(typeof(AlertManager))]
public class AchievementDisplayManager : MonoBehaviour
{
    // MEMBERS

    AlertManager _alertManager;

    // SERIALIZE FIELDS

    [SerializeField] AlertPrefab _achievementDisplayPrefab;
    [SerializeField] float _displayDuration = 2.0f;

    // MONOBEHAVIOR METHODS
    
    void Start()
    {
        InitProperties();

        SocialManager.sigAchievementEarned += OnAchievementEarned;
    }

    // PRIVATE METHODS

    void InitProperties()
    {
        if (_alertManager == null)
        {
            _alertManager = GetComponent<AlertManager>();
        }
    }

    void OnAchievementEarned(AchievementProxy achievement)
    {
        // Both the alert manager and the prefab are needed; if either is missing, the achievement
        // shows no alert.
        if (_alertManager == null
            || _achievementDisplayPrefab == null
            )
        {
            return;
        }

        string title = LocalizationManager.Localize(achievement.Title, null);
        string caption = LocalizationManager.Localize(achievement.DescPost, null);
        _alertManager.CreateAlert(_achievementDisplayPrefab, caption, title, achievement.Icon, _displayDuration);
    }
}
