/*
 * Processor that also carries two attribute sets and a research ability exposed as a transient
 * link; its Init and UpdateOutProxies only defer to Processor, so it handles input exactly as
 * Processor does.
 */
using UnityEngine;

namespace JallaDex
{
	public class Researcher : Processor
	{
		[SerializeField]
		private Attributes _attributes = new Attributes();

		[SerializeField]
		private Attributes _attributePoints = new Attributes();

		[SerializeField]
		private float _researchAbility = 1f;

		public Attributes Attributes {
			get { return _attributes; }
		}

		public Attributes AttributePoints {
			get { return _attributePoints; }
		}

		[TransientLinkField]
		public float ResearchAbility {
			get { return _researchAbility; }
			set { TransientLink.Set<float>(this, "ResearchAbility", ref _researchAbility, value); }
		}

		protected override bool Init ()
		{
			return base.Init ();
		}

		protected override void UpdateOutProxies (float deltaTime)
		{
			base.UpdateOutProxies (deltaTime);
		}
	}
}
