/*
 * Binds one brewhouse to this item. SetBrewhouse moves its four event subscriptions over to the
 * new brewhouse and then calls Refresh. State and recipe changes redraw everything, while progress
 * and time changes redraw only their own slider or label. Every serialized part is optional and is
 * checked for null before use.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row (or world marker) for one brewhouse: its recipe, brewing progress and time left. A
/// DraggableItem beside it can be dragged onto the bottler only while the batch is ready.
/// </summary>
public class BrewhouseListItem : MonoBehaviour, IListItem
{
	[SerializeField] RecipeListItem _recipeListItem;
	[SerializeField] Slider _progressSlider;
	[SerializeField] MarkupText _timeRemainingLabel;
	[SerializeField] GameObject _readyObject;

	Brewhouse _brewhouse;
	DraggableItem _draggableItem;

	public Brewhouse Brewhouse { get { return _brewhouse; } }

	// ------------------------------------------------------
	void Awake()
	{
		// Fetched once. When the object has no DraggableItem, Refresh skips enabling or disabling
		// it.
		_draggableItem = GetComponent<DraggableItem>();
	}

	public void SetBrewhouse(Brewhouse brewhouse)
	{
		// Rebinding the same brewhouse returns early, so handlers are never subscribed twice and
		// no redundant Refresh runs.
		if (_brewhouse == brewhouse) return;

		// Unsubscribe from the old brewhouse first, or it would keep redrawing this item after the
		// item shows another one.
		if (_brewhouse != null)
		{
			_brewhouse.sigStateChanged -= OnStateChanged;
			_brewhouse.sigRecipeChanged -= OnRecipeChanged;
			_brewhouse.sigBrewingProgressChanged -= OnBrewingProgressChanged;
			_brewhouse.sigBrewRemainingTimeChanged -= OnBrewRemainingTimeChanged;
		}

		_brewhouse = brewhouse;

		if (_brewhouse != null)
		{
			_brewhouse.sigStateChanged += OnStateChanged;
			_brewhouse.sigRecipeChanged += OnRecipeChanged;
			_brewhouse.sigBrewingProgressChanged += OnBrewingProgressChanged;
			_brewhouse.sigBrewRemainingTimeChanged += OnBrewRemainingTimeChanged;
		}

		Refresh();
	}

	public void Clear()
	{
		SetBrewhouse(null);
	}

	public void Refresh()
	{
		// Dragging is allowed only in ReadyForBottling. A null brewhouse counts as not ready.
		bool ready = _brewhouse != null && _brewhouse.State == BrewhouseState.ReadyForBottling;

		if (_draggableItem != null) _draggableItem.enabled = ready;

		if (_readyObject != null) _readyObject.SetActive(ready);

		if (_recipeListItem != null)
		{
			// An emptied brewhouse keeps its last recipe, so only a filled one shows it.
			bool filled = _brewhouse != null && _brewhouse.State != BrewhouseState.Empty;
			_recipeListItem.SetRecipe(filled ? _brewhouse.Recipe : null);
		}

		RefreshProgress();
		RefreshTimeRemaining();
	}

	void RefreshProgress()
	{
		if (_progressSlider != null)
		{
			_progressSlider.value = _brewhouse != null ? _brewhouse.BrewingProgress : 0f;
		}
	}

	void RefreshTimeRemaining()
	{
		// With no brewhouse the label keeps its last text, unlike the slider, which resets to 0.
		if (_timeRemainingLabel != null && _brewhouse != null)
		{
			_timeRemainingLabel.SetText(StatsManager.FormatUnitValue("UNIT_RACETIME", _brewhouse.BrewRemainingTime));
		}
	}

	// ------------------------------------------------------
	void OnStateChanged(Brewhouse brewhouse, BrewhouseState state)
	{
		Refresh();
	}

	void OnRecipeChanged(Brewhouse brewhouse, JallaDex.Recipe recipe)
	{
		Refresh();
	}

	void OnBrewingProgressChanged(Brewhouse brewhouse, float progress)
	{
		RefreshProgress();
	}

	void OnBrewRemainingTimeChanged(Brewhouse brewhouse, float remainingTime)
	{
		RefreshTimeRemaining();
	}
}
