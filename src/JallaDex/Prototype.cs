/*
 * Models one brewable prototype built from a table row of strings. The constructor parses costs,
 * brew and research times, colours, the default recipe and unlock data. It then decides at once
 * whether the prototype is unlocked or must wait for a lifetime stat to reach its threshold.
 * Unlocking, purchasing and switching the current recipe each go through a setter that fires its
 * signal only on a real change, and SetUnlocked also purchases a prototype whose cost is 0. Only
 * the current recipe id and the unlocked and purchased flags carry SerializeField;
 * OnAfterDeserialize and Reset force those setters to see a change so listeners hear about it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace JallaDex
{
    [System.Serializable]
    public class Prototype : ISerializationCallbackReceiver
    {
        //--------------------------
        // DATA
        //--------------------------
		
		private string 	_id;
		private float 	_researchCost;
		private float 	_score;
		/// <summary>
		/// Stored in seconds before upgrades; GetTimeToBrew applies upgrades on each read.
		/// </summary>
		private float 	_timeToBrew;
		private float 	_timeToResearch;
		private Color 	_liquidCol;
		private Color 	_bottleCol;
		private string 	_defaultRecipeId;
		/// <summary>
		/// Only the id is kept; the Recipe object is looked up through RecipeManager each time it
		/// is read.
		/// </summary>
		[SerializeField] private string 	_currentRecipeId;
        private string _unlockStat;
        private int _unlockValue;
        /// <summary>
        /// Serialized together with _purchased; OnAfterDeserialize inverts both before calling
        /// their setters.
        /// </summary>
        [SerializeField] private bool _unlocked;
        private int _cost;
        [SerializeField] private bool _purchased;
        private float _popularity;
        
        //--------------------------
        // SIGNALS
        //--------------------------

        public System.Action<Prototype, Recipe> sigCurrentRecipeChanged;
        public System.Action<Prototype, bool> sigUnlockedChanged;
        public System.Action<Prototype, bool> sigPurchasedChanged;

        // Constructors
        //----------------------------------------------
        protected Prototype()
        {
            
        }

		public Prototype( Dictionary<string, string> row )
		{
			_id = row["id"];
			_researchCost = float.Parse( row["research_cost"], CultureInfo.InvariantCulture );

			float minutesToBrew = float.Parse( row["minutes_to_brew"], CultureInfo.InvariantCulture );
			// Minutes in the row become seconds, and research takes ten times the brew time: 2
			// minutes gives 120 s to brew and 1200 s to research, both before upgrades.
			_timeToBrew = minutesToBrew * 60f;
			_timeToResearch = _timeToBrew * 10f;

			ColorUtility.TryParseHtmlString( row["liquid_col"], out _liquidCol );
            // The row holds a key into the bottle colour palette, not a colour value.
            _bottleCol = ColorPaletteManager.Instance.FindColor("COLS_BOTTLE", row["bottle_col"]);

			_defaultRecipeId = row["defaultRecipe"];
			// Assigned directly rather than through SetCurrentRecipeId, so no recipe-changed
			// signal is sent during construction.
			_currentRecipeId = _defaultRecipeId;

            // _cost must be parsed before the SetUnlocked call below, because SetUnlocked
            // purchases the prototype when _cost is 0 and would otherwise see the field's default
            // of 0.
            _cost = int.Parse(row["cost"]);
            _unlockStat = row["unlock_stat"];
            _unlockValue = int.Parse(row["unlock_value"]);
            
            // If no unlockValue, prototype is auto-unlocked
            SetUnlocked(_unlockValue == 0);

            // If still not unlocked, check stat for potential match
            if (!_unlocked)
            {
                // CheckUnlockStat evaluates the stat's current value first, so a stat already at
                // its threshold unlocks now, and the subscription then watches later changes. If
                // the stat is not found, the prototype stays locked and nothing is subscribed.
                var stat = CheckUnlockStat();
                if (stat != null)
                {
                    // Unique callback, only for prototype unlock
                    stat.sigOnChanged += OnUnlockStatChanged;
                }
            }

            _score = float.Parse(row["score"], CultureInfo.InvariantCulture);
            float inversePop = float.Parse(row["popularity"], CultureInfo.InvariantCulture);
            // The row stores the inverse, so 4 gives 0.25; a 0 gives positive infinity by float
            // division.
            _popularity = 1f / inversePop;

		}

        //--------------------------
        // SERIAL PROPERTIES
        //--------------------------

        public string Id
		{
			get{ return _id; }
		}

		public float ResearchCost
		{
			get{ return _researchCost; }
		}

        public float Score
        {
            get { return _score; }
        }

		public float TimeToBrew
		{
			get{ return GetTimeToBrew(); }
		}

        /// <summary>
        /// Both times use the BrewingTime upgrade target and are recomputed on every read, so
        /// upgrades bought later apply without rebuilding the prototype.
        /// </summary>
        public float TimeToResearch
        {
            get { return GetTimeToResearch(); }
        }
        
		public Color LiquidCol
		{
			get{ return _liquidCol; }
		}

		public Color BottleCol
		{
			get{ return _bottleCol; }
		}

		public Recipe CurrentRecipe
		{
			// Resolves the id through RecipeManager on each read and returns null when no id is
			// set.
			get{ return GetCurrentRecipe(); }
			set{ SetCurrentRecipe( value ); }
		}

        public string UnlockStat
        {
            get { return _unlockStat; }
        }

        public int UnlockValue
        {
            get { return _unlockValue; }
        }

        public bool IsUnlocked
        {
            get { return _unlocked; }
        }

        public int Cost
        {
            get { return _cost; }
        }

        public bool IsPurchased
        {
            get { return _purchased;}
        }

        public float Popularity
        {
            get { return _popularity; }
        }

        //--------------------------
        // ACCESSORS
        //--------------------------

        public void Reset() 
        {
            SetCurrentRecipeId(_defaultRecipeId);

            SetPurchased(false);
            var unlocked = _unlockValue == 0;

            // Sets the flag opposite to the target so the following SetUnlocked always sees a
            // change, firing sigUnlockedChanged and, for a cost of 0, the automatic purchase.
            _unlocked = !unlocked;

            SetUnlocked(unlocked);
            
            // Discount default recipe (when purchased)
	        if (_purchased) {
                var recipe = CurrentRecipe;
                if (recipe != null) {
                    recipe.IncrementLevel();
                }
            }
        }

        //--------------------------
        // ISERIALIZATIONCALLBACKRECEIVER
        //--------------------------
        
        public void OnBeforeSerialize()
		{
		
		}

		public void OnAfterDeserialize()
		{
            // Skips first-time after launch
		    if (String.IsNullOrEmpty(_id))
		    {
		        // _id has no SerializeField, so it is empty unless this object was already built
		        // from a row, and then there is nothing to restore.
		        return;
		    }

		    // To catch null assignments, we've set serial fields
            // to be opposite of desired state, so now we can invert
            // these setter assignments to restore the proper state

		    // Also, since this is the first assignment of recipe, we 
		    // fake the current to trick SetCurrentRecipeId()
		    string id = _currentRecipeId;
		    // Clearing the field makes SetCurrentRecipeId treat the stored id as new and fire its
		    // signal; a stored null stays null and fires nothing.
		    _currentRecipeId = null;
			SetCurrentRecipeId(id);

			// For example, a saved true is flipped to false, then SetUnlocked(true) restores true
			// and fires the signal; _purchased gets the same treatment below.
			_unlocked = !_unlocked;
            SetUnlocked(!_unlocked);

            _purchased = !_purchased;
            SetPurchased(!_purchased);

			if (_unlocked) {
                // Re-reads the lifetime stat; the returned instance is discarded, so no
                // subscription is made here.
                CheckUnlockStat();
            }
  		}

        //--------------------------
        // UNLOCK STUFF
        //--------------------------

        public StatInstance CheckUnlockStat()
        {
            const StatScope scope = StatScope.Lifetime;
            var statInstance = StatsManager.Instance.GetStatInstance(scope, _unlockStat);

            if (statInstance != null) {
				// Evaluated immediately so an already-reached threshold takes effect without
				// waiting for the stat to change.
				OnUnlockStatChanged(statInstance, statInstance.Value);
            }

            return statInstance;
        }

        void OnUnlockStatChanged(StatInstance statInstance, double value)
        {
            // The value is floored first: with an unlock value of 10, 9.7 stays locked and 10.0
            // unlocks. This only ever unlocks; a falling stat never locks again.
            if (Mathf.FloorToInt((float)value) >= _unlockValue) {
				SetUnlocked(true);
            }
        }

        //--------------------------
        // CALCULATIONS
        //--------------------------

        private float GetTimeToResearch()
        {
            return (float) UpgradeManager.Instance.ApplyUpgrades(UpgradeTarget.BrewingTime, _timeToResearch);
        }
        
		private float GetTimeToBrew()
		{
            return (float)UpgradeManager.Instance.ApplyUpgrades(UpgradeTarget.BrewingTime, _timeToBrew);
		}

        //--------------------------
        // ACCESSORS
        //--------------------------

        public Recipe GetCurrentRecipe()
        {
			Recipe recipe = null;

			if( !String.IsNullOrEmpty(_currentRecipeId) ) {
				recipe = RecipeManager.Instance.FindRecipe( _currentRecipeId );
			}

			return recipe;
		}
		
		public void SetCurrentRecipe( Recipe recipe )
		{
			// A null recipe clears the current recipe id.
			string recipeId = recipe != null ? recipe.Id : null;
			SetCurrentRecipeId( recipeId );
		}

		private void SetCurrentRecipeId( string recipeId )
		{
			if( _currentRecipeId != recipeId )
			{
				_currentRecipeId = recipeId;

                if( sigCurrentRecipeChanged != null ) {
                    // The signal carries CurrentRecipe, which looks the new id up again, so
                    // listeners get null if RecipeManager does not know the id.
                    sigCurrentRecipeChanged(this, CurrentRecipe);
                }
            }
		}

        public void SetUnlocked(bool unlocked)
        {
            if (_unlocked != unlocked)
            {
                _unlocked = unlocked;

                if (sigUnlockedChanged != null)
                {
                    sigUnlockedChanged(this, _unlocked);
                }
				
				// Runs on any change of the flag, locking included, so a prototype with cost 0
				// becomes purchased as soon as its unlocked state changes.
				if (_cost == 0) {
					SetPurchased(true);
				}
            }
        }

        public void SetPurchased(bool purchased)
        {
            if (_purchased != purchased)
            {
				_purchased = purchased;
                
                if (sigPurchasedChanged != null) {
                    sigPurchasedChanged(this, _purchased);
                }
            }
        }
    }
}
