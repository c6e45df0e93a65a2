/*
 * Edits the label symbol of the recipe stored under RECIPE_DESIGN and feeds the editor's live
 * preview texture to a shared bottle renderer as a label override. A JSON snapshot taken when the
 * symbol is set lets RevertChanges undo edits. Hiding clears the symbol cache and the override,
 * and the symbol is dropped once hiding completes.
 */
using UnityEngine;

public class LabelDesignerScreen : MonoBehaviour
{
    [SerializeField] string _bottleRendererTransientId = "PREVIEW_BOTTLE_RENDERER";

    Screen _screen;
    SymbolEditorPanel _symbolEditor;
    BottleRenderer _bottleRenderer;

    Symbol _symbol;
    string _startSymbolState = null;

    private void Awake()
    {
        _screen = GetComponent<Screen>();
        if (_screen != null)
        {
            _screen.sigShow += OnScreenShow;
            _screen.sigHide += OnScreenHide;
            _screen.sigHideCompleted += OnScreenHideCompleted;
        }

        _symbolEditor = GetComponentInChildren<SymbolEditorPanel>();
        _symbolEditor.sigPreviewChanged += OnPreviewChanged;
    }

    private void Start()
    {
        // Read once here; a renderer registered under this id later is not picked up.
        _bottleRenderer = Transient.GetObject<BottleRenderer>(_bottleRendererTransientId);
    }

    private void OnScreenShow(Screen screen, ScreenTransition transition)
    {
        if (_symbolEditor != null)
        {
            JallaDex.Recipe recipeToEdit = Transient.GetObject<JallaDex.Recipe>("RECIPE_DESIGN");
            SetSymbol(recipeToEdit.LabelSymbol);
        }
    }

    private void SetSymbol(Symbol symbol)
    {
        if (_symbol != symbol)
        {
            _symbol = symbol;
            _symbolEditor.SetSymbol(_symbol);
            _startSymbolState = JsonUtility.ToJson(_symbol);
        }
    }

    private void OnScreenHide(Screen screen, ScreenTransition transition)
    {
        SingletonBehaviour<SymbolManager>.Instance.ClearCacheForSymbol(_symbol);

        if (_bottleRenderer != null)
        {
            _bottleRenderer.SetLabelTextureOverride(null);
        }
    }

    private void OnScreenHideCompleted(Screen screen, ScreenTransition transition)
    {
        // Clearing the symbol makes the next show take a fresh snapshot even when the same symbol
        // is edited again, because SetSymbol skips an unchanged symbol.
        SetSymbol(null);
    }

    private void OnPreviewChanged(RenderTexture renderTexture)
    {
        if (_bottleRenderer != null)
        {
            _bottleRenderer.SetLabelTextureOverride(renderTexture);
        }
    }

    public void RevertChanges()
    {
        if (_symbol != null)
        {
            // Overwrites the existing object in place, so the recipe and editor that hold this
            // symbol see the reverted values.
            JsonUtility.FromJsonOverwrite(_startSymbolState, _symbol);
        }
    }
}
