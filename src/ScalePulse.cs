/*
 * Pulses uniform scale between the Awake-time X scale and maxScale at hz cycles per unscaled
 * second, firing sigPulse once per elapsed period.
 */
using UnityEngine;

public class ScalePulse : MonoBehaviour
{
    // PUBLIC FIELDS

    public System.Action sigPulse;

    // EDITOR FIEDLS

    public float maxScale = 1.2f;
    public float hz = 0.5f;

    // SERIALIZE FIELDS

    [SerializeField] bool _phased;

    // MEMBERS

    float _timer;
    float _startScale;

    // MONOBEHAVIOR METHODS

    void Awake()
    {
        _startScale = transform.localScale.x;
    }

	void Update()
    {
        _timer += Time.unscaledDeltaTime;
        while (hz > 0.0f && _timer > 1.0f / hz)
        {
            _timer -= (1.0f / hz);
            if (sigPulse != null)
            {
                sigPulse();
            }
        }

        float pos = Mathf.Cos(_timer * Mathf.PI * 2.0f * hz);
        // With _phased, the raw cosine -1..1 reaches Lerp, which clamps the negative half to 0, so
        // the object holds its start scale for half of each cycle.
        if (!_phased)
        {
            pos = ((pos + 1.0f) / 2.0f);
        }

        float scale = Mathf.Lerp(_startScale, maxScale, pos);
        transform.localScale = new Vector3(scale, scale, scale);
    }
}
