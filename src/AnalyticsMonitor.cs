/*
 * Turns game signals into analytics events and keeps a small saved state that lets some events
 * fire only once or only on a change. Awake creates the state and hooks it into the persistence
 * manager's save, restore and reset signals; Start defers the remaining subscriptions until the
 * app's main-ready signal calls Init. Most handlers build a dictionary of event fields and pass it
 * to AnalyticsManager. Money flows go through CurrencySpent and CurrencyIncreased, which add a
 * currency id and amount to the caller's extra fields, and GetAnalyticEventObject supplies those
 * extra fields for stat decrements.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnalyticsMonitor : MonoBehaviour
{
    /// <summary>
    /// Serializable so JsonUtility can write and read its public fields (tutElesViewed,
    /// _viewedTutorialItems and lastUIId); the const key is not part of the JSON.
    /// </summary>
    [Serializable]
    public class AnalyticsMonitorState
    {
        /// <summary>
        /// Counts first views of whitelisted tutorial items and is sent as "elements seen", so the
        /// third such item gives 3.
        /// </summary>
        public int tutElesViewed;

        public AnalyticsMonitorState()
        {
            tutElesViewed = 0;
            _viewedTutorialItems = new List<string>();
            lastUIId = string.Empty;
        }

        /// <summary>
        /// Key under which the JSON is stored in the PersistedState, shared by Save and Restore.
        /// </summary>
        private const string _id = "analyticsMonitorSaveState";
        /// <summary>
        /// Ids of every tutorial item checked so far, including those not on the whitelist.
        /// </summary>
        public List<string> _viewedTutorialItems;
        /// <summary>
        /// Id of the last whitelisted screen reported; it is saved too, so the same screen shown
        /// again after a reload is not reported.
        /// </summary>
        public string lastUIId;

        /// <summary>
        /// Checks the list and records the item in one call: the first call for an id returns false
        /// and adds it, and every later call returns true.
        /// </summary>
        public bool HasAlreadySeenTutItem(string tutorialItem)
        {
            if (_viewedTutorialItems.Contains(tutorialItem))
            {
                return true;
            }
            _viewedTutorialItems.Add(tutorialItem);
            return false;
        }

        public void Save(PersistedState persistedState)
        {
            string json = JsonUtility.ToJson(this);
            persistedState.SetString(_id, json);
        }

        /// <summary>
        /// Does nothing when the key is missing or its value is null or empty, so the fresh values
        /// from the constructor stay.
        /// </summary>
        public void Restore(PersistedState persistedState)
        {
            if (persistedState.HasKey(_id))
            {
                string json = persistedState.GetString(_id, null);
                if (!string.IsNullOrEmpty(json))
                {
                    // Overwrites only the fields present in the JSON and leaves any others as they
                    // were.
                    JsonUtility.FromJsonOverwrite(json, this);
                }
            }
        }

        /// <summary>
        /// Empties the list in place rather than replacing it.
        /// </summary>
        public void Reset()
        {
            tutElesViewed = 0;
            _viewedTutorialItems.Clear();
            lastUIId = string.Empty;
        }
    }

    private const string capStatID = "STAT_GOLD_CAPS";
    private const string cashStatID = "STAT_CASH";

    /// <summary>
    /// Created in Awake, before the persistence handlers can run.
    /// </summary>
    private AnalyticsMonitorState _state;

    /// <summary>
    /// Screens in this list are reported as the in-app purchase store rather than as ordinary UI.
    /// </summary>
    public List<Screen> storeScreenList = new List<Screen>();

    /// <summary>
    /// Prototype ids whose unlocks are not reported.
    /// </summary>
    public List<string> prototypeBlackList = new List<string>();

    /// <summary>
    /// Only screens whose GameObject is listed here produce "Viewed UI" events.
    /// </summary>
    public List<GameObject> screenWhiteList = new List<GameObject>();

    /// <summary>
    /// Only tutorial item ids listed here produce "Viewed Tutorial" events.
    /// </summary>
    public List<string> tutorialWhiteList = new List<string>();

    private void Awake()
    {
        _state = new AnalyticsMonitorState();

        // Save is a plain multicast subscription, while restore and reset are added with an extra
        // number alongside the handler.
        PersistenceManager.sigSaveState += new Action<PersistedState>(SaveState);
        PersistenceManager.sigRestoreState.Add(new Action<PersistedState>(RestoreState), 11);
        PersistenceManager.sigResetState.Add(new Action(ResetState), 11);
    }

    private void Start()
    {
        // Init waits for the main-ready signal, so the managers it reads, such as
        // BuildingManager.Instance, are queried only once that signal fires.
        AppManager.sigAppMainReady += new Action(Init);
    }

    private void Init()
    {
        MissionManager.sigMissionStateChanged += new Action<Mission, MissionState>(OnMissionStateChanged);
        MissionCompleteScreen.sigMissionRewardClaimed += new Action<Mission, float>(OnMissionRewardClaimed);
        InAppPurchaseManager.sigOnProductPurchased += new Action<InAppProduct>(OnProductPurchased);
        ScreenManager.sigScreenShow += new Action<Screen, ScreenTransition>(OnScreenShown);
        MainInfoPanelPopup.sigMainInfoPanelShown += new Action<string>(OnStoreScreenShown);
        BottleDesignerScreen.sigLabelChanged += new Action(OnLabelChanged);
        BottleDesignerScreen.sigRecipeNameChanged += new Action<string>(OnRecipeNameChanged);
        ShareController.sigImageShared += new Action(OnScreenShotShared);
        HopsManager.sigActiveHopsChanged += new Action<Hops>(OnActiveHopsChanged);
        BuildingManager.sigBuildingPurchased += new Action<BuildingInstance, Building, float, bool>(OnBuildingPurchased);
        // Watches one building instance only, the seller at index 0, for changes that
        // OnPubUpgraded reports.
        BuildingManager.Instance.GetBuildingInstance(BuildingType.BLD_SELLER, 0).sigBuildingChanged += new Action<BuildingInstance, Building>(OnPubUpgraded);
        WarehouseManager.sigFireSale += new Action<JallaDex.Recipe, int, double>(OnFireSale);
        CashConverterListItem.sigCashConverterItemBought += new Action<string, CashConverterItem>(OnCashConverterItemBought);
        WelcomeBackScreen.sigCashEarnedFromAway += new Action<float, string>(OnCashEarnedFromAway);
        UpgradeManager.sigUpgradeLevelIncremented += new Action<Upgrade, float>(OnUpgradeLevelIncremented);
        UpgradeManager.sigUpgradeCompleted += new Action<Upgrade>(OnUpgradeComplete);
        ResearchManager.sigResearchFinished += new Action<bool>(OnResearchFinished);
        RecipeManager.sigPrototypePurchasedChanged += new Action<JallaDex.Prototype, bool>(OnBeerUnlocked);
        StatDecrementer.sigStatDecremented += new Action<string, StatInstance, UnityEngine.Object, float>(OnStatDecremented);
        TutorialManager.sigTutorialItemChanged += new Action<TutorialItem>(OnTutorialItemChanged);
        ShipmentManager.sigShipmentCompleted += new Action<Shipment>(OnShipmentComplete);
        RandomEvent.sigEventRewardGiven += new Action<string, string, float>(OnRandomEventRewardGiven);
        // The three skip signals share one handler, which uses the name each one passes as the
        // event name.
        BrewhouseScreen.sigSkippedBrewing += new Action<string, SkipTimeMethod, float>(OnSkipProcess);
        ShipmentListItem.sigSkipShipment += new Action<string, SkipTimeMethod, float>(OnSkipProcess);
        ResearchScreen.sigSkippedResearch += new Action<string, SkipTimeMethod, float>(OnSkipProcess);
    }

    #region State
    private void SaveState(PersistedState persistedState)
    {
        _state.Save(persistedState);
    }

    private void RestoreState(PersistedState persistedState)
    {
        _state.Restore(persistedState);
    }

    private void ResetState()
    {
        _state.Reset();
    }
    #endregion // State

    #region Tutorial
    /// <summary>
    /// Null items are ignored before the seen list is touched.
    /// </summary>
    private void OnTutorialItemChanged(TutorialItem item)
    {
        if (item == null)
        {
            return;
        }

        // Runs before the whitelist check, so an item that is not whitelisted is still marked as
        // seen and never reported even if it is whitelisted later.
        if (_state.HasAlreadySeenTutItem(item.Id))
        {
            return;
        }

        if (!tutorialWhiteList.Contains(item.Id))
        {
            return;
        }

        // The counter rises before the event is built, so the event carries the new total.
        _state.tutElesViewed++;
        Dictionary<string, object> eventData = new Dictionary<string, object>
        {
            { "tutorial Id", item.Id },
            { "elements seen", _state.tutElesViewed }
        };
        AnalyticsManager.MarkCustomEvent("Viewed Tutorial", eventData);
    }
    #endregion // Tutorial

    #region Mission
    /// <summary>
    /// Only the Completed state is reported; every other state change is dropped.
    /// </summary>
    private void OnMissionStateChanged(Mission mission, MissionState state)
    {
        if (state == MissionState.Completed)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "missionId", mission.Id }
            };
            AnalyticsManager.MarkCustomEvent("Mission Complete", data);
        }
    }

    private void OnMissionRewardClaimed(Mission mission, float reward)
    {
        // Only rewards paid in cash or gold caps count as currency; rewards of any other stat are
        // not reported as earned.
        if (mission.RewardStatId == cashStatID || mission.RewardStatId == capStatID)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "reason", "Mission Claimed" },
                { "missionId", mission.Id }
            };
            // Passing true labels this as earned currency rather than bought currency.
            CurrencyIncreased(mission.RewardStatId, reward, true, data);
        }
    }
    #endregion // Mission

    #region Store
    private void OnProductPurchased(InAppProduct product)
    {
        // Every purchase is sent as a monetisation event; the currency event below follows only
        // for cash or caps products.
        AnalyticsManager.MarkMonetisationEvent(product);
        if (product.StatId == capStatID || product.StatId == cashStatID)
        {
            CurrencyIncreased(product.StatId, product.Amount, false, null);
        }
    }
    #endregion // Store

    #region UI
    private void OnScreenShown(Screen screen, ScreenTransition screneTransition)
    {
        string eventName = "Viewed UI";

        // Store screens take priority over the whitelist and bypass the repeat check, and they do
        // not change lastUIId.
        if (storeScreenList.Contains(screen))
        {
            // Passes the caps id so the check in OnStoreScreenShown lets it through.
            OnStoreScreenShown(capStatID);
            return;
        }

        if (!screenWhiteList.Contains(screen.gameObject))
        {
            return;
        }

        // Drops a screen that matches the last one reported, so showing A, A, B, A yields events
        // for A, B, A.
        if (screen.Id == _state.lastUIId)
        {
            return;
        }
        _state.lastUIId = screen.Id;

        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "name", screen.gameObject.name }
        };
        AnalyticsManager.MarkCustomEvent(eventName, data);
    }

    /// <summary>
    /// Also called by the info panel signal with a stat id; only the caps id produces the "Seen IAP
    /// Screen" design event.
    /// </summary>
    private void OnStoreScreenShown(string statId)
    {
        if (statId != capStatID)
        {
            return;
        }

        string eventName = "Seen IAP Screen";
        AnalyticsManager.MarkDesignEvent(eventName);
    }
    #endregion // UI

    #region ShareCustom
    private void OnLabelChanged()
    {
        string eventName = "BeerLabelEdited";
        AnalyticsManager.MarkDesignEvent(eventName);
    }

    private void OnRecipeNameChanged(string newName)
    {
        string eventName = "Beer Renamed";
        Dictionary<string, object> data = new Dictionary<string, object>
        {
            {"name", newName}
        };

        AnalyticsManager.MarkCustomEvent(eventName, data);
    }

    private void OnScreenShotShared()
    {
        string eventName = "Shared Recipe";
        AnalyticsManager.MarkDesignEvent(eventName);
    }

    private void OnActiveHopsChanged(Hops hops)
    {
        string eventName = "Hops Updated";

        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "id", hops.Id },
            { "value", hops.Value }
        };

        AnalyticsManager.MarkCustomEvent(eventName, data);
    }
    #endregion // ShareCustom

    #region Item
    /// <summary>
    /// Sends two events, the purchase with its ownership count and then a cash spend of the cost.
    /// </summary>
    private void OnBuildingPurchased(BuildingInstance instance, Building building, float cost, bool defaultBuild)
    {
        // Buildings placed by default cost the player nothing and are not reported.
        if (defaultBuild)
        {
            return;
        }

        string eventName = "Building Purchased";

        Dictionary<string, object> data = null;

        // Reads the count after the purchase signal, so it comes from the building manager at that
        // moment.
        int amountOfType = BuildingManager.Instance.GetPurchasedBuildingsCount(building);
        data = new Dictionary<string, object>
        {
            { "name", building.Id },
            { "level", instance.BuildingIndex },
            { "type", building.Type.ToString() },
            { "amount of type owned", amountOfType}
        };

        AnalyticsManager.MarkCustomEvent(eventName, data);

        data = new Dictionary<string, object>
        {
            { "reason", "Bought building" },
            { "name", building.Id}
        };

        CurrencySpent(cashStatID, cost, data);
    }

    private void OnPubUpgraded(BuildingInstance instance, Building building)
    {
        // An index of 0 is skipped, while index 2 is reported with level 2.
        if (building.Index < 1) //only report real upgrades
        {
            return;
        }

        string eventName = "Pub Upgraded";
        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "name", building.Id },
            { "level", building.Index }
        };

        AnalyticsManager.MarkCustomEvent(eventName, data);
    }

    /// <summary>
    /// Builds the spend event from the currency id and amount, then copies in the caller's fields.
    /// </summary>
    private void CurrencySpent(string currencyStatID, float amount, Dictionary<string, object> dataToAdd)
    {
        string eventName = "Spent Currency";
        Dictionary<string, object> data = new Dictionary<string, object> 
        {
            { "currencyStatID", currencyStatID },
            { "amount spent", amount }
        };

        if(dataToAdd != null)
        {
            foreach(KeyValuePair<string, object> c in dataToAdd)
            {
                // Dictionary.Add throws on a duplicate key, so callers must not pass
                // "currencyStatID" or "amount spent" among their fields.
                data.Add(c.Key, c.Value);
            }
        }

        AnalyticsManager.MarkCustomEvent(eventName, data);
    }

    /// <summary>
    /// Same merge as CurrencySpent, with "amount gained" as the base key and an event name chosen
    /// by the earned flag.
    /// </summary>
    private void CurrencyIncreased(string currencyStatID, float amount, bool earned, Dictionary<string, object> dataToAdd)
    {
        string eventName = earned ? "User Earned Currency" : "User Bought Currency" ;
        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "currencyStatID", currencyStatID },
            { "amount gained", amount }
        };

        if (dataToAdd != null)
        {
            foreach (KeyValuePair<string, object> c in dataToAdd)
            {
                // Extra fields must not repeat "currencyStatID" or "amount gained", or Add throws.
                data.Add(c.Key, c.Value);
            }
        }

        AnalyticsManager.MarkCustomEvent(eventName, data);
    }

    private void OnFireSale(JallaDex.Recipe recipe, int bottleNumber, double salesPrice)
    {
        string eventName = "Fire Sale";

        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "prototype ID", recipe.PrototypeId },
            { "bottle Number", bottleNumber },
            { "sales Price", salesPrice }
        };

        AnalyticsManager.MarkCustomEvent(eventName, data);
    }

    /// <summary>
    /// A converter purchase is two events: cash gained as bought currency, with the cost attached,
    /// and the cost spent in the stat the signal names.
    /// </summary>
    private void OnCashConverterItemBought(string statID, CashConverterItem item)
    {
        Dictionary<string, object> dataToAdd = new Dictionary<string, object>
        {
            { "reason", "CashConverter" },
            { "cost", item.Cost }
        };
        CurrencyIncreased(cashStatID, item.Cash, false, dataToAdd);

        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "reason", "Bought cash" },
            { "amount gained", item.Cash }
        };
        // The spend is recorded in the signal's stat, not in cash.
        CurrencySpent(statID, item.Cost, data);
    }

    /// <summary>
    /// Reported as earned currency in whatever stat the welcome-back screen passes.
    /// </summary>
    private void OnCashEarnedFromAway(float cashAmount, string statId)
    {
        Dictionary<string, object> dataToAdd = new Dictionary<string, object>
        {
            { "reason", "Earned while away" }
        };
        CurrencyIncreased(statId, cashAmount, true, dataToAdd);
    }
    #endregion // Item

    #region Upgrades
    /// <summary>
    /// Reports the price paid for the level; the upgrade's current cost is already the next one's.
    /// </summary>
    private void OnUpgradeLevelIncremented(Upgrade upgrade, float price)
    {
        string statID = upgrade.CostStat;
        string upgradeId = upgrade.Id;
        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "reason", "Upgrade" },
            { "upgradeID", upgradeId },
            { "upgradeLevel", upgrade.Level }
        };

        CurrencySpent(statID, price, data);
    }

    /// <summary>
    /// Sent once per completed upgrade, separate from the per-level spend events.
    /// </summary>
    private void OnUpgradeComplete(Upgrade upgrade)
    {
        string eventName = "Upgrade Complete";

        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "upgrade id", upgrade.Id }
        };

        AnalyticsManager.MarkCustomEvent(eventName, data);
    }

    private void OnResearchFinished(bool success)
    {
        string eventName = "Reseach complete";

        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "successful", success }
        };

        AnalyticsManager.MarkCustomEvent(eventName, data);
    }
    #endregion // Upgrades

    #region Prototype
    /// <summary>
    /// Only unlocks are reported; a false flag or a blacklisted id sends nothing.
    /// </summary>
    private void OnBeerUnlocked(JallaDex.Prototype beer, bool unlocked)
    {
        if (prototypeBlackList.Contains(beer.Id))
        {
            return;
        }

        if(unlocked)
        {
            string eventName = "Unlocked Beer";

            // Counts unlocked prototypes across the whole list at the time of the signal, so the
            // count reflects every unlock so far rather than a running tally.
            int unlockedPrototypes = 0;
            for (int i = 0, count = RecipeManager.Instance.Prototypes.Count; i < count; ++i)
            {
                JallaDex.Prototype prot = RecipeManager.Instance.Prototypes[i];
                if (prot.IsUnlocked)
                {
                    unlockedPrototypes++;
                }
            }

            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "id", beer.Id },
                { "score", beer.Score },
                { "Number of beers unlocked", unlockedPrototypes }
            };

            AnalyticsManager.MarkCustomEvent(eventName, data);
        }
    }
    #endregion // Prototype

    #region StatDecrementation
    /// <summary>
    /// Only decrements of cash or gold caps become spend events, and the object that caused the
    /// decrement supplies the reason fields.
    /// </summary>
    private void OnStatDecremented(string id, StatInstance stat, UnityEngine.Object targetObj, float cost)
    {
        if (stat.Id == capStatID || stat.Id == cashStatID)
        {
            Dictionary<string, object> dataToAdd = GetAnalyticEventObject(targetObj);
            CurrencySpent(stat.Id, cost, dataToAdd);
        }
    }

    /// <summary>
    /// Tests the object against four known types in order and returns the fields of the first
    /// match.
    /// </summary>
    public Dictionary<string, object> GetAnalyticEventObject(UnityEngine.Object obj)
    {
        PrototypeListItem prototypeListItem = obj as PrototypeListItem;
        if (prototypeListItem != null)
        {
            Dictionary<string, object> analyticsData = new Dictionary<string, object>
            {
                { "reason", "Prototype unlocked" },
                { "prototypeID", prototypeListItem.Prototype.Id }
            };
            return analyticsData;
        }

        BrewhouseForSaleScreen brewhouseForSaleScreen = obj as BrewhouseForSaleScreen;
        if (brewhouseForSaleScreen != null)
        {
            Dictionary<string, object> analyticsData = new Dictionary<string, object>
            {
                { "reason", "Bought Brewhouse" }
            };
            return analyticsData;
        }

        ResearchScreen researchScreen = obj as ResearchScreen;
        if (researchScreen != null)
        {
            Dictionary<string, object> analyticsData = new Dictionary<string,object>
            {
                { "reason", "Recipe Researched" },
                { "recipe Level", researchScreen.GetRecipe().Level},
                { "prototype ID", researchScreen.GetPrototype().Id }
            };
            return analyticsData;
        }

        RecipeBoostStageListItem recipeBoostStageListItem = obj as RecipeBoostStageListItem;
        if(recipeBoostStageListItem != null)
        {
            Dictionary<string, object> analyticsData = new Dictionary<string, object>
            {
                { "reason", "Slow Boost Dial" }
            };
            return analyticsData;
        }

        // Any other object, or null, gives null, and CurrencySpent then adds no extra fields.
        return null;
    }
    #endregion // StatDecrementation

    #region Orders
    /// <summary>
    /// Sends the shipment event and then records its reward as earned cash.
    /// </summary>
    private void OnShipmentComplete(Shipment shipment)
    {
        // The reward is cast to float so both events carry the same value.
        float amount = (float)shipment.Reward;
        int beerCount = shipment.Amount;
        string eventName = "Shipment Made";

        Dictionary<string, object> data = new Dictionary<string, object>
        {
            {"reward", amount},
            {"amount", beerCount }
        };

       AnalyticsManager.MarkCustomEvent(eventName, data);

        data = new Dictionary<string, object>
        {
            { "reason", "Shipment" }
        };

        CurrencyIncreased(cashStatID, amount, true, data);
    }
    #endregion // Orders

    #region Events
    /// <summary>
    /// The reward goes to the stat the event names and is reported as earned.
    /// </summary>
    private void OnRandomEventRewardGiven(string type, string statId, float amount)
    {
        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "reason", "Random Event Complete"},
            { "type", type }
        };

        CurrencyIncreased(statId, amount, true, data);
    }

    /// <summary>
    /// The event name comes from the caller, so the three skip signals produce differently named
    /// events.
    /// </summary>
    private void OnSkipProcess(string name, SkipTimeMethod method, float cost)
    {
        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "method", method.ToString()}
        };

        // The cost is attached only when time was skipped with caps; other methods report the
        // method alone.
        if(method == SkipTimeMethod.Caps)
        {
            data.Add("cost", cost);
        }
        AnalyticsManager.MarkCustomEvent(name, data);
    }
    #endregion // Events
}
