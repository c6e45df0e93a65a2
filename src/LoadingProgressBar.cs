/*
 * Fills a slider with the share of loaded scenes and hides it 0.5 after all expected scenes have
 * arrived. It also publishes a random localized loading tip as LOADING_TIP. The loaded scenes and
 * the tip count are static, so every instance shares them. Setup waits for the language-changed
 * signal when LocalizationManager has no instance yet.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingProgressBar : MonoBehaviour
{
    [SerializeField] int _scenesToLoadCount = 4;

    Slider _slider;

    static List<Scene> _scenesLoaded = new List<Scene>();
    static int _numLoadingTips = 0;
    static int _loadingTip = -1;

    EasyTimer _hideSliderTimer = new EasyTimer(0.5f);

    private void Awake()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;

        _slider = GetComponent<Slider>();
        if (LocalizationManager.Instance != null)
        {
            Init();
        }
        else
        {
            LocalizationManager.sigLanguageChanged += Init;
        }
    }

    void Init()
    {
        _hideSliderTimer.sigFinished += HideSlider;

        // Because the count is static, tip keys are counted once; later Init calls only subscribe
        // the timer.
        if (_numLoadingTips != 0) return;

        _numLoadingTips = 0;
        // Counts consecutive tip keys from LOADING_001 upward; with keys 001 to 005 present and
        // 006 missing, the count is 5.
        while (LocalizationManager.HasKey("LOADING_" + (_numLoadingTips + 1).ToString("D3")))
        {
            _numLoadingTips++;
        }

        NextLoadingTip();
    }

    void NextLoadingTip()
    {
        if (_numLoadingTips > 0)
        {
            int loadingTip = -1;
            if (_numLoadingTips == 0)
            {
                loadingTip = 0;
            }
            else
            {
                do
                {
                    // Re-rolls until the tip differs from the current one.
                    loadingTip = UnityEngine.Random.Range(0, _numLoadingTips);
                } while (loadingTip == _loadingTip);
            }

            SetLoadingTip(loadingTip);
        }
    }

    void HideSlider()
    {
        if (_slider != null)
        {
            _slider.gameObject.SetActive(false);
        }
    }

    void SetLoadingTip(int loadingTip)
    {
        if (_loadingTip != loadingTip)
        {
            _loadingTip = loadingTip;
            string tipText = LocalizationManager.Localize("LOADING_" + (_loadingTip + 1).ToString("D3")); 
            Transient.SetString("LOADING_TIP", tipText);
        }
    }
    
    private void Update()
    {
        // With 3 of 4 scenes loaded, the slider sits at 0.75.
        float progress = _scenesLoaded.Count / (float)_scenesToLoadCount;

        if (_slider != null)
        {
            _slider.normalizedValue = progress;

            // The timer starts only when the loaded count equals the target exactly.
            if (_scenesLoaded.Count == _scenesToLoadCount && !_hideSliderTimer.IsStarted)
            {
                _hideSliderTimer.Start();
            }
        }
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (!_scenesLoaded.Contains(scene))
        {
            _scenesLoaded.Add(scene);
        }
    }
}
