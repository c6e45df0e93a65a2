/*
 * A tappable tweak bubble that shows the tweak's localized name and colour. When Activate manages
 * to consume the tweak through ResearchManager, it plays a pop sound and switches to the popped
 * state. Popped swaps the background for the particle system and turns off the collider, physics
 * simulation and button, so the bubble neither collides nor can be tapped again.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecipeTweakListItem : MonoBehaviour, IListItem {
	[SerializeField] MarkupText _nameLabel;
	[SerializeField] Graphic _background;

	[SerializeField] SFXPreset _sfxPop;

	CircleCollider2D _circleCollider;
	ParticleSystem _popParticleSystem;
	Rigidbody2D _rigidbody;
	Button _button;
	
	RecipeTweak _tweak;
	
	public Graphic Background {
		get {
			return _background;
		}
	}
	
	public CircleCollider2D CircleCollider {
		get {
			return _circleCollider;
		}
	}
	
	public Rigidbody2D Rigidbody {
		get {
			return _rigidbody;
		}
	}
	
	/// <summary>
	/// Components are looked up on children; each is optional and null-checked where used.
	/// </summary>
	void Awake () {
		_circleCollider = GetComponentInChildren <CircleCollider2D> ();
		_rigidbody = GetComponentInChildren <Rigidbody2D>();
		_button = GetComponentInChildren <Button> ();
		_popParticleSystem = GetComponentInChildren <ParticleSystem> ();
	}

	/// <summary>
	/// Assigning a different tweak resets the bubble to unpopped; re-assigning the same tweak
	/// leaves a popped bubble popped.
	/// </summary>
	public void SetTweak (RecipeTweak tweak) {
		if (_tweak != tweak) {
			_tweak = tweak;
			
			Refresh ();
			SetPopped (false);
		}
	}
	
	void SetPopped (bool popped) {
		if (_popParticleSystem != null) {
			_popParticleSystem.gameObject.SetActive (popped);
		} 
		
		if (_background != null) {
			_background.gameObject.SetActive (false == popped);
		}
		
		if (_circleCollider != null) {
			_circleCollider.enabled = false == popped;
		}
		
		if (_rigidbody != null) {
			_rigidbody.simulated = false == popped;
		}
		
		if (_button != null) {
			_button.enabled = false == popped;
		}
	}
	
	/// <summary>
	/// Refresh returns early for null, so the label and colour keep their prior values while the
	/// unpopped state is restored.
	/// </summary>
	public void Clear () {
		SetTweak (null);
	}

	public void Refresh () {
		if (_tweak == null) {
			return;
		}
		
		if (_nameLabel != null) {
			_nameLabel.SetLocalizedId (_tweak.Id);
		}
		
		if (_background != null) {
			_background.color = _tweak.Color;
		}
	}
	
	/// <summary>
	/// If ConsumeTweak returns false, nothing changes.
	/// </summary>
	public void Activate () {
		bool consumed = ResearchManager.Instance.ConsumeTweak (_tweak);
		
		if (consumed == true) {
			if (_sfxPop != null) {
				SFXManager.PlaySFX (_sfxPop);
			}
			
			SetPopped (true);
		}
	}
}
