/*
 * A click handler that sets, increments or decrements a numeric transient by the inspector value.
 */
using UnityEngine;

public class TransientOperation : OnClickHandler {

	public enum Operation {
		Set,
		Increment,
		Decrement
	}

	[SerializeField]
	private string _transientId;
	[SerializeField]
	private float _value;
	[SerializeField]
	private Operation _operation;

	protected override void OnClick() {
		var transientType = Transient.GetType(_transientId);
		// Acts only when the id's recorded type is Float or Decimal, which is the kind last used
		// by a typed Get or Set on that id. An id never touched reads as None, and clicks then do
		// nothing.
		if (transientType == TransientType.Float) {
			switch (_operation) {
				case Operation.Set:
					Transient.SetFloat(_transientId, _value);
					break;
				case Operation.Increment:
					Transient.SetFloat(_transientId, Transient.GetFloat(_transientId) + _value);
					break;
				case Operation.Decrement:
					Transient.SetFloat(_transientId, Transient.GetFloat(_transientId) - _value);
					break;
			}
		} else if (transientType == TransientType.Decimal) {
			switch (_operation) {
				case Operation.Set:
					Transient.SetDecimal(_transientId, (decimal)_value);
					break;
				case Operation.Increment:
					// The float value is converted to decimal before adding, so a Decimal
					// transient stays Decimal.
					Transient.SetDecimal(_transientId, Transient.GetDecimal(_transientId) + (decimal)_value);
					break;
				case Operation.Decrement:
					Transient.SetDecimal(_transientId, Transient.GetDecimal(_transientId) - (decimal)_value);
					break;
			}
		}
	}

}
