/// <summary>
/// Waits for a bottle flock to finish, then raises sigBottlingComplete with itself and clears its
/// references. A null flock completes at once inside Start, so subscribers must be attached before
/// Start is called.
/// </summary>
public class BottlingCompleteMonitor
{
	public System.Action<BottlingCompleteMonitor> sigBottlingComplete = null;

	Brewhouse _brewhouse;
	Flock _flock;

	public Brewhouse Brewhouse { get { return _brewhouse; } }

	public void Start(Brewhouse brewhouse, Flock flock)
	{
		_brewhouse = brewhouse;
		_flock = flock;
		if(_flock == null)
		{
			// No bottles are flying: the bottling is complete now.
			OnFlockCompleted(null);
			return;
		}
		_flock.sigFlockCompleted += OnFlockCompleted;
	}

	public void Clear()
	{
		if(_flock != null)
		{
			_flock.sigFlockCompleted -= OnFlockCompleted;
		}
		_flock = null;
		_brewhouse = null;
	}

	void OnFlockCompleted(Flock flock)
	{
		if(sigBottlingComplete != null)
		{
			sigBottlingComplete(this);
		}
		Clear();
	}
}
