/*
 * A recipe is a named, levelled variant of a prototype with its own score, tweaks, bottle and cap
 * colours, and label symbol. User recipes start in Research with a fresh GUID; preset recipes come
 * from a table row as Final, with optional design data loaded from Resources. Research cost,
 * stock, brew time and profit are recomputed on every read from the prototype, upgrades, active
 * hops and the warehouse. References to the prototype, tweaks and label symbol become ids or JSON
 * in OnBeforeSerialize and are rebuilt in OnAfterDeserialize. A static prefix registry keeps
 * Transient values in step with whichever recipe each prefix points at.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace JallaDex {
    [System.Serializable]
    public class Recipe : ISerializationCallbackReceiver {
        //--------------------------
        // STATIC DATA
        //--------------------------

        private static float _profitPow = 1.2f;
        private static float _profitScale = 0.5f;


        // Map of prefixes to Recipes with static Update()
        static Dictionary<string, Recipe> _prefixToRecipe = new Dictionary<string, Recipe>();
        /// <summary>
        /// Reverse of _prefixToRecipe. A recipe is subscribed to sigRecipeChanged exactly while its
        /// list has entries, so one change refreshes all of its prefixes.
        /// </summary>
        static Dictionary<Recipe, List<string>> _recipeToPrefixes = new Dictionary<Recipe, List<string>>();


        //--------------------------
        // PRIVATE DATA
        //--------------------------

        [SerializeField] private string _id;
        [SerializeField] private string _name;
        [SerializeField] private int _level;
        [SerializeField] private float _previousScore;
        [SerializeField] private float _score;
        /// <summary>
        /// Serial form of _tweaks, rebuilt into objects on load.
        /// </summary>
        [SerializeField] private List<string> _tweakIds = new List<string>();

        private List<RecipeTweak> _tweaks = new List<RecipeTweak>();
        /// <summary>
        /// Has no SerializeField and is set only by the constructors.
        /// </summary>
        private bool _isPreset;

        [SerializeField] private string _prototypeId;
        /// <summary>
        /// Runtime reference, resolved from _prototypeId in OnAfterDeserialize.
        /// </summary>
        private Prototype _prototype;

        [SerializeField] private RecipeState _state;
        [SerializeField] private Color _bottleColor;
        [SerializeField] private Color _capColor;
        private Symbol _labelSymbol;
        /// <summary>
        /// Holds the label symbol as JSON only between OnBeforeSerialize and OnAfterDeserialize,
        /// which clears it.
        /// </summary>
        [SerializeField] private string _labelSymbolString;

        [SerializeField]
        private bool _isHidden;
        
        /// <summary>
        /// Keeps the warehouse subscription from being added twice.
        /// </summary>
        private bool _warehouseCallbackConnected;


        //--------------------------
        // SIGNALS
        //--------------------------

        public System.Action<Recipe> sigRecipeChanged;
        // Called when any of a Recipe's properties have changed, but you only want one callback, e.g. label

        public System.Action<Recipe, string> sigNameChanged;

        public System.Action<Recipe, int> sigLevelChanged;

        public System.Action<Recipe, int> sigStockChanged;

        public System.Action<Recipe, float> sigScoreChanged;

        public System.Action<Recipe, RecipeState> sigStateChanged;

        public System.Action<Recipe, Color> sigBottleColorChanged;

        public System.Action<Recipe, Color> sigCapColorChanged;


        //--------------------------
        // CONSTRUCTORS
        //--------------------------

        public Recipe(Prototype prototype, string name)
        {
            // Warehouse packets are matched on this id, so stock belongs to this exact recipe.
            _id = System.Guid.NewGuid().ToString();
            _prototype = prototype;
            _name = name;
            _state = RecipeState.Research;
            _labelSymbol = new Symbol();
            _isPreset = false;
            CheckWarehouseCallback();
        }

        public Recipe(Dictionary<string, string> row)
        {
            _id = row["id"];

            // This won't see prototypes from expansions
            string prototypeId = row["prototype"];
            _prototype = RecipeManager.Instance.FindPrototype(prototypeId);

            // _prototype is dereferenced at once, so the row's prototype id must already be known
            // to RecipeManager. Score starts at the prototype's base score.
            _score = _prototype.Score;

            SetState(RecipeState.Final);
            // Must exist before RestoreCustomisationFromString, which restores the design's label
            // into this symbol.
            _labelSymbol = new Symbol();
            
            string designName = row["design"];
            if (!String.IsNullOrEmpty(designName))
            {
                string designPath = "Design/Recipes/" + designName;
                TextAsset designFile = Resources.Load<TextAsset>(designPath);
                if (designFile != null)
                {
                    RestoreCustomisationFromString(designFile.text);
                }
            }

            // Set after the design is applied, so the prototype's bottle colour replaces any
            // bottle colour from the design file, while the design's cap colour and label stay.
            _bottleColor = _prototype.BottleCol;

            _isPreset = true;
            
            CheckWarehouseCallback();
        }
        
        //--------------------------
        // UNITY CALLBACKS
        //--------------------------

        private void CheckWarehouseCallback()
        {
            // If the brewery manager or its warehouse is not available yet, the flag stays false
            // and a later call can still connect; OnAfterDeserialize calls this again.
            if (_warehouseCallbackConnected == false) {

                BreweryManager breweryManager = BreweryManager.Instance;
                if (breweryManager != null) {

                    Storage storage = breweryManager.Warehouse;
                    if (storage != null) {                        
                        storage.sigPacketChanged += OnWarehousePacketChanged;
                        _warehouseCallbackConnected = true;
                    }
                }
            }
        }
 
	    void OnWarehousePacketChanged (Node node, Packet packet, double delta)
	    {
            // The delta is not used; any change to this recipe's packets triggers a full recount
            // through GetStock.
            if (packet.RecipeUid == _id) {
                if (sigStockChanged != null) {
                    sigStockChanged(this, GetStock());
                }
            }
        }

        //--------------------------
        // ACCESSORS
        //--------------------------

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get 
            {
                return GetName();
            }
        }
        
        public int Level
		{
			get{ return _level; }
        }
        
        public float PreviousScore
        {
            get { return _previousScore; }
        }

        public float Score
        {
            get { return _score; }
        }

        public List<RecipeTweak> Tweaks
        {
            get { return _tweaks; }
        }

        public bool IsPreset
        {
            get { return _isPreset; }

        }

        public int ResearchCost
        {
            get { return GetResearchCost(); }
        }
        
        public int Stock
        {
            get { return GetStock(); }
        }

        public float TimeToBrew
        {
            get { return GetTimeToBrew(); }
        }

        public float Profit
        {
            get { return GetProfit(); }
        }
        
        public Prototype Prototype
        {
            get { return _prototype; }
        }

        public string PrototypeId
        {
            get 
            {
                if (_prototype != null) {
                    return _prototype.Id;
                }
                return null;
            }

        }

        public bool IsPrototypeCurrent
        {
            get
            {
                // Recipe defines no equality operator, so this is reference comparison: true only
                // when RecipeManager returns this very instance for the prototype's current recipe
                // id.
                return (_prototype.CurrentRecipe == this);
            }
        }
        
        public bool IsFinal
        {
            get { return _state == RecipeState.Final; }
        }

        public RecipeState State
        {
            get { return _state; }
       }

		public Color BottleColor
        {
            get { return _bottleColor; }
            set { SetBottleColor( value ); }
		}

        public Color CapColor
        {
            get { return _capColor; }
            set { SetCapColor( value ); }
        }

        public Symbol LabelSymbol
        {
			get { return _labelSymbol; }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set { SetIsHidden(value); }
        }

        //--------------------------
        // NAME
        //--------------------------

        string GetName()
        {
            if( !String.IsNullOrEmpty(_name) ) {
                return _name;
            }

            // Localize the prototype name and insert into the template
            var prototypeName = LocalizationManager.Localize(_prototype.Id);
            // Without a custom name, the localized prototype name fills the
            // MENU_BASE_RECIPE_DEFAULT template, recomputed on each read.
            return LocalizationManager.LocalizeFormat("MENU_BASE_RECIPE_DEFAULT", prototypeName);
        }

        //--------------------------
        // SCORE
        //--------------------------

        public void SetScore(float score)
        {
            if (_score != score) {

                // Updated only on a real change, so it always holds the score from before the most
                // recent change.
                _previousScore = _score;
                _score = score;

                if (sigScoreChanged != null) {
                    sigScoreChanged(this, _score);
                }
            }
        }


        //--------------------------
        // TRANSIENTS
        //--------------------------

        static void ConnectPrefix(string prefix, Recipe recipe)
        {
            _prefixToRecipe[prefix] = recipe;

            List<string> prefixList = null;

            if (_recipeToPrefixes.ContainsKey(recipe))
            {
                prefixList = _recipeToPrefixes[recipe];
            }
            else
            {
                prefixList = new List<string>();
                _recipeToPrefixes[recipe] = prefixList;
                // Subscribed once per recipe, when its first prefix is connected.
                recipe.sigRecipeChanged += OnTransientLinkedRecipeChanged;
            }

            prefixList.Add(prefix);
        }

        static void DisconnectPrefix(string prefix, Recipe recipe)
        {
            _prefixToRecipe.Remove(prefix);

            if (_recipeToPrefixes.ContainsKey(recipe))
            {
                List<string> prefixList = _recipeToPrefixes[recipe];
                prefixList.Remove(prefix);

                // Disconnect callback if this was the last prefix for this recipe
                if (prefixList.Count == 0)
                {
                    recipe.sigRecipeChanged -= OnTransientLinkedRecipeChanged;
                    _recipeToPrefixes.Remove(recipe);
                }
            }
        }
        
        static void OnTransientLinkedRecipeChanged(Recipe recipe)
        {
            List<string> prefixList = _recipeToPrefixes[recipe];
            for (int i = 0; i < prefixList.Count; i++)
            {
                RefreshTransients(prefixList[i], recipe);
            }
        }

        public static void UpdateTransients(string prefix, Recipe recipe)
        {
            if (_prefixToRecipe.ContainsKey(prefix))
            {
                // Drops the prefix's old link first, so a prefix never points at two recipes and
                // re-pointing it at the same recipe does not duplicate it in that recipe's list.
                DisconnectPrefix(prefix, _prefixToRecipe[prefix]);
            }

            if (recipe != null)
            {
                ConnectPrefix(prefix, recipe);
            }

            // Runs even for a null recipe so that the prefix's transient values are cleared.
            RefreshTransients(prefix, recipe);
        }

        static void RefreshTransients(string prefix, Recipe recipe)
        {
            if( recipe != null ) {
                Transient.SetObject<Recipe>(prefix, recipe);
                // For a prefix P this writes P, P_NAME and P_PROTOTYPE_ID; the null branch writes
                // null and empty strings to the same keys.
                Transient.SetString(prefix + "_NAME", recipe.Name);
                Transient.SetString(prefix + "_PROTOTYPE_ID", recipe.PrototypeId);
            }
            else {
                Transient.SetObject<Recipe>(prefix, null);
                Transient.SetString(prefix + "_NAME", string.Empty );
                Transient.SetString(prefix + "_PROTOTYPE_ID", string.Empty);
            }
        }


        
		public void SetName( string name )
		{
			if( _name != name ) {
				_name = name;
				
				if( sigNameChanged != null) {
					sigNameChanged( this, _name );
				}

				if( sigRecipeChanged != null ) {
					// Among the methods here, only SetName and OnAfterDeserialize raise
					// sigRecipeChanged, which re-publishes transients for every prefix linked to
					// this recipe.
					sigRecipeChanged(this);
                }
            }
		}

		int GetResearchCost()
		{
			// Base research cost of prototype by recipe level
			float cost = _prototype.ResearchCost;
			// Cost grows by 1.5 per level: base 100 at level 3 gives 100 × 1.5³ = 337.5, which
			// becomes 338 after upgrades and the ceiling.
			for( int i = 1; i <= _level; i++ ){
				cost *= 1.5f;
			}
			// Allow ResearchCost to be null in-editor when we call from value check
			if( UpgradeManager.Instance != null ){
				cost = (float) UpgradeManager.Instance.ApplyUpgrades(UpgradeTarget.ResearchCost, cost);
			}
			return Mathf.CeilToInt(cost);
		}

        int GetStock()
        {
            int stock = 0;

            Storage warehouse = BreweryManager.Instance.Warehouse;
            List<Packet> packets = warehouse.Packets;
            for (int i = 0; i < packets.Count; i++) {
                if (packets[i].RecipeUid == _id ) {
                    // Each packet amount is truncated to int before summing.
                    // BreweryManager.Instance and its warehouse must exist when stock is read.
                    stock += (int)packets[i].Amount;
                }
            }

            return stock;
        }
        
        float GetTimeToBrew()
        {
            // Craft time of prototype (not recipe level based)
            return _prototype.TimeToBrew;
        }

        float GetProfit()
        {
            // Score ^ 1.2, scaled by 0.5
            float profit = Mathf.Ceil(Mathf.Pow(Score, _profitPow));
            profit *= _profitScale;
            
            profit = (float) UpgradeManager.Instance.ApplyUpgrades(UpgradeTarget.RecipeProfit, profit);

            // Include effect of Active Hops
            Hops hops = HopsManager.Instance.ActiveHops;
            if (hops != null) {
                // With no active hops, the profit is left as the upgrades made it.
                profit *= hops.Value;
            };

            // Ensure integer values, in case of upgrade
            profit = Mathf.Ceil(profit);

            return profit;
        }

        //--------------------------
        // SETTERS
        //--------------------------

        public void SetState( RecipeState state )
        {
			if( _state == state ) {
				return;
			}

			_state = state;
            
            if (sigStateChanged != null) {
                sigStateChanged(this, state);
            };
        }
        
		void SetBottleColor( Color bottleColor )
		{
			if( _bottleColor != bottleColor ) {
				_bottleColor = bottleColor;

                if( sigBottleColorChanged != null ) {
					sigBottleColorChanged( this, _bottleColor );
				}
			}
        }

        void SetCapColor(Color capColor)
        {
            if (_capColor != capColor)
            {
                _capColor = capColor;

                if (sigCapColorChanged != null)
                {
                    sigCapColorChanged(this, _capColor);
                }
            }
        }

		void SetIsHidden( bool isHidden )
		{
			// Unlike the other setters, this one fires no signal.
			if( _isHidden != isHidden ) {
				_isHidden = isHidden;
			}
		}


        //--------------------------
        // TWEAKS
        //--------------------------

		void CheckTweaks()
		{
			// Serialization can leave either list null, so both serialization callbacks call this
			// before using them.
			if( _tweaks == null ) {
				_tweaks = new List<RecipeTweak>();
			}

			if( _tweakIds == null ) {
				_tweakIds = new List<string>();
			}
		}

        //--------------------------
        // ISERIALIZATIONCALLBACKRECEIVER
        //--------------------------
        
        public void OnBeforeSerialize()
        {
            // Converting serial object to serial field
            if (_prototype != null) {
                // The prototype is saved by id and resolved back through RecipeManager on load.
                _prototypeId = _prototype.Id;
            } else {
                _prototypeId = null;
            }

			CheckTweaks();

            // Converting serial objects to serial fields
            _tweakIds.Clear();
            for (int i = 0; i < _tweaks.Count; i++) {
                _tweakIds.Add(_tweaks[i].Id);
            }

            // we need to serialize the label symbol, which is a Sprite (Unity Object)
            // Sprites can't be serialized, so we save state identifiers instead
            _labelSymbolString = GetLabelState();
        }

        public string GetLabelState()
        {
            return JsonUtility.ToJson(_labelSymbol);
        }

        public void RestoreLabelState(string labelState)
        {
            _labelSymbol.RestoreState(labelState);
        }

        public void OnAfterDeserialize()
        {
            // Converting serial fields to serial objects
            if( !String.IsNullOrEmpty(_prototypeId) ) {
                _prototype = RecipeManager.Instance.FindPrototype(_prototypeId);
            } else {
                _prototype = null;
            }

			CheckTweaks();

            // Converting serial fields to serial objects
            _tweaks.Clear();
            for (int i = 0; i < _tweakIds.Count; i++) {
                var recipeTweak = RecipeManager.Instance.FindTweak(_tweakIds[i]);
                // Tweak ids that RecipeManager no longer knows are dropped, and the next save
                // writes only the ids that were found.
                if (recipeTweak != null) {
                    _tweaks.Add(recipeTweak);
                }
            }

            // We don't want a NullRef if label is loaded before state (we don't need strict load ordering)
            if (_labelSymbol == null) {
                _labelSymbol = new Symbol();
            }

            // we're done with serializing the label symbol
            _labelSymbol.RestoreState(_labelSymbolString);
            _labelSymbolString = null;
            
            
            // (Not all updates will go via setter, e.g. drag GUI field in inspector)
            // Fire all the signals - because we don't know exactly what's happened.
			if( sigNameChanged != null ) {
				sigNameChanged(this, _name);
			}
			
			if( sigRecipeChanged != null ) {
				sigRecipeChanged(this);
			}

            // Connects to the warehouse if it was not available when the recipe was constructed.
            CheckWarehouseCallback();
        }

        // Generic internal state serialization
        // (pass the result to the other overload to restore a prior state)
        public void RestoreState(string state, bool keepId)
        {
            string originalId = _id;
            // Only serialized fields appear in the JSON; fields missing from it keep their current
            // values.
            JsonUtility.FromJsonOverwrite(state, this);
            if (keepId) {
                // we don't want to overwrite this recipe's ID by restoring any prior state
                _id = originalId;
            }
        }

        void RestoreCustomisationFromString(string state)
        {
            // A little hacky to create a temporary recipe this way
            var tempRecipe = new Recipe(_prototype, null);
            tempRecipe.RestoreState(state, true);

            // Only the bottle colour, cap colour and label are taken; name, score, level, tweaks
            // and state from the string are ignored. The setters are used so the colour-change
            // signals fire.
            SetBottleColor(tempRecipe.BottleColor);
            SetCapColor(tempRecipe.CapColor);

            // The label is copied by a JSON round-trip into this recipe's existing symbol rather
            // than sharing the temporary recipe's instance.
            string labelState = JsonUtility.ToJson(tempRecipe.LabelSymbol);
            _labelSymbol.RestoreState(labelState);
        }

        public void ApplyBoost(float boost)
        {
            float score = 0f;

            // Add score from all tweaks
            float tweakScore = 0f;
            for (int i = 0; i < _tweaks.Count; i++) {
                tweakScore += _tweaks[i].Score;
            }

            // Convert the research boost to score
            score = Mathf.Ceil(tweakScore * boost);

            // Take upgrades into account (animations will use Ceil'd effect)
            if( UpgradeManager.Instance != null ) {
                score = (float)UpgradeManager.Instance.ApplyUpgrades(UpgradeTarget.ResearchBoost, score);
            }

            // Update recipe's score
            float newScore = _score + score;
            SetScore(newScore);
        }
        
        void SetLevel(int level)
        {
            if( _level != level ) {
                _level = level;
		
                if( sigLevelChanged != null ) {
                    sigLevelChanged( this, _level );
                }
            }
        }

        public void IncrementLevel()
        {
            // Level starts at 0, and each step multiplies research cost by 1.5 through
            // GetResearchCost.
            SetLevel(_level + 1);
        }
        
        //--------------------------
        // HACKS
        //--------------------------

        // This is a work-around hack, because Unity
        // won't serialize resources to disk without it being a disaster.

        public void CopyCustomisationToClipboard()
        {
            // Copies the whole serialized recipe, but pasting applies only its colours and label.
            string state = JsonUtility.ToJson(this);
            UniClipboard.SetText(state);
        }

        public void PasteCustomisationFromClipboard()
        {
            string state = UniClipboard.GetText();
            // An empty or null clipboard is ignored.
            if (!String.IsNullOrEmpty(state))
            {
                RestoreCustomisationFromString(state);
            }
        }
    }
}
