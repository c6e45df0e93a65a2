/*
 * The cap and label editor for the recipe stored under the Transient key RECIPE_DESIGN. Choosing a
 * swatch in the color list moves the snapping selector, and a selector index change writes that
 * color into the recipe at once; RevertChanges restores the color from when the screen opened. The
 * symbol editor's preview texture is shown on the preview bottle, and on hide the override is
 * removed and the symbol cache cleared. Once the app is ready, the first list color is published
 * as the default cap color.
 */
using UnityEngine;

public class CapDesignerScreen : MonoBehaviour 
{
	[SerializeField]
	private ColorList _colorList;
	[SerializeField] private ScrollRectGridSnap _colorSelector;
	[SerializeField] private string _bottleRendererTransientId = "PREVIEW_BOTTLE_RENDERER";

	private Screen _screen;
	private JallaDex.Recipe _recipe;
	private SymbolEditorPanel _symbolEditor;
	private BottleRenderer _bottleRenderer;
	private Color _startColor;

	private void Awake()
	{
		_screen = GetComponent<Screen>();
		if(_screen != null)
		{
			_screen.sigShow += OnScreenShow;
			_screen.sigHide += OnScreenHide;
		}

		_symbolEditor = GetComponentInChildren<SymbolEditorPanel>();
		if(_symbolEditor != null)
		{
			_symbolEditor.sigPreviewChanged += OnPreviewChanged;
		}

		if(_colorList != null)
		{
			_colorList.sigColorSelected += OnColorListItemSelected;
		}

		if(_colorSelector != null)
		{
			_colorSelector.sigSelectedIxChanged += OnCapColorSelected;
		}

		AppManager.sigAppMainReady += Init;
	}

	private void Init()
	{
		if(_colorList != null)
		{
			// Items[0] requires the rebuilt list to hold at least one color.
			_colorList.RefreshList();

			string hexColor = ColorUtility.ToHtmlStringRGBA(_colorList.Items[0].Color);
			// ToHtmlStringRGBA returns the hex digits without a leading hash, so the hash is added
			// here.
			Transient.SetString("DEFAULT_CAP_COLOR", "#" + hexColor);
		}
	}

	private void OnScreenShow(Screen screen, ScreenTransition transition)
	{
		_bottleRenderer = Transient.GetObject<BottleRenderer>(_bottleRendererTransientId);
		_recipe = Transient.GetObject<JallaDex.Recipe>("RECIPE_DESIGN");
		
		if(_symbolEditor != null)
		{
			_symbolEditor.SetSymbol(_recipe.LabelSymbol);
		}
		
		// Reusing the list handler turns the recipe's color into a selector index, and ScrollToIx
		// then moves the view to that index.
		OnColorListItemSelected(_recipe.CapColor);
		_colorSelector.ScrollToIx(_colorSelector.TargetIx);
		_startColor = _recipe.CapColor;
	}

	private void OnScreenHide(Screen screen, ScreenTransition transition)
	{
		if(_symbolEditor != null)
		{
			SymbolManager.Instance.ClearCacheForSymbol(_recipe.LabelSymbol);
			if(_bottleRenderer != null)
			{
				_bottleRenderer.SetLabelTextureOverride(null);
			}
		}
	}

	private void OnColorListItemSelected(Color color)
	{
		if(_colorSelector != null)
		{
			// FindIndex gives -1 when no swatch matches the color.
			int ix = _colorList.Items.FindIndex(x => x.Color == color);
			_colorSelector.TargetIx = ix;
		}
	}

	private void OnCapColorSelected(int ix)
	{
		if(_colorList != null)
		{
			Color color = _colorList.Items[ix].Color;
			// Changes go straight into the shared recipe, so they are live before ConfirmChanges;
			// RevertChanges is the only way to undo them.
			_recipe.CapColor = color;
		}
	}

	private void OnPreviewChanged(RenderTexture renderTexture)
	{
		if(_bottleRenderer != null)
		{
			_bottleRenderer.SetLabelTextureOverride(renderTexture);
		}
	}

	public void ConfirmChanges()
	{
		ScreenManager.Instance.Pop();
	}

	public void RevertChanges()
	{
		_recipe.CapColor = _startColor;
	}
}
