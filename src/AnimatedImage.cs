using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AnimatedImage : MonoBehaviour {

	[SerializeField]
	private float _hz = 20.0f;
	[SerializeField]
	private bool _playOnStart = true;
	[SerializeField]
	private bool _startOnRandomFrame;
	[SerializeField]
	private bool _loop;
	[SerializeField]
	private float _startDelay;

	private float _timer;
	private bool _playing = true;
	private List<Sprite> _sprites = new List<Sprite>();
	private int _spriteIx = -1;

	private Image _image;

	public System.Action sigLoopEnd;



	public bool Playing {
		get { return _playing; }
		set { SetPlaying(value); }
	}
	public Image Image {
		get { return _image; }
	}



	void Awake() {
		_image = GetComponent<Image>();
		if (_image != null) {
			_image.enabled = false;
		}
		// Rebuilds the frame list once the app reports readiness, since sprites may not be found
		// earlier.
		AppManager.sigAppMainReady += BuildSprites;
	}

	void OnDestroy() {
		AppManager.sigAppMainReady -= BuildSprites;
	}

	void OnEnable() {
		BuildSprites();
		if (_image != null) {
			_image.enabled = true;
		}

		var initialSprite = 0;
		if (_startOnRandomFrame) {
			initialSprite = UnityEngine.Random.Range(0, _sprites.Count);
		}
		if (_playOnStart) {
			Play();
		}

		SetSpriteIx(initialSprite);

		// Starts the timer at the chosen frame. Example: at 20 Hz starting on frame 3 gives 0.15
		// s, so Update continues from frame 3 rather than jumping back.
		_timer = ((1.0f / _hz) * initialSprite);
	}

	void OnDisable() {
		if (_image != null) {
			_image.enabled = false;
		}
	}

	void OnValidate() {
		BuildSprites();
	}

	private void BuildSprites() {
		_sprites.Clear();

		if (_image == null || _image.sprite == null) {
			return;
		}

		// Strip off the numbers at the end of the sprite name to search for 01,02 etc.
		var baseName = _image.sprite.name;
		var numberDigits = 1;
		var searchIx = baseName.Length - 1;
		// Counts trailing digits. Example: "run07" gives searchIx 3 and two digits, so the names
		// searched are run00, run01 and so on with format D2.
		while (searchIx > 0 && char.IsDigit(baseName[searchIx - 1])) {
			numberDigits++;
			searchIx--;
		}

		baseName = baseName.Remove(searchIx);
		Sprite foundSprite = null;
		var digitFormat = "D" + numberDigits;
		var spriteNumber = 0;
		// Collection stops at the first gap, and numbering starts at 0, so a sequence without a
		// frame 0 collects nothing.
		do {
			var findName = string.Format("{0}{1}", baseName, spriteNumber.ToString(digitFormat));
			foundSprite = SpriteManager.FindSprite(findName);
			if (foundSprite != null) {
				_sprites.Add(foundSprite);
			}
			spriteNumber++;
		} while (foundSprite != null);
	}

	void Update() {
		// Bail if not playing or no sprites.
		if (!_playing) {
			return;
		}
		if (_sprites.Count == 0) {
			return;
		}

		// Increment timer and start current index.
		_timer += Time.deltaTime;
		var currentIx = 0;

		// Get current index based off of timer and amount of sprites.
		var timerDelta = _timer - _startDelay;
		if (timerDelta > 0) {
			currentIx = Mathf.FloorToInt(timerDelta * _hz);

			// Reset timer, or clamp at last frame.
			if (currentIx >= _sprites.Count) {
				if (_loop) {
					// Wraps the index and winds the timer back by one loop length, so sigLoopEnd
					// fires once per loop.
					currentIx = currentIx % _sprites.Count;
					_timer -= _sprites.Count / _hz;
				} else {
					currentIx = _sprites.Count - 1;
					// For a non-looping clip, sigLoopEnd fires once, after which Update bails out
					// because playing is false.
					SetPlaying(false);
				}

				// Fire looping event.
				if (sigLoopEnd != null) {
					sigLoopEnd();
				}
			}
		}

		// Set sprite index.
		SetSpriteIx(currentIx);
	}

	private void SetPlaying(bool playing) {
		if (_playing != playing) {
			_playing = playing;
		}
	}

	private void SetSpriteIx(int ix) {
		// Skips redundant sprite assignments. An index outside the list is still recorded and
		// later blocks the same value from being reapplied.
		if (_spriteIx != ix) {
			_spriteIx = ix;
			if (_spriteIx >= 0 && _spriteIx < _sprites.Count && _image != null) {
				_image.sprite = _sprites[_spriteIx];
			}
		}
	}

	/// <summary>
	/// Play from the beginning, or potentially after a delay.
	/// </summary>
	public void Play() {
		_timer = 0;
		SetPlaying(true);
	}

}
