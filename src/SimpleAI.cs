using UnityEngine;

public class SimpleAI : MonoBehaviour
{
    [SerializeField] private float _minSpeed = 4.0f;
    [SerializeField] private float _maxSpeed = 6.0f;
    [SerializeField] private float _minWaitDelay = 1.0f;
    [SerializeField] private float _maxWaitDelay = 5.0f;
    [SerializeField] private Vector3 _minPos;
    [SerializeField] private Vector3 _maxPos;
    [SerializeField] private Sprite _forward;
    [SerializeField] private Sprite _back;

    private Vector3 _targetPosition;
    private Vector3 _nextPosition;
    private float _speed;
    private float _waitDelay;

    private Animator _animator;
    private SpriteRenderer _spriteRenderer;



    void Awake()
    {
        InitComponents();

        NextRandomPosition();
        _nextPosition = _targetPosition;
        OnFootstep();

        AppManager.sigTick += Tick;
    }

    void OnDestroy()
    {
        AppManager.sigTick -= Tick;
    }

    void InitComponents()
    {
        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
        }

        if (_spriteRenderer == null)
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }
    }

    void NextRandomPosition()
    {
        _targetPosition.x = Random.Range(_minPos.x, _maxPos.x);
        _targetPosition.y = Random.Range(_minPos.y, _maxPos.y);
        _targetPosition.z = Random.Range(_minPos.z, _maxPos.z);
        _speed = Random.Range(_minSpeed, _maxSpeed);
        _animator.speed = _speed / 5;
        _waitDelay = Random.Range(_minWaitDelay, _maxWaitDelay);
    }

    private void Tick(float deltaTime)
    {
        float distance = (Vector3.Distance(_nextPosition,_targetPosition));
        if (distance < 0.01f)
        {
            _animator.SetBool("Walking", false);

            _waitDelay -= deltaTime;
            if (_waitDelay <= 0)
            {
                NextRandomPosition();
            }
        }
        else
        {
            _animator.SetBool("Walking", true);
            float tickRate = deltaTime * _speed;
            tickRate = Mathf.Min(tickRate, distance);
            Vector3 nextPos = _nextPosition;
            Vector3 dir = (_targetPosition - _nextPosition).normalized;
            nextPos += dir * tickRate;
            _nextPosition = nextPos;
        }
    }

    public void OnFootstep()
    {
        //animation event called
        Vector3 sub = _nextPosition - transform.position;
        transform.position = _nextPosition;
        if (sub.z < 0)
        {
            _spriteRenderer.sprite = _forward;
        }
        if (sub.z > 0)
        {
            _spriteRenderer.sprite = _back;
        }
    }
}
