/*
 * Holds a stat id and an amount that are set once in the constructor and then only read.
 */
using UnityEngine;

public class ChallengeReward {

	private string			_statId;
	private double			_amount;


	//------------------------------------------------------------------------
	public ChallengeReward(string statId, double amount) {
		_statId = statId;
		_amount = amount;
	}


	//------------------------------------------------------------------------
	public string StatId {
		get { return _statId; }
	}

	public double Amount {
		get { return _amount; }
	}
}
