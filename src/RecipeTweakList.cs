/*
 * Builds a list of bubble items, one per randomly chosen tweak. The tweaks come from the current
 * recipe, or from RecipeManager's full list when _displayAllTweaks is set, and each bubble gets a
 * random HSL tint within the configured ranges. The recipe comes through SetRecipe or a transient
 * key watched from Awake until OnDestroy. On enable, existing items are scattered at random inside
 * the content rect, inset by the bubble radius, and both transform and rigidbody are moved. In
 * debug mode, bubbles are re-tinted about once a second.
 */
using UnityEngine;
using System.Collections.Generic;
using JallaDex;

public class RecipeTweakList : BaseList<RecipeTweakListItem> {
	[SerializeField] string _transientRecipe;
	[SerializeField] int _maxTweaks = 40;
	[SerializeField] bool _displayAllTweaks;
	
	[SerializeField] bool debugColors;
	[SerializeField] MinMaxFloat _hueRange = new MinMaxFloat(0, 1);
	[SerializeField] MinMaxFloat _satRange = new MinMaxFloat(0, 1);
	[SerializeField] MinMaxFloat _lumRange = new MinMaxFloat(0, 1);

	/// <summary>
	/// Taken from the prefab's collider and used to inset spawn positions so bubbles start fully
	/// inside the content.
	/// </summary>
	float _bubbleRadius;
	Recipe _recipe;
	/// <summary>
	/// Reused buffer of distinct pool indices chosen by RefreshList.
	/// </summary>
	List<int> _tweakIndices = new List<int>();
	/// <summary>
	/// Filled by GetLocalCorners in Unity's order: bottom-left, top-left, top-right, bottom-right.
	/// </summary>
	Vector3[] _contentCorners = new Vector3[4];
	
	float _timer;

	protected override void Awake() {
		base.Awake ();
		
		if (false == string.IsNullOrEmpty (_transientRecipe)) {
			Transient.AddChangedCallback (_transientRecipe, OnTransientValueChanged);
			OnTransientValueChanged (_transientRecipe);
		}

		if (_itemPrefab.CircleCollider != null) {
			_bubbleRadius = _itemPrefab.CircleCollider.radius;
		}
	}
	
	void OnDestroy () {
		if (false == string.IsNullOrEmpty (_transientRecipe)) {
			Transient.RemoveChangedCallback (_transientRecipe, OnTransientValueChanged);
		}
	}

	void OnEnable () {
		RandomisePositions ();
	}
	
	void Update () {
		if (debugColors) {
			_timer += Time.deltaTime;
			
			// Once more than a second has accumulated, every item is recoloured and the timer
			// restarts.
			if (_timer > 1) {
				for (int i = 0; i < _items.Count; ++i) {
					_items[i].Background.color = new ColorHSL (_hueRange.Random, _satRange.Random, _lumRange.Random, 1f);
				}
				
				_timer = 0;
			}
		}
	}
	
	void OnTransientValueChanged (string id) {
		if (Transient.GetType (_transientRecipe) == TransientType.Object) {
			Recipe recipe = Transient.GetObject <Recipe> (_transientRecipe);
			SetRecipe (recipe);
		}
	}

	public void SetRecipe (Recipe recipe) {
		// The same recipe does not rebuild, so colours and choices are not re-rolled.
		if (_recipe == recipe) {
			return;
		}
		
		_recipe = recipe;
		
		RefreshList ();
	}

	public override void RefreshList () {
		if (_listContent == null || _itemPrefab == null) {
			return;
		}
		
		// Without a ResearchManager it returns before Clear, leaving existing items.
		if (ResearchManager.Instance == null) {
			return;
		}

		Clear ();

		List<RecipeTweak> tweakPool = null;
		
		if (_displayAllTweaks == true) {
			tweakPool = RecipeManager.Instance.Tweaks;
		} else if (_recipe != null) {
			tweakPool = _recipe.Tweaks;
		}
		
		if (tweakPool == null) {
			return;
		}

		_tweakIndices.Clear ();
		
		// Picks min(_maxTweaks, pool count) distinct indices by retrying duplicates. A pool of 5
		// with a max of 40 yields all 5 in random order; a pool of 100 yields 40. An empty pool
		// yields no items.
		for (int i = 0; i < Mathf.Min (_maxTweaks, tweakPool.Count); ++i) {
			int tweakIndex = 0;
			
			do {
				tweakIndex = Random.Range (0, tweakPool.Count);
			} while (_tweakIndices.Contains (tweakIndex));
			
			_tweakIndices.Add (tweakIndex);
		}
		
		for (int i = 0; i < _tweakIndices.Count; ++i) {
			int tweakIndex = _tweakIndices[i];
			RecipeTweak tweak = tweakPool[tweakIndex];
		
			SpawnItemForTweak (tweak);
		}
	}
	
	RecipeTweakListItem SpawnItemForTweak (RecipeTweak tweak) {
		RecipeTweakListItem listItem = SpawnItem ();
		listItem.SetTweak (tweak);
		// This tint overwrites the tweak's own colour, which SetTweak applied through Refresh.
		listItem.Background.color = new ColorHSL(_hueRange.Random, _satRange.Random, _lumRange.Random, 1f);
		return listItem;
	}
	
	/// <summary>
	/// Runs only from OnEnable, so items spawned by a later RefreshList while enabled keep their
	/// spawn positions.
	/// </summary>
	void RandomisePositions () {
		if (_itemPrefab.CircleCollider == null) {
			return;
		}
		
		RectTransform contentTransform = _listContent.GetComponent <RectTransform> ();
		contentTransform.GetLocalCorners (_contentCorners);
		
		for (int i = 0; i < _items.Count; ++i) {
			RecipeTweakListItem item = _items[i];
			
			Vector2 itemPosition = Vector2.zero;

			// Example: corners spanning x from -200 to 200 with radius 30 give x in [-170, 170].
			itemPosition.x = Random.Range (_contentCorners[0].x + _bubbleRadius, _contentCorners[2].x - _bubbleRadius);
			itemPosition.y = Random.Range (_contentCorners[0].y + _bubbleRadius, _contentCorners[1].y - _bubbleRadius);
			
			// The point is computed in content-local space and converted through the item's parent
			// matrix. The rigidbody is set too, so the physics body starts at the same place.
			Vector3 itemPositionWorld = item.transform.parent.localToWorldMatrix.MultiplyPoint (itemPosition);
			
			item.transform.position = itemPositionWorld;
			item.Rigidbody.position = itemPositionWorld;
		}
	}
}
