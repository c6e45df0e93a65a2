/*
 * Unit is an asset pairing an id with a set of attributes. UnitInstance refers to such an asset
 * and holds its own Attributes object, filled from the asset's attributes via Replace when
 * constructed; its ToString shows the asset's name and those attributes.
 */
using System;
using UnityEngine;

namespace JallaDex
{
	[CreateAssetMenu]
	public class Unit : ScriptableObject
	{
		[SerializeField]
		private string _id;

		[SerializeField]
		private Attributes _attributes = new Attributes();

		public string Id {
			get { return _id; }
		}

		public Attributes Attributes {
			get { return _attributes; }
		}
	}

	[Serializable]
	public class UnitInstance
	{
		[SerializeField]
		private Unit _unit;

		[SerializeField]
		private Attributes _attributes = new Attributes();

		public UnitInstance (Unit unit)
		{
			_unit = unit;
			_attributes.Replace (unit.Attributes);
		}

		public Unit Unit {
			get { return _unit; }
		}

		public Attributes Attributes{
			get { return _attributes; }
		}

		public override string ToString ()
		{
			return string.Format ("[{0}: Attributes={1}]", Unit.name, Attributes);
		}
	}
}
