/*
 * Builds a celebration display each time the parent Screen shows and tears it down when it hides.
 * On show, it takes one pooled arm for each filled location and hands that arm a pooled bottle
 * rendered with a recipe. It then uses iTween value tweens as timers: after _delay, ShowArms turns
 * on particles and sets the animator's Show flag, and after _duration, HideArms clears the flag.
 * When hiding completes, pending tweens stop and every active arm and its bottle go back to their
 * pools. The bottle pool is static, so all instances share it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CelebrationScene : MonoBehaviour {

	[SerializeField]
	private List<CelebrationArm>	_armPrefabs = new List<CelebrationArm>();

	[SerializeField]
	private List<Transform>		_armLocations = new List<Transform>();

	[SerializeField]
	private GameObject			_particles;

	[SerializeField]
	private float				_duration = 3.0f;

	[SerializeField]
	private float				_delay = 3.0f;

	[SerializeField]
	private bool				_popScreenOnCompletion;

	[SerializeField]
	private BottleRenderer		_bottlePrefab;

	private MultiPrefabPool<CelebrationArm>		_armPool = new MultiPrefabPool<CelebrationArm>();
	private Animator			_animator;
	private Screen				_screen;
	/// <summary>
	/// Shared by every CelebrationScene, so bottles taken by one scene come from the same pool as
	/// all others.
	/// </summary>
	private static PrefabPool<BottleRenderer>	_bottlePool = null;

	public PrefabPool<BottleRenderer> BottlePool {
		get { return _bottlePool; }
	}

	[SerializeField]
	private int _armCount = 5;

	[SerializeField]
	private string _recipeTransientId;


	void Awake() {
		// Only the first instance to wake creates the pool, so that instance's _bottlePrefab is
		// the one used for every bottle.
		if (_bottlePool == null) {
			_bottlePool = new PrefabPool<BottleRenderer>(_bottlePrefab);
		}

		// Registered as the arm pool's clear hook; it resets the arm's contents and deactivates
		// its GameObject.
		_armPool.ClearFunc += (x) => {
			x.Clear();
			x.gameObject.SetActive(false);
		};

		_animator = GetComponent<Animator>();

		_screen = GetComponentInParent<Screen>();
		if (_screen != null) {
			_screen.sigShow += OnScreenShow;
			_screen.sigShowCompleted += OnScreenShowCompleted;
			_screen.sigHide += OnScreenHide;
			_screen.sigHideCompleted += OnScreenHideCompleted;
		}
	}


	private void OnScreenShow(Screen screen, ScreenTransition transition) {
		_particles.SetActive(false);

		if (_armPrefabs.Count > 0) {
			// The arm count is capped by the number of locations; for example, _armCount 5 with 3
			// locations gives 3 arms, placed at locations 0 to 2.
			for (int i = 0; i < Mathf.Min(_armCount, _armLocations.Count); ++i) {
				CelebrationArm prefab = ListExtensions.Random(_armPrefabs);
				CelebrationArm arm = _armPool.Take(prefab);
				BottleRenderer bottleRenderer = _bottlePool.Take();
				arm.gameObject.SetActive(true);
				// Reparenting to the location and resetting the local transform makes the arm sit
				// exactly on that anchor at unit scale.
				arm.transform.SetParent(_armLocations[i]);
				arm.transform.localScale = Vector3.one;
				arm.transform.localPosition = Vector3.zero;
				arm.transform.localRotation = Quaternion.identity;

				JallaDex.Recipe recipe = null;
				// A recipe stored in the transient store under _recipeTransientId is preferred; if
				// that id is empty or holds nothing, each arm gets its own random recipe.
				if (!string.IsNullOrEmpty(_recipeTransientId)) {
					recipe = Transient.GetObject<JallaDex.Recipe>(_recipeTransientId);
				}
				if (recipe == null) {
					recipe = SingletonBehaviour<RecipeManager>.Instance.RandomRecipe();
				}
				bottleRenderer.SetRecipe(recipe);

				arm.SetBottleRenderer(bottleRenderer);
				// The tween animates nothing useful; it serves as a timer whose completion calls
				// ShowArms by name after _delay seconds.
				iTween.ValueTo(gameObject, iTween.Hash(
					"onupdate", "dummy",
					"from", 0,
					"to", 1,
					"oncomplete", "ShowArms",
					"time", _delay
				));
			}
		}
	}


	private void ShowArms() {
		_particles.SetActive(true);

		if (_animator != null) {
			_animator.SetBool("Show", true);
		}

		// This second timer calls HideArms by name once the arms have shown for _duration seconds.
		iTween.ValueTo(gameObject, iTween.Hash(
			"onupdate", "dummy",
			"from", 0,
			"to", 1,
			"oncomplete", "HideArms",
			"time", _duration
		));
	}

	
	private void HideArms() {
		if (_animator != null) {
			_animator.SetBool("Show", false);
		}
	}


	/// <summary>
	/// Public so it can be triggered from outside this class; it pops the current screen only when
	/// _popScreenOnCompletion is set.
	/// </summary>
	public void OnArmsHidden() {
		if (_popScreenOnCompletion) {
			ScreenManager.Instance.Pop();
		}
	}


	private void OnScreenShowCompleted(Screen screen, ScreenTransition transition) {
	}

	private void OnScreenHide(Screen screen, ScreenTransition transition) {
		HideArms();
	}

	private void OnScreenHideCompleted(Screen screen, ScreenTransition transition) {
		// Stopping the tweens first keeps a pending ShowArms or HideArms from firing after the
		// arms have gone back to the pool.
		iTween.Stop(gameObject);

		// Always reads index 0, so the loop can end only because Return removes the arm from
		// Active.
		while (_armPool.Active.Count > 0) {
			CelebrationArm arm = _armPool.Active[0];
			// The bottle goes back to its own pool before the arm is returned and cleared.
			if (arm.BottleRenderer != null) {
				_bottlePool.Return(arm.BottleRenderer);
			}
			_armPool.Return(arm);
		}
	}
}
