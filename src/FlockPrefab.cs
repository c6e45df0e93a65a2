/*
 * Moves one flock icon in two stages: an iTween burst out to a random point around the start,
 * then, after a short timer, an accelerating flight to the centre of the target RectTransform.
 * Arrival credits the payload to a stat, plays a sound if asked, and raises sigFinished so the
 * owning Flock can pool the icon. Clear wipes the payload and hides the icon for reuse.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlockPrefab : MonoBehaviour
{
#pragma warning disable 0649
    [SerializeField]
    private float _itemToValueRatio;
    [SerializeField]
    private float _maxSpeed = 20;
    [SerializeField]
    private float _acceleration = 2;
    [SerializeField]
    private float _spreadSpeed = 350;
    [SerializeField]
    private float _spread = 700;
    [SerializeField]
    private EasyTimer _spreadDelayTimer = new EasyTimer(0.1f);
    [SerializeField]
    private SFXPreset _sfxFinished;
#pragma warning restore 0649

    private float _velocity;
    private RectTransform _endTransform;
    private Vector3 _spreadPos;
    private string _payloadId;
    private double _payloadValue;
    private bool _playSound;
    private System.Object _userData;
    private bool _finished;
    private float _canvasScale;

    public System.Action<FlockPrefab> sigFinished;

    public float ItemToValueRatio { get { return _itemToValueRatio; } }
    public string PayloadId { get { return _payloadId; } }
    public double PayloadValue { get { return _payloadValue; } }
    public System.Object UserData { get { return _userData; } }
    public bool Finished { get { return _finished; } }

    private void Awake()
    {
        // Hooked once here rather than in Init, so a pooled icon does not collect a new handler on
        // every reuse.
        _spreadDelayTimer.sigFinished += OnSpreadTimerFinished;
    }

    public void Init(Vector3 startPos, RectTransform endTransform, string payloadId, double payloadValue, System.Object userData, bool playSound)
    {
        if (_canvasScale == 0)
        {
            // The world-space length of one local x unit, cached across reuses; it converts the
            // canvas-sized spread and speed into world units.
            _canvasScale = transform.localToWorldMatrix.MultiplyVector(new Vector3(1, 0)).x;
        }

        _payloadId = payloadId;
        _payloadValue = payloadValue;
        _playSound = playSound;
        _userData = userData;
        _finished = false;
        _endTransform = endTransform;
        Vector2 offset = Random.insideUnitCircle;
        Vector3 localOffset = new Vector3(offset.x, offset.y) * _spread * _canvasScale;
        _spreadPos = startPos + localOffset;
        transform.position = startPos;

        if (_spread > 0)
        {
            // iTween calls OnSpreadFinished by name when the move ends; with no spread the timer
            // starts at once.
            iTween.MoveTo(gameObject, iTween.Hash("position", _spreadPos, "speed", _spreadSpeed * _canvasScale, "easetype", "easeOutCubic", "oncomplete", "OnSpreadFinished"));
        }
        else
        {
            OnSpreadFinished();
        }
    }

    public void Clear()
    {
        _payloadId = null;
        _payloadValue = 0;
        _playSound = false;
        _userData = null;
        _finished = false;
        _endTransform = null;
        gameObject.SetActive(false);
    }

    private void OnSpreadFinished()
    {
        _spreadDelayTimer.Start();
    }

    private void OnSpreadTimerFinished()
    {
        _velocity = 0.0f;

        AppManager.sigTick += Tick;
    }

    private void Tick(float deltaTime)
    {
        // With the defaults the speed grows by 2 units a second and caps at 20 after 10 seconds.
        _velocity += _acceleration * deltaTime;
        _velocity = Mathf.Min(_velocity, _maxSpeed);

        // The target centre is read every tick, so the icon follows a target that moves.
        Vector3 endPosition = _endTransform.GetWorldCenter();
        Vector3 currPos = transform.position;
        Vector3 deltaPos = endPosition - currPos;
        Vector3 dir = deltaPos.normalized;
        Vector3 offset = dir * _velocity * deltaTime;

        // Clamping the step to the remaining distance keeps a fast icon from passing the target.
        if (offset.sqrMagnitude > deltaPos.sqrMagnitude)
        {
            offset = deltaPos;
        }

        currPos += offset;
        transform.position = currPos;

        if ((endPosition - currPos).magnitude < 0.1f)
        {
            OnFinished();
        }
    }

    private void OnFinished()
    {
        // Guards against crediting the stat twice.
        if (_finished)
        {
            return;
        }

        AppManager.sigTick -= Tick;

        if (!string.IsNullOrEmpty(_payloadId))
        {
            StatsManager.UpdateStat(_payloadId, _payloadValue);
        }

        if (_playSound)
        {
            SFXManager.PlaySFX(_sfxFinished);
        }

        // Set before the listeners run, as they may hand this icon straight to a new flock.
        _finished = true;

        if (sigFinished != null)
        {
            sigFinished(this);
        }
    }
}
