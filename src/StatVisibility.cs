/*
 * Shows or hides its GameObject by comparing a stat instance's value with a target under the
 * chosen criteria. Update watches the stat field, and whenever it changes, moves the change
 * subscription to the new instance and applies the current value at once. Awake runs the same
 * check so visibility is right before the first frame.
 */
using UnityEngine;
using UnityEngine.UI;


public class StatVisibility : MonoBehaviour
{
    public enum Criteria : int
    {
        ShowWhenLT = 0,
        ShowWhenLTEq,
        ShowWhenEq,
        ShowWhenGTEq,
        ShowWhenGT
    }

    public string stat;
    private string _stat;
    public double target;

    public Criteria criteria;

    private StatInstance _statInstance = null;

    private void Awake()
    {
        Update();
    }

    private void Update()
    {
        // A deactivated GameObject gets no Update calls, so the subscription made here is what
        // lets a later stat change show it again.
        if (_stat != stat)
        {
            if (_statInstance != null)
            {
                _statInstance.sigOnChanged -= OnStatChanged;
            }

            // Recorded even when the lookup fails, so a missing stat logs once rather than on
            // every frame.
            _stat = stat;
            _statInstance = StatsManager.Instance.GetStatInstanceById(stat);

            if (_statInstance != null)
            {
                _statInstance.sigOnChanged += OnStatChanged;
                OnStatChanged(_statInstance, _statInstance.Value);
            }
            else
            {
                Debug.LogError("No stat " + stat + " for label " + name);
            }
        }
    }

    private void OnDestroy()
    {
        if (_statInstance != null)
        {
            _statInstance.sigOnChanged -= OnStatChanged;
            _statInstance = null;
        }
    }

    private void OnStatChanged(StatInstance instance, double value)
    {
        // Stays false for any criteria value not matched below. For example, with ShowWhenGTEq and
        // a target of 10, a value of 10 shows the object and 9.5 hides it.
        var isShow = false;

        switch (criteria)
        {
            case Criteria.ShowWhenLT:
                isShow = value < target;
                break;
        }

        if (criteria == Criteria.ShowWhenLTEq)
        {
            isShow = value <= target;
        }

        if (criteria == Criteria.ShowWhenEq)
        {
            isShow = value == target;
        }

        if (criteria == Criteria.ShowWhenGTEq)
        {
            isShow = value >= target;
        }

        if (criteria == Criteria.ShowWhenGT)
        {
            isShow = value > target;
        }

        gameObject.SetActive(isShow);
    }
}
