/*
 * Shows a stored preference value, formatted by its primitive type and an optional unit, and
 * updates it when the preference changes. The constructor registers a change callback for the id
 * and Clear removes it. Refresh reads the current value again through the same callback.
 */
namespace Markup {

	class Element_PrefValue : Element {
		private string _id;
		private string _unitType; // units possible types

		public Element_PrefValue(string id, string unitType) {
			_id = id;
			_unitType = unitType;

			// add pref changed callback
			PrefsManager.AddChangedCallback(_id, OnValueChanged);
		}

		public string Id { get { return _id; } }
		
		void OnDestroy() {
			Clear();
		}

		public override void Clear() {
			// The id check makes Clear run once. Later calls, including the one from OnDestroy, do
			// nothing and leave the contents as they are.
			if(!string.IsNullOrEmpty(_id)) {

				// remove pref changed callback
				PrefsManager.RemoveChangedCallback(_id, OnValueChanged);

				_id = null;

				base.Clear();
			}
		}

		public override void Refresh() {
			OnValueChanged(_id);
		}

		void OnValueChanged(string id) {

			string formatedValue = string.Empty;

			// The type is looked up with the id passed in, while the getters read _id. A type not
			// matched below leaves the text empty.
			switch (PrefsManager.GetPrimitiveType(id)) {

			case PrefPrimitive.Float:
				float resultF = PrefsManager.GetFloat(_id, 0);
				formatedValue = StatsManager.FormatUnitValue(_unitType, resultF);
				break;

			case PrefPrimitive.SecuredFloat:
				float resultFSecured = PrefsManager.GetSecuredFloat(_id, 0);
				formatedValue = StatsManager.FormatUnitValue(_unitType, resultFSecured);
				break;

			case PrefPrimitive.Double:
				// Doubles are narrowed to float before formatting, so they carry only float
				// precision.
				float resultD = (float)PrefsManager.GetDouble(_id, 0);
				formatedValue = StatsManager.FormatUnitValue(_unitType, resultD);
				break;

			case PrefPrimitive.SecuredDouble:
				float resultDSecured = (float)PrefsManager.GetSecuredDouble(_id, 0);
				formatedValue = StatsManager.FormatUnitValue(_unitType, resultDSecured);
				break;

			case PrefPrimitive.Int:
				// Ints are widened to float, so every numeric case uses the same float formatter.
				float resultI = PrefsManager.GetInt(_id, 0);
				formatedValue = StatsManager.FormatUnitValue(_unitType, resultI);
				break;

			case PrefPrimitive.SecuredInt:
				float resultISecured = PrefsManager.GetSecuredInt(_id, 0);
				formatedValue = StatsManager.FormatUnitValue(_unitType, resultISecured);
				break;

			case PrefPrimitive.Bool:
				bool resultB = PrefsManager.GetBool(_id, false);
				// Booleans ignore the unit and render as TRUE or FALSE.
				formatedValue = resultB ? "TRUE" : "FALSE";
				break;

			case PrefPrimitive.SecuredBool:
				bool resultBSecured = PrefsManager.GetSecuredBool(_id, false);
				formatedValue = resultBSecured ? "TRUE" : "FALSE";
				break;

			case PrefPrimitive.String:
				formatedValue = PrefsManager.GetString(_id, string.Empty);
				// The "loc" unit treats the stored string as a localization id.
				if(_unitType == "loc")
					formatedValue = LocalizationManager.Localize(formatedValue);
				break;
					
			case PrefPrimitive.SecuredString:
				formatedValue = PrefsManager.GetSecuredString(_id, string.Empty);
				if(_unitType == "loc")
					formatedValue = LocalizationManager.Localize(formatedValue);
				break;
			}

			SetContents(formatedValue); 
		}
	}
}
