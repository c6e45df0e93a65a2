using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

#pragma warning disable 79

/// <summary>
/// Full-screen overlay shown when research finishes; it spawns a burst of pooled bubbles on show
/// and returns them to the pool on hide or when the cleanup timer fires.
/// </summary>
public class ResearchCompleteScreen : SingletonBehaviour<ResearchCompleteScreen>
{
	//====================================================================================================================
	// STATIC DATA
	//====================================================================================================================
	public static Action				sigDesignBottle; // () => {}															- Button press event
	public static Action				sigConfirm; // () => {}																- Button press event

	//====================================================================================================================
	// ATTRIBUTES
	//====================================================================================================================
	[SerializeField] private Graphic			_bubblePrefab; //															- Bubble sample to clone

	/// <summary>
	/// Each bubble starts this many local units below the container's bottom edge, so bubbles enter
	/// from off-screen at staggered heights.
	/// </summary>
	[SerializeField] private MinMaxFloat		_bubblesStartOffset = new MinMaxFloat(150, 300); //		- Length of the trail of bubbles floating upwards

	[SerializeField] private int				_bubblesCount = 150; //													- Number of bubbles to create (per screen)

	/// <summary>
	/// A bubble with speed 100 crosses a 300 unit offset in 3 seconds, one with speed 10 takes 30,
	/// so slow bubbles may still be below the edge when cleanup runs.
	/// </summary>
	[SerializeField] private MinMaxFloat		_bubblesSpeed = new MinMaxFloat(10f, 100f); //			- Speed at which any single bubble moves upwards

	[SerializeField] private MinMaxFloat		_hueRange = new MinMaxFloat(0f, 1f); //					- Possible hues of Bubbles
	[SerializeField] private MinMaxFloat		_satRange = new MinMaxFloat(0f, 1f); //					- Possible saturations of Bubbles
	[SerializeField] private MinMaxFloat		_lumRange = new MinMaxFloat(0f, 1f); //					- Possible luminences of Bubbles

	[SerializeField] private RawImage			_posterPreview; //															- Poster preview

	/// <summary>
	/// The cleanup timer only subscribes DeleteBubbles here; nothing in this class starts it.
	/// </summary>
	[SerializeField] private EasyTimer			_hideBubblesTimer = new EasyTimer(5f); //				- Amount of seconds to wait before "cleaning up"

	private PrefabPool<Graphic>					_bubblePool; //															- Pool of Bubbles created

	private Screen								_screen;

	public Screen								Screen
	{
		get { return _screen; }
	}

	//====================================================================================================================
	// PUBLIC METHODS
	//====================================================================================================================
	public void									Hide()
	{
		if (_screen != null)
		{
			_screen.Hide(ScreenTransition.Pop);
		}
	}

	/// <summary>
	/// The screen is parented under the shared container before Push so it renders in that layer;
	/// the poster still updates when there is no Screen component.
	/// </summary>
	public void									ShowWithRecipe(JallaDex.Recipe recipe)
	{
		// Show screen (if available)
		if (_screen != null)
		{
			RectTransform container = Transient.GetObject<RectTransform>("RESEARCH_COMPLETE_CONTAINER");
			_screen.AddToHeirarchy(container);
			_screen.Show(ScreenTransition.Push);
		}

		// Update poster preview with data from recipe
		Transient.SetInt("PREV_RECIPE_SCORE", (int)recipe.PreviousScore);
		// Scores are cast to int before storage, so fractional scores are truncated, for example
		// 87.9 becomes 87.
		Transient.SetInt("NEW_RECIPE_SCORE", (int)recipe.Score);
		// Take screenshot!
		SingletonBehaviour<ShareController>.Instance.GenerateShareImage(recipe, screenshot =>
		{
			if (_posterPreview != null)
			{
				// The callback may arrive after the screen has hidden; the texture is still
				// assigned and is simply seen on the next show.
				_posterPreview.texture = screenshot;
			}
		});
	}

	/// <summary>
	/// Hides before raising the event so a listener that opens another screen does not stack over
	/// this one.
	/// </summary>
	public void									DesignBottle()
	{
		Hide();

		if (sigDesignBottle != null)
		{
			sigDesignBottle();
		}
	}

	public void									Confirm()
	{
		Hide();

		if (sigConfirm != null)
		{
			sigConfirm();
		}
	}

	//====================================================================================================================
	// PRIVATE METHODS
	//====================================================================================================================
	protected override void							Awake()
	{
		base.Awake();

		// Setup bubble prefab
		if (_bubblePrefab != null)
		{
			// The template is deactivated so it never shows as a stray bubble; the pool's init and
			// clear callbacks toggle activation on clones.
			_bubblePrefab.gameObject.SetActive(false);
			_bubblePool = new PrefabPool<Graphic>(_bubblePrefab);
			_bubblePool.InitFunc += x => x.gameObject.SetActive(true);
			_bubblePool.ClearFunc += x => x.gameObject.SetActive(false);
		}

		// Wire up screen events
		_screen = GetComponent<Screen>();
		if (_screen != null)
		{
			_screen.sigShow += OnScreenShow;
			_screen.sigHideCompleted += OnScreenHideCompleted;
		}

		// Delete bubbles when the timer finishes
		_hideBubblesTimer.sigFinished += DeleteBubbles;
	}

	private void								OnScreenShow(Screen screen, ScreenTransition transition)
	{
		CreateBubbles();
	}

	private void								OnScreenHideCompleted(Screen screen, ScreenTransition transition)
	{
		// Bubbles are cleared only after the hide transition finishes, so they stay visible during
		// the pop animation.
		DeleteBubbles();
	}

	/// <summary>
	/// Adds _bubblesCount bubbles on every show; the pool is not cleared first, so showing again
	/// before a hide completes keeps the earlier bubbles too.
	/// </summary>
	private void								CreateBubbles()
	{
		// Grab the size of the container
		RectTransform container = GetComponent<RectTransform>();
		Vector3[] corners = new Vector3[4];
		// Corner order is bottom-left, top-left, top-right, bottom-right, so lerping 0 to 3 picks
		// a random point along the bottom edge.
		container.GetWorldCorners(corners);

		for (int i = 0; i < _bubblesCount; i++)
		{
			// Grab a bubble
			Graphic bubble = _bubblePool.Take();

			// Set how fast the bubble moves up
			bubble.GetComponent<BubbleMovement>().Speed = _bubblesSpeed.Random;

			// Randomize the colour
			bubble.color = new ColorHSL(_hueRange.Random, _satRange.Random, _lumRange.Random, 1f);

			// Set the parent to this screen
			bubble.transform.SetParent(transform);

			// Move the bubble to the bottom of the screen (at any point on the x-axis)
			bubble.transform.position = Vector3.Lerp(corners[0], corners[3], UnityEngine.Random.value);

			// Set the bottom slightly below the camera
			Vector3 position = bubble.transform.localPosition;
			// The offset is applied in local space after the world placement, so it scales with
			// this screen's transform rather than the world.
			position.y -= _bubblesStartOffset.Random;
			bubble.transform.localPosition = position;
			
			// Reset everything else
			bubble.transform.localScale = Vector3.one;
			// Pooled instances may keep the scale and rotation left by SetParent or earlier use,
			// so both are reset.
			bubble.transform.localRotation = Quaternion.identity;
		}
	}

	private void								DeleteBubbles()
	{
		_bubblePool.Clear();
	}
}
