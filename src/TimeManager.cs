/*
 * Tracks the local calendar day. Each app tick compares today with the last day seen, raises
 * sigDayChanged with the number of days passed, and publishes seconds until local midnight. The
 * last day is saved as text and restored, so days passed while the app was closed are reported on
 * the first tick afterwards.
 */
using System;
using System.Globalization;


public class TimeManager : SingletonBehaviour<TimeManager>
{
    public static Action<int> sigDayChanged;
    public static Action<double> sigDayRemainingChanged;

    private DateTime _prevDay;

    private TransientDouble _timeTillNewDayTransient = "TIME_TILL_NEW_DAY";

    protected override void Awake()
    {
        base.Awake();

        AppManager.sigTick += Tick;
        PersistenceManager.sigSaveState += SaveState;
        PersistenceManager.sigRestoreState
            .Add(RestoreState, 0);

        _prevDay = DateTime.Today;
    }

    private void Tick(float deltaTime)
    {
        var day = DateTime.Today;
        var daySpan = (day - _prevDay);

        // Only forward moves fire; if the clock goes back, nothing is raised, but _prevDay still
        // follows it.
        if (daySpan.Days > 0)
        {
            if (sigDayChanged != null)
            {
                sigDayChanged.Invoke(daySpan.Days);
            }
        }

        var tomorrow = DateTime.Today + TimeSpan.FromDays(1);
        _timeTillNewDayTransient.Value = (tomorrow - DateTime.Now).TotalSeconds;

        _prevDay = day;
    }

    private void SaveState(PersistedState persistedState)
    {
        var format = "dd/MM/yyyy";
        persistedState.SetString("TIME_PREV_DAY", _prevDay.ToString(format, CultureInfo.InvariantCulture));
    }

    private void RestoreState(PersistedState persistedState)
    {
        _prevDay = DateTime.Today;

        if (persistedState.HasKey("TIME_PREV_DAY"))
        {
            var str = persistedState.GetString("TIME_PREV_DAY", null);
            var format = "dd/MM/yyyy";

            // A missing or unparsable value falls back to today, so no day change is reported.
            if (!DateTime.TryParseExact(str, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out _prevDay))
            {
                _prevDay = DateTime.Today;
            }
        }
    }
}
