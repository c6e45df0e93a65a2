/*
 * Shows a stat's value by subscribing to its StatInstance change signal. The value is formatted
 * with the unit when one was given, and with the stat's own formatter otherwise.
 */
namespace Markup {
	
	class Element_StatValue : Element {
		
		private string _id;
		private StatInstance _statInstance;
		private string _unitType; // units possible types
		
		public Element_StatValue(string id, string unitType) {
			_id = id;
			_unitType = unitType;
			
			if(SingletonBehaviour<StatsManager>.Instance != null) {
				
				_statInstance = SingletonBehaviour<StatsManager>.Instance.GetStatInstanceById(id);
				if (_statInstance == null) {
					UnityEngine.Debug.LogErrorFormat ("MarkupElement: Unable to find stat '{0}'", id);
				}
			}
			else {
				// Without a StatsManager instance the raw id is shown and no subscription is made.
				SetContents(id);
			}
			
			if (_statInstance != null) {
				_statInstance.sigOnChanged += OnValueChanged;
			}
		}
		
		public string Id { get { return _id; } }
		
		void OnDestroy() {
			Clear();
		}
		
		/// <summary>
		/// Unsubscribes before dropping the instance reference. The id guard makes this run only
		/// once.
		/// </summary>
		public override void Clear() {
			if(!string.IsNullOrEmpty(_id)) {
				if (_statInstance != null) {
					_statInstance.sigOnChanged -= OnValueChanged;
				}
				
				_id = null;
				_statInstance = null;
				
				base.Clear();
			}
		}
		
		public override void Refresh() {
			if (_statInstance != null) {
				OnValueChanged(_statInstance, _statInstance.Value);
			}
		}
		
		void OnValueChanged(StatInstance instance, double value) {
			
			if (!instance.HasBeenSet) {
				// automatically clamp to zero when showing empty
				value = 0;
			}

			// use formatter for loc_strings
			string formatedValue = null;
			
			// unit is not set
			if(string.IsNullOrEmpty(_unitType)) {
				// A null unit comes from a token with no unit segment, such as "stat:score".
				// "stat:pct:score" passes "pct" instead.
				formatedValue = StatsManager.FormatStatValue(instance.Stat.Id, value);
			}
			else {
				formatedValue = StatsManager.FormatUnitValue(_unitType, value);
			}
			
			SetContents(formatedValue);
		}
	}
}
