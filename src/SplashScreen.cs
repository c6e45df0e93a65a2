/*
 * Runs the startup splash. It starts and immediately pauses both video players, then shows the
 * logo and animation. It waits for the loading video to finish and loads the next scene additively
 * while reporting progress. When AppManager signals core init, Hide makes the loaded scene active,
 * raises sigSplashHide and unloads the splash scene by the name recorded in Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class SplashScreen : SingletonBehaviour<SplashScreen>
{
    [SerializeField]           CanvasGroup     _loadingInfoPanel = null;
    [SerializeField]           string          _nextSceneName = null;

    [SerializeField]           RectTransform   _ifbLogo = null;
    Vector3                                    _ifbLogoStartScale;

    [SerializeField] VideoPlayer               _appBoxLogoVideoPlayer = null;
    [SerializeField] VideoPlayer               _loadingVideoPlayer = null;

    Animator        _animator = null;
    Camera          _camera = null;
    string          _splashScene;
    bool            _mainLoadStarted;

    public static System.Action sigSplashHide;

    int _scenesLoadedCount;
    [SerializeField] int _scenesToLoadCount = 4;

    [SerializeField] TransientFloat _loadProgress = "LOADING_PROGRESS";

    void Start()
    {
        _camera = Camera.main;
        // Recorded while the splash scene is still the active one, so Hide can unload it after
        // another scene becomes active.
        _splashScene = SceneManager.GetActiveScene().name;

        if (_appBoxLogoVideoPlayer != null) {
            _appBoxLogoVideoPlayer.Play();
            _appBoxLogoVideoPlayer.Pause();
        }

        if(_loadingVideoPlayer != null) {
            _loadingVideoPlayer.Play();
            _loadingVideoPlayer.Pause();
        }
        
        _animator = GetComponent<Animator>();

        EnableLoadingInfoPanel(false);

        SceneManager.sceneLoaded += OnSceneLoaded;

        if (_ifbLogo != null) {
            _ifbLogoStartScale = _ifbLogo.localScale;
            // The logo starts at zero scale, and Show tweens it back to its original scale over
            // two seconds with an elastic ease.
            _ifbLogo.localScale = Vector2.zero;
        }

        Invoke("Show", 0.1f);
    }

    void Show()
    {
        if (_appBoxLogoVideoPlayer != null) {
            _appBoxLogoVideoPlayer.Play();
        }

        if (_ifbLogo != null) {
            iTween.ScaleTo(_ifbLogo.gameObject, iTween.Hash(
                "scale", _ifbLogoStartScale,
                "time", 2.0f,
                "easetype", iTween.EaseType.easeOutElastic
            ));
        }

        if (_animator != null) {
            _animator.SetBool("Show", true);
        }
    }

    public void OnShowCompleted()
    {
        // Without a loading video the next scene loads at once; otherwise Update waits for the
        // video to reach its clip length.
        if (_loadingVideoPlayer == null) {
            LoadNextScene();
            return;
        }
        _loadingVideoPlayer.Play();
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        ++_scenesLoadedCount;
    }

    void Update()
    {
        if (!_mainLoadStarted) {
            if(_loadingVideoPlayer != null && _loadingVideoPlayer.time >= _loadingVideoPlayer.clip.length)
            {
                _mainLoadStarted = true;
                // The flag makes this trigger only once, after which Update switches to reporting
                // load progress.
                Invoke("LoadNextScene", 0.1f);
            }
            return;
        }

        // Progress counts every scene loaded since Start against the expected count, so 2 of the
        // default 4 gives 0.5, and nothing caps it at 1.
        float t = (float)_scenesLoadedCount / (float)_scenesToLoadCount;
        _loadProgress.SetValue(t);
    }

    void LoadNextScene()
    {
        EnableLoadingInfoPanel(true);

        if(!string.IsNullOrEmpty(_nextSceneName)) {

            const LoadSceneMode ASYNC = LoadSceneMode.Additive;

            // Loading additively keeps the splash scene alive, so Hide is subscribed to run when
            // AppManager signals core init.
            if (ASYNC == LoadSceneMode.Additive) {
                AppManager.sigAppCoreInit += Hide;
            }

            SceneManager.LoadScene(_nextSceneName, ASYNC);
        }
        else {
            Debug.LogError("SplashScreen: Next Scene Name not specified");
        }
    }

    void EnableLoadingInfoPanel(bool enable)
    {
        if (_loadingInfoPanel != null) {
            _loadingInfoPanel.alpha = (enable) ? 1 : 0;
        }
    }

    void Hide()
    {
        if (_animator != null) {
            _animator.SetBool("Show", false);
        }

        // The splash camera stops clearing the screen, leaving whatever other cameras draw.
        _camera.clearFlags = CameraClearFlags.Nothing;

        Scene nextScene = SceneManager.GetSceneByName(_nextSceneName);
        SceneManager.SetActiveScene(nextScene);

        if (sigSplashHide != null) {
            sigSplashHide();
        }

        SceneManager.UnloadSceneAsync(_splashScene);
    }
}
