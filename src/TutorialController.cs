/*
 * Drives the scripted onboarding by listening to screens, managers and tutorial signals and
 * answering with tutorial messages by id. Most steps are one-shot: a handler shows a message,
 * subscribes the next handler and unsubscribes itself, so the brewhouse, warehouse, research,
 * branding and headquarters chains advance only in their nesting order. Custom tutorial events
 * name methods of this class, which are then invoked by name. While an item is active, pushing
 * another screen over the screen it started on hides it and popping back restores it. Building
 * taps reach HandleBuildingObjectHit, which also records the building for later zooming.
 */
using UnityEngine;

public class TutorialController : SingletonBehaviour<TutorialController> {
    /// <summary>
    /// Index of the brewhouse last tapped while a tutorial was active; -1 means none, and
    /// StartBrewhouseTutorial does nothing until it is set.
    /// </summary>
    private int _brewhouseIx = -1;

    /// <summary>
    /// Building from the last tap made during a tutorial, which the brewhouse and research starts
    /// zoom to.
    /// </summary>
    private BuildingObject _lastBuildingObject;
    /// <summary>
    /// Screen whose show and hide signals are watched; set by SetScreen whenever a new non-null
    /// item arrives.
    /// </summary>
    private Screen _screen;
    /// <summary>
    /// Item last reported by TutorialManager, or null when none is active; HandleBuildingObjectHit
    /// treats null as no tutorial.
    /// </summary>
    private TutorialItem _tutorialItem;
    /// <summary>
    /// Item saved when another screen is pushed over _screen, and shown again when that screen pops
    /// back.
    /// </summary>
    private TutorialItem _prevTutorialItem;
    /// <summary>
    /// Duration passed to every PanToObject call in the highlight methods.
    /// </summary>
    private float _cameraPanDuration = 0.2f;
    /// <summary>
    /// Bottle presses counted since the last StartBottlingTutorial; the subscription is permanent,
    /// so presses outside the tutorial count too.
    /// </summary>
    private int _bottleButtonCount = 0;
    /// <summary>
    /// Set by the first fire sale after the first warehouse message shows; while true, each pop
    /// back to the warehouse requests TUTORIAL_WAREHOUSE_003.
    /// </summary>
    private bool _warehouseFireSaleCompleted = false;

    protected override void Awake() {
        base.Awake();

        // Subscribing is left to MainLoad, registered here on the app's main-load signal with the
        // value 10.
        AppManager.sigAppMainLoad.Add(MainLoad, 10);
    }

    /// <summary>
    /// Subscriptions made here are never removed. If Transient returns null for one of the screen
    /// keys, the += on it throws.
    /// </summary>
    private void MainLoad() {
        // Brewery Name
        RenameBreweryScreen.sigBreweryNameChanged += OnBreweryNameChanged;

        // Brewhouse Screen
        Screen brewhouseScreen = Transient.GetObject<Screen>("SCREEN_BREWHOUSE");
        brewhouseScreen.sigShowCompleted += OnBrewhouseScreenShowCompleted;

        // Bottler Screen
        Screen bottlerScreen = Transient.GetObject<Screen>("SCREEN_BOTTLER");
        bottlerScreen.sigShowCompleted += OnBottlerScreenShowCompleted;

        // Warehouse Screen
        Screen warehouseScreen = Transient.GetObject<Screen>("SCREEN_WAREHOUSE");
        warehouseScreen.sigShowCompleted += OnWarehouseScreenShowCompleted;

        // Batch Complete Screen
        Screen batchCompleteScreen = Transient.GetObject<Screen>("SCREEN_BATCH_COMPLETE");
        // The batch-complete screen both hides the tutorial on push and starts the research intro
        // when it hides.
        batchCompleteScreen.sigShowCompleted += OnBatchCompleteScreenShowCompleted;
        batchCompleteScreen.sigHideCompleted += OnBatchCompleteScreenHideCompleted;

        // MainscreenScreen
        MainScreen.Instance.Screen.sigShowCompleted += OnMainScreenShowCompleted;

        // Bottler Manager
        BottlerManager.sigBottleButtonPressed += OnBottleButtonPressed;

        // TutorialManagner
        TutorialManager.sigCustomTutorialEvent += OnCustomTutorialEvent;
        TutorialManager.sigTutorialItemChanged += OnTutorialItemChanged;
    }

    /// <summary>
    /// Moves the show and hide subscriptions from the old screen to the new one, so only one screen
    /// drives OnScreenShow and OnScreenHide; passing the current screen changes nothing and passing
    /// null only unsubscribes.
    /// </summary>
    private void SetScreen(Screen screen) {
        if (_screen != screen) {
            if (_screen != null) {
                _screen.sigShow -= OnScreenShow;
                _screen.sigHide -= OnScreenHide;
            }
            _screen = screen;
            if (_screen != null) {
                _screen.sigShow += OnScreenShow;
                _screen.sigHide += OnScreenHide;
            }
        }
    }

    private void OnScreenShow(Screen screen, ScreenTransition transition) {
        // Only a pop back to the watched screen restores the item saved by OnScreenHide.
        if (transition == ScreenTransition.Pop && _prevTutorialItem != null) {
            TutorialManager.Instance.ShowTutorial(_prevTutorialItem);
        }
    }

    private void OnScreenHide(Screen screen, ScreenTransition transition) {
        // A push means another screen now covers the watched one, so the current item is
        // remembered and the message hidden.
        if (transition == ScreenTransition.Push) {
            _prevTutorialItem = _tutorialItem;
            TutorialManager.Instance.Hide();
        }
    }

    // API

    private void OnCustomTutorialEvent(string id) {
        // The id must equal a method name on this class; Invoke schedules that method instead of
        // calling it inside the event. ShowRenameBrewery, StartBottlingTutorial, the Highlight
        // methods and the Start tutorial methods have no direct caller here and are run this way.
        Invoke(id, 0f);
    }

    private void OnTutorialItemChanged(TutorialItem tutorialItem) {
        // Repeated reports of the same item are ignored, so the screen and saved item change only
        // on a real change.
        if (_tutorialItem != tutorialItem) {
            _tutorialItem = tutorialItem;
            if (_tutorialItem != null) {
                // The screen on top when the item starts becomes the one whose push and pop
                // suspend and restore it.
                SetScreen(ScreenManager.Instance.Screen);
                // A new item discards any suspended one, so a later pop cannot bring the old item
                // back.
                _prevTutorialItem = null;
                // Publishes the first prototype's current recipe under the ONBOARDING_BAR_RECIPE
                // key in Transient.
                JallaDex.Recipe recipe = RecipeManager.Instance.Prototypes[0].CurrentRecipe;
                Transient.SetObject("ONBOARDING_BAR_RECIPE", recipe);
                Debug.Log("TUTORIAL -> " + _tutorialItem.Id);
            } else {
                // Clearing the item keeps the current screen subscription until the next non-null
                // item replaces it.
                Debug.Log("TUTORIAL -> NULL");
            }
        }
    }

    // Brewery Name

    private void ShowRenameBrewery() {
        RenameBreweryScreen.Instance.Show();
    }

    /// <summary>
    /// Any brewery rename requests OUT_OF_BEER_001, whether or not a tutorial is active.
    /// </summary>
    private void OnBreweryNameChanged(string name) {
        // Out of beer (build distributer)
        TutorialManager.Instance.ShowTutorialById("OUT_OF_BEER_001");
    }

    // Tutorial BLD_BREWHOUSE

    private void OnBrewhouseStateChanged(Brewhouse brewhouse, BrewhouseState state) {
        // The brewhouse argument is not compared, so the first brewhouse of any index to reach
        // ReadyForBottling ends the wait; removing the handler makes the message requested once.
        if (state == BrewhouseState.ReadyForBottling) {
            BrewhouseManager.sigBrewhouseStateChanged -= OnBrewhouseStateChanged;
            // The 0.01 second delay moves the message out of the state-change callback.
            Invoke("OnBrewhouseBrewed", 0.01f);
        }
    }

    private void OnBrewhouseBrewed() {
        TutorialManager.Instance.ShowTutorialById("TUTORIAL_BREWHOUSE_BREWED_001");
    }

    // Tutorial Buildings

    /// If a message is shown, the method returns false to indicate that the hit is not yet handled.
    public bool HandleBuildingObjectHit(BuildingObject buildingObject) {
        // Can't handle when there's no tutorial
        if (_tutorialItem == null) {
            // Returning true lets the caller handle the hit normally.
            return true;
        }

        // Cache last building object that was "hit"
        _lastBuildingObject = buildingObject;

        // Check if there's a tutorial item for this building, e.g. TUTORIAL_BLD_BREWHOUSE
        BuildingType buildingType = buildingObject.type;
        // Example: BLD_DISTRIBUTOR gives item id TUTORIAL_BLD_DISTRIBUTOR and Transient key
        // BLD_DISTRIBUTOR, the same key HighlightHQ sets.
        string tutorialItemId = "TUTORIAL_" + buildingType.ToString();
        string transientKey = buildingType.ToString();

        // Some additional checks
        if (buildingType == BuildingType.BLD_BREWHOUSE) {
            BrewhouseModel model = buildingObject.GetComponent<BrewhouseModel>();
            // The index is kept even when the method returns early below, for
            // StartBrewhouseTutorial to use.
            _brewhouseIx = model.Index;
            BrewhouseObject brewhouseObject = TownController.Instance.GetBrewhouseObject(_brewhouseIx);
            // A level-0 brewhouse returns false without storing the transform or requesting any
            // message.
            if (brewhouseObject != null && brewhouseObject.level == 0) {
                return false;
            }
        }

        // Store the building's Transform via Transient, under the corresponding key.
        Transient.SetObject(transientKey, buildingObject.transform);

        // Show the tutorial item, with the given id which is built from the building type.
        // I.e. {building_type: "BLD_BREWHOUSE"} -> "TUTORIAL_BLD_BREWHOUSE"
        bool shown = TutorialManager.Instance.ShowTutorialById(tutorialItemId);

        // Return false if the tutorial item has been shown, meaning the hit is not yet
        // handled.
        return (shown == false);
    }

    private void OnMainScreenShowCompleted(Screen screen, ScreenTransition transition) {
    }

    // BREWHOUSE

    private void OnBrewhouseScreenShowCompleted(Screen screen, ScreenTransition transition) {
        // Only a push shows the first message; coming back by pop does not.
        if (transition == ScreenTransition.Push) {
            // Show the first Brewhouse tutorial message
            bool shown = TutorialManager.Instance.ShowTutorialById("TUTORIAL_BREWHOUSE_001");

            // Pick up the state change for the Brewhouse that is being tutorialized
            if (shown) {
                // The state watch starts only when the message actually showed.
                BrewhouseManager.sigBrewhouseStateChanged += OnBrewhouseStateChanged;
            }
        }
    }

    // BOTTLER

    private void OnBottlerScreenShowCompleted(Screen screen, ScreenTransition transition) {
        // Only a push onto the bottler requests TUTORIAL_BOTTLER_001.
        if (transition == ScreenTransition.Push) {
            TutorialManager.Instance.ShowTutorialById("TUTORIAL_BOTTLER_001");
        }
    }

    // WAREHOUSE

    private void OnWarehouseScreenShowCompleted(Screen screen, ScreenTransition transition) {
        if (transition == ScreenTransition.Push) {
            bool shown = TutorialManager.Instance.ShowTutorialById("TUTORIAL_WAREHOUSE_001");
            // The 15 bottles of the first prototype's current recipe and the fire-sale watch both
            // depend on the first message having shown.
            if (shown) {
                // Add bottles to warehouse
                JallaDex.Recipe recipe = RecipeManager.Instance.Prototypes[0].GetCurrentRecipe();
                WarehouseManager.Instance.AddBottles(recipe, 15);

                // Pick up the fire sale
                WarehouseManager.sigFireSale += OnFireSale;
                // Reset here so a sale made before this message does not count.
                _warehouseFireSaleCompleted = false;
            }
        }

        // A pop back with the flag set requests the sales-tax message; the flag stays true
        // afterwards.
        if (transition == ScreenTransition.Pop && _warehouseFireSaleCompleted) {
            // Sales tax
            TutorialManager.Instance.ShowTutorialById("TUTORIAL_WAREHOUSE_003");
        }
    }

    private void OnFireSale(JallaDex.Recipe recipe, int amount, double salePrice) {
        // One-shot: the first fire sale of any recipe or amount sets the flag and unsubscribes.
        WarehouseManager.sigFireSale -= OnFireSale;
        _warehouseFireSaleCompleted = true;
    }

    // DISTRIBUTION

    private void OnDistributionScreenShowCompleted(Screen screen, ScreenTransition transition) {
        if (transition == ScreenTransition.Push) {
            TutorialManager.Instance.ShowTutorialById("TUTORIAL_DISTRIBUTION_001");
        }
    }

    // BOTTLING

    private void StartBottlingTutorial() {
        // Restarts the count so the 10 and 35 thresholds are measured from this point.
        _bottleButtonCount = 0;
        TutorialManager.Instance.ShowTutorialById("TUTORIAL_BOTTLER_SINGLE_TAP");
    }

    private void OnBottleButtonPressed() {
        _bottleButtonCount++;
        // Exact matches fire once each: press 10 requests the multi-tap message, press 35 the wait
        // message, and presses 11 to 34 or past 35 request nothing.
        if (_bottleButtonCount == 10) {
            TutorialManager.Instance.ShowTutorialById("TUTORIAL_BOTTLER_MULTI_TAP");
        } else if (_bottleButtonCount == 35) {
            TutorialManager.Instance.ShowTutorialById("TUTORIAL_BOTTLER_WAIT_FOR_FINISH");
        }
    }

    private void OnBatchCompleteScreenShowCompleted(Screen screen, ScreenTransition transition) {
        if (transition == ScreenTransition.Push) {
            // The tutorial is hidden while the batch-complete screen is pushed on top.
            TutorialManager.Instance.Hide();
        }
    }

    private void OnBatchCompleteScreenHideCompleted(Screen screen, ScreenTransition transition) {
        // Runs on every hide of the batch-complete screen, whatever the transition.
        TutorialManager.Instance.ShowTutorialById("TUTORIAL_RESEARCH_INTRO_001");
    }

    // HIGHLIGHTS

    private void HighlightBrewhouse() {
        BrewhouseObject brewhouseObject = TownController.Instance.GetBrewhouseObject(0);
        // Brewhouse 0 is stored under BLD_BREWHOUSE, the key HandleBuildingObjectHit sets for a
        // tapped brewhouse, before the highlight message is requested.
        Transient.SetObject("BLD_BREWHOUSE", brewhouseObject.gameObject.transform);
        TutorialManager.Instance.ShowTutorialById("TUTORIAL_HIGHLIGHT_BREWHOUSE");
        TownController.Instance.townCamera.PanToObject(brewhouseObject.gameObject, _cameraPanDuration);
    }

    private void HighlightResearch() {
        BuildingObject buildingObject = TownController.Instance.ResearchBuilding;
        // Each highlight method stores its building's transform, requests the message, then pans
        // the town camera to the building.
        Transient.SetObject("BLD_RESEARCH", buildingObject.transform);
        TutorialManager.Instance.ShowTutorialById("TUTORIAL_HIGHLIGHT_RESEARCH");
        TownController.Instance.townCamera.PanToObject(buildingObject.gameObject, _cameraPanDuration);
    }

    private void HighlightHQ() {
        BuildingObject buildingObject = TownController.Instance.DistributionBuilding;
        Transient.SetObject("BLD_DISTRIBUTOR", buildingObject.transform);
        TutorialManager.Instance.ShowTutorialById("TUTORIAL_HIGHLIGHT_HQ");
        TownController.Instance.townCamera.PanToObject(buildingObject.gameObject, _cameraPanDuration);

        // To upgrade HQ
        Screen screen = HeadquartersScreen.Instance.Screen;
        // These handlers stay subscribed until a pop hides the headquarters screen.
        screen.sigShowCompleted += OnHeadquartersScreenShowCompleted;
        screen.sigHideCompleted += OnHeadquartersScreenHideCompleted;

        // Don't need anymore bottles, distribution pay cost is satisfied
        double bottlesSold = DistributionManager.Instance.TotalBottlesSold;
        double limitCost = BuildingManager.Instance.GetBuilding(BuildingType.BLD_DISTRIBUTOR, 1).Cost;
        // Raises the sold total to exactly the cost of distributor level 1 when short: cost 500
        // and sold 320 give delta 180 and a new total of 500; a total at or above the cost is left
        // alone.
        double delta = limitCost - bottlesSold;
        if (delta > 0) {
            DistributionManager.Instance.SetTotalBottlesSold(bottlesSold + delta);
        }
    }

    private void StartBrewhouseTutorial() {
        // Needs a brewhouse index from an earlier tutorial tap; with -1 or an index with no
        // brewhouse nothing happens.
        if (_brewhouseIx >= 0) {
            Brewhouse brewhouse = BrewhouseManager.Instance.GetBrewhouseByIndex(_brewhouseIx);
            if (brewhouse != null) {
                if (_lastBuildingObject != null) {
                    _lastBuildingObject.ZoomToBuilding();
                }

                // Push brewhouse screen on ScreenManager        
                BrewhouseScreen.Instance.ShowWithBrewhouse(brewhouse);

                // Empty brewhouse
                brewhouse.RemoveRecipe();

                // Set default recipe to the brewhouse
                JallaDex.Recipe recipe = RecipeManager.Instance.Prototypes[0].GetCurrentRecipe();
                brewhouse.SetRecipe(recipe);
            }
        }
    }

    // Research

    private void StartResearchTutorial() {
        if (_lastBuildingObject != null) {
            _lastBuildingObject.ZoomToBuilding();
        }

        Screen screen = ResearchScreen.Instance.Screen;
        // The handler removes itself after the first completed show. Research is stopped below so
        // that the player's next start produces the Researching state the tutorial waits for.
        // It is added before the push, as a screen without a show animation completes in it.
        screen.sigShowCompleted += OnResearchScreenShowCompleted;
        ScreenManager.Instance.Push(screen);

        // Stop any research
        ResearchManager.Instance.StopResearch();
    }

    private void OnResearchScreenShowCompleted(Screen screen, ScreenTransition transition) {
        // Removing itself first makes the research message and the state watch happen once per
        // StartResearchTutorial.
        screen.sigShowCompleted -= OnResearchScreenShowCompleted;
        TutorialManager.Instance.ShowTutorialById("TUTORIAL_RESEARCH_001");

        // Pick up when research is done
        ResearchManager.sigStateChanged += OnResearchStateChanged;
    }

    private void OnResearchStateChanged(ResearchState state) {
        if (state == ResearchState.Researching) {
            // The delayed call keeps the message out of the state-change callback; other states
            // leave the handler waiting.
            Invoke("OnResearchStarted", 0.01f);

            ResearchManager.sigStateChanged -= OnResearchStateChanged;
            // The next step waits for the research-complete screen rather than for another state.
            ResearchCompleteScreen.Instance.Screen.sigShowCompleted += OnResearchCompleteScreenShow;
        }
    }

    private void OnResearchCompleteScreenShow(Screen screen, ScreenTransition transition) {
        // One-shot; the finished step is delayed by 0.01 seconds like the others.
        ResearchCompleteScreen.Instance.Screen.sigShowCompleted -= OnResearchCompleteScreenShow;
        Invoke("OnResearchFinished", 0.01f);
    }

    private void OnResearchStarted() {
        TutorialManager.Instance.ShowTutorialById("TUTORIAL_RESEARCH_RESEARCHING_001");
        // The speed-up message appears the first time the skip-time screen shows after research
        // started.
        SkipTimeScreen.Instance.Screen.sigShowCompleted += OnSkipTimeScreenShowCompleted;
    }

    private void OnSkipTimeScreenShowCompleted(Screen screen, ScreenTransition transition) {
        SkipTimeScreen.Instance.Screen.sigShowCompleted -= OnSkipTimeScreenShowCompleted;
        TutorialManager.Instance.ShowTutorialById("TUTORIAL_RESEARCH_SPEEDUP_001");
    }

    private void OnResearchFinished() {
        TutorialManager.Instance.ShowTutorialById("TUTORIAL_RESEARCH_COMPLETE_002");

        // Bottler designer
        Screen screen = Transient.GetObject<Screen>("SCREEN_DESIGNER");
        // The branding message waits for the designer screen found under SCREEN_DESIGNER.
        screen.sigShowCompleted += OnBottlerDesignerShowCompleted;
    }

    private void OnBottlerDesignerShowCompleted(Screen screen, ScreenTransition transition) {
        screen.sigShowCompleted -= OnBottlerDesignerShowCompleted;

        TutorialManager.Instance.ShowTutorialById("TUTORIAL_RESEARCH_BRANDING_001");

        // Recipe updalted screen
        Screen recipeUpdatedScreen = Transient.GetObject<Screen>("SCREEN_RECIPE_UPGRADED");
        // Chains the upgrade intro to the recipe-upgraded screen hiding.
        recipeUpdatedScreen.sigHideCompleted += OnRecipeUpdatedScreenHideCompleted;
    }

    private void OnRecipeUpdatedScreenHideCompleted(Screen screen, ScreenTransition transition) {
        // Only a pop ends this step; other hide transitions keep the handler subscribed.
        if (transition == ScreenTransition.Pop) {
            screen.sigHideCompleted -= OnRecipeUpdatedScreenHideCompleted;

            TutorialManager.Instance.ShowTutorialById("TUTORIAL_UPGRADE_INTRO_001");
        }
    }

    // Complete the tutorial

    private void OnHeadquartersScreenShowCompleted(Screen screen, ScreenTransition transition) {
        // A push opens the headquarters step; any other completed show, such as returning after a
        // covering screen pops, pops the headquarters screen itself, which then reaches
        // OnHeadquartersScreenHideCompleted.
        if (transition == ScreenTransition.Push) {
            // Complete intro
            TutorialManager.Instance.ShowTutorialById("TUTORIAL_UPGRADE_HQ_001");
        } else {
            // Upgrade completed, dismiss screen
            ScreenManager.Instance.Pop(screen);
        }
    }

    private void OnHeadquartersScreenHideCompleted(Screen screen, ScreenTransition transition) {
        if (transition == ScreenTransition.Pop) {
            // Unsubscribing both handlers makes completion happen once; the completion flag is set
            // before the final message is requested.
            screen.sigShowCompleted -= OnHeadquartersScreenShowCompleted;
            screen.sigHideCompleted -= OnHeadquartersScreenHideCompleted;

            BreweryManager.Instance.SetTutorialCompleted();

            // Tutorial completed
            TutorialManager.Instance.ShowTutorialById("TUTORIAL_COMPLETE_001");
        }
    }
}
