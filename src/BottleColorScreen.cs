/*
 * Lets the player pick a bottle color for the recipe being designed, keeping a color list and a
 * snapping scroll selector in step with the recipe's BottleColor. When the screen is shown, it
 * reads the recipe from Transient storage under "RECIPE_DESIGN", moves the selector to the
 * matching color and remembers the starting color. Selector changes write straight into that
 * recipe, and RevertChanges puts the remembered color back. Init runs once the app's main is ready
 * and publishes the first list color as the default bottle color.
 */
using UnityEngine;

public class BottleColorScreen : MonoBehaviour
{
    //
    // Unity Editor Fields
    //
    [SerializeField]
    private ColorList _colorList;

    [SerializeField]
    private ScrollRectGridSnap _colorSelector;

    //
    // Members
    //
    private Screen _screen;

    private JallaDex.Recipe _recipe;

    private BottleRenderer _bottleRenderer;

    private Color _startColor;


    // MonoBehaviour functions
    void Awake()
    {
        _screen = GetComponent<Screen>();
        if (_screen != null)
        {
            _screen.sigShow += OnScreenShow;
            _screen.sigHide += OnScreenHide;
        }

        if (_colorList != null)
        {
            _colorList.sigColorSelected += OnColorListItemSelected;
        }

        if (_colorSelector != null)
        {
            _colorSelector.sigSelectedIxChanged += OnBottleColorSelected;
        }

        AppManager.sigAppMainReady += Init;
    }

    void Init()
    {
        if (_colorList != null)
        {
            _colorList.RefreshList();
            // Items[0] assumes the refreshed list has at least one entry; its color is stored as
            // "#" plus RGBA hex, e.g. opaque white gives "#FFFFFFFF".
            string colorHex = ColorUtility.ToHtmlStringRGBA(_colorList.Items[0].Color);
            Transient.SetString("DEFAULT_BOTTLE_COLOR", "#" + colorHex);
        }
    }

    void OnScreenShow(Screen screen, ScreenTransition transition)
    {
        _recipe = Transient.GetObject<JallaDex.Recipe>("RECIPE_DESIGN", null);

        // Reuses the list-selection handler to turn the recipe's color into a selector index
        // before scrolling there.
        OnColorListItemSelected(_recipe.BottleColor);
        _colorSelector.ScrollToIx(_colorSelector.TargetIx);

        _startColor = _recipe.BottleColor;
    }

    void OnScreenHide(Screen screen, ScreenTransition transition)
    {

    }

    void OnColorListItemSelected(Color color)
    {
        if (_colorSelector != null)
        {
            // FindIndex uses exact Color equality and gives -1 when the recipe color is not in the
            // list; that -1 is passed on as the target index.
            int ix = _colorList.Items.FindIndex(x => x.Color == color);
            _colorSelector.TargetIx = ix;
        }
    }

    void OnBottleColorSelected(int ix)
    {
        if (_colorList != null)
        {
            Color color = _colorList.Items[ix].Color;
            // Writes into the recipe object held in Transient storage at once, which is why
            // _startColor is kept for RevertChanges.
            _recipe.BottleColor = color;
        }
    }

    public void ConfirmChanges()
    {
        // Only pops the screen; the chosen color was already written to the recipe when it was
        // selected.
        SingletonBehaviour<ScreenManager>.Instance.Pop();
    }

    public void RevertChanges()
    {
        _recipe.BottleColor = _startColor;
    }
}
