/*
 * Shows a transient value by id, formatted by its runtime type and an optional unit. Unlike the
 * pref element, it registers its change callback only in OnEnable and removes it in OnDisable.
 * OnEnable also pushes the current value at once, so the text is right as soon as the element is
 * enabled.
 */
namespace Markup {
	class Element_TransientValue : Element {
		private string _id;
		private string _unitType;

		public Element_TransientValue(string id, string unitType) {
			_id = id;
			_unitType = unitType;
		}

		public string Id { get { return _id; } }
		
		void OnDestroy() {
			Clear();
		}
		
		public override void OnEnable() {

			// add transient callback
			Transient.AddChangedCallback(_id, OnValueChanged);

			OnValueChanged(_id);
		}

		public override void OnDisable() {
			Transient.RemoveChangedCallback(_id, OnValueChanged);
		}

		public override void Clear() {
			// Removes the callback only once. Repeated calls find a null id and do nothing.
			if(!string.IsNullOrEmpty(_id)) {

				// remove transient callback
				Transient.RemoveChangedCallback(_id, OnValueChanged);

				_id = null;

				base.Clear();
			}
		}
		
		public override void Refresh() {
			OnValueChanged(_id);
		}
		
		void OnValueChanged(string id) {

			string formatedValue = string.Empty;
			
			// A type not matched here leaves the contents empty.
			switch (Transient.GetType(id)) {
				
			case TransientType.String:
				
				formatedValue = Transient.GetString(_id, string.Empty);
				if(_unitType == "loc")
					formatedValue = LocalizationManager.Localize(formatedValue);
				break;
				
				
			case TransientType.Float:
				
				float resultF = Transient.GetFloat(_id);
				formatedValue = StatsManager.FormatUnitValue(_unitType, resultF);
				break;
				
			case TransientType.Double:
				
				double resultD = Transient.GetDouble(_id);
				formatedValue = StatsManager.FormatUnitValue(_unitType, resultD);
				break;
				
			case TransientType.Decimal:
				
				decimal resultDec = Transient.GetDecimal(_id);
				// Decimals are narrowed to float before formatting. Doubles, above, go to the
				// formatter without conversion.
				formatedValue = StatsManager.FormatUnitValue(_unitType, (float)resultDec);
				break;


			case TransientType.Int:
				
				float resultI = Transient.GetInt(_id);
				formatedValue = StatsManager.FormatUnitValue(_unitType, resultI);

				break;
				
			case TransientType.Bool:
				
				bool resultB = Transient.GetBool(_id);
				formatedValue = resultB ? "TRUE" : "FALSE";
				
				break;
			}
			
			SetContents(formatedValue); 
		}
	}
}
