/*
 * Shows the localized text for an id, and localizes it again whenever the static language-change
 * signal fires or Refresh is called.
 */
namespace Markup {

	class Element_LocalizedText : Element {
		
		private string _id;
		private UnityEngine.Object _from;
		
		
		/// <summary>
		/// Subscribing to a static signal keeps this element referenced by it until Clear
		/// unsubscribes.
		/// </summary>
		public Element_LocalizedText(string id, UnityEngine.Object from) {
			_id = id;
			_from = from;
			
			// subscribe
			LocalizationManager.sigLanguageChanged += OnLanguageChanged;
		}
		
		public string Id { get { return _id; } }
		
		void OnDestroy() {
			LocalizationManager.sigLanguageChanged -= OnLanguageChanged;
		}
		
		public override void Clear() {

			// unsubscribe
			LocalizationManager.sigLanguageChanged -= OnLanguageChanged;

			_id = null;;
			
			base.Clear();
		}
		
		public override void Refresh() {
			OnLanguageChanged();
		}

		void OnLanguageChanged() {
			string str = LocalizationManager.Localize(_id, _from);
			SetContents(str);
		}
	}
}
