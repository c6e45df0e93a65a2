/*
 * Builds and animates a town scene that mirrors the state of the game's buildings, brewhouses,
 * vehicles and characters. Awake adds four helper managers to this object, and Start wires them to
 * scene transforms. Start then calls SetUpTown at once in a test scene, or waits for the app-ready
 * signal before subscribing to game signals and calling it. SetUpTown destroys and re-instantiates
 * every building from prefabs, rebuilds the brewhouse list, and only then sets up characters and
 * vehicles, which read that list. Later game signals swap single buildings through
 * UpgradeBrewhouse or UpgradeBuilding, which drop the new model in with RevealParticleEffect and
 * raise this class's static signals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Edelweiss.Coroutine;
using JallaDex;
using UnityEngine.UI;

public class TownController : SingletonBehaviour<TownController> {

    // Scene references.
    [Space(30)]
    [Header("***** SCENE REFERENCES *****")]
    [Header("// BITS //")]
    public TownCamera townCamera;
    [Header("// HOLDERS //")]
    public Transform particlesHolder;
    /// <summary>
    /// Parent for the bottles created by BottlesManager; handed over in Start.
    /// </summary>
    public Transform bottlesHolder;
    public Transform sportsFieldHolder;
    [Header("// BUILDINGS //")]
    public Transform researchHolder;
    /// <summary>
    /// One holder per brewhouse plot, indexed by plot number; test setup fills eight of them, so at
    /// least eight are needed there.
    /// </summary>
    public Transform[] brewhouseHolders;
    public Transform bottlerHolder;
    public Transform distributionHolder;
    public Transform warehouseHolder;
    public Transform pubHolder;
    public Transform boatHolder;
    [Header("// CHARACTERS //")]
    public Transform pubCharactersHolder;
    public Transform offScreenCharacterTargetsHolder;
    public Transform brewhouseCharacterTargets;
    /// <summary>
    /// Character destinations near plots, passed together with the shuffled brewhouse targets to
    /// CharactersManager.
    /// </summary>
    public Transform[] plotCharacterTargets;
    [Header("// VEHICLES //")]
    public Transform bottlerVehicle;
    public Transform distributionVehiclesHolder;
    public Transform randomVehiclesHolder;
    public Transform offScreenVehicleTargetsHolder;
    public Transform bottlerVehicleTarget;
    public Transform warehouseVehicleTarget;
    public Transform tunnelVehicleTarget;
    public Transform southWestTownVehicleTarget;
    /// <summary>
    /// Its children line up with brewhouse plots: child i is the parking spot for plot i, used both
    /// for initial setup and when a plot is first built.
    /// </summary>
    public Transform brewhouseVehicleTargets;
    public Transform[] plotVehicleTargets;
    /// <summary>
    /// Each child becomes one distribution parking target in SetUpVehicles.
    /// </summary>
    public Transform distribtionParkingTargets;
    public Transform distribtionPlotTargets;
    [Header("// DRONE //")]
    public Transform drone;
    public Transform droneBoxHolder;

    // Prefab references.
    [Space(30)]
    [Header("***** PREFAB REFERENCES *****")]
    [Header("// PREFABS //")]
    public GameObject bottlerProjectilePrefab;
    public GameObject droneBoxPrefab;
    public GameObject car1Prefab;
    public GameObject car2Prefab;
    public GameObject car3Prefab;
    public GameObject car4Prefab;
    public GameObject car5Prefab;
    public GameObject limoPrefab;
    public GameObject maleCharacterPrefab;
    public GameObject femaleCharacterPrefab;
    public GameObject bottlePrefab;
    /// <summary>
    /// Indexed by pub level in AddBoat; a level past the end keeps the current boat, and a null
    /// entry leaves no boat.
    /// </summary>
    public GameObject[] boatPrefabs;

    // Testing.
    [Space(30)]
    [Header("***** TESTING ONLY, DON'T TOUCH! *****")]
    [Space(10)]
    public bool useCollisionTestingVehicles;
    public GameObject[] vehiclesCollisionTesting;
    public Transform[] targetsCollisionTesting;
    public bool useDistributionTestingVehicles;
    public GameObject[] vehiclesDistributionTesting;

    public Texture blankLabel;

    // Variables.
    [Space(10)]
    [Header("***** VARIABLES *****")]
    [Space(10)]
    public int minRandomVehicles = 3;
    public int maxRandomVehicles = 18;
    /// <summary>
    /// Minimum and maximum pub characters, scaled by pub-level progress rather than overall
    /// progress.
    /// </summary>
    public int minPubCharacters = 3;
    public int maxPubCharacters = 18;

    /// <summary>
    /// Progress used in place of the real overall progress when SetUpTown runs in testing mode.
    /// </summary>
    private float __testingGameProgress = 1.0f;

    // Properties.
    public BuildingObject ResearchBuilding { get { return __research.GetComponent<BuildingObject>(); } }
    public BuildingObject PubBuilding { get { return __pub.GetComponent<BuildingObject>(); } }
    public BuildingObject DistributionBuilding { get { return __distribution.GetComponent<BuildingObject>(); } }

    // MARK: Private functions

    bool IsInTestScene()
    {
        // Any scene not named "Main" or "Start" counts as a test scene, which switches on local
        // testing and immediate setup.
        return SceneManager.GetActiveScene().name != "Main" && SceneManager.GetActiveScene().name != "Start";
    }

    /// <summary>
    /// The managers are added here so that they exist before Start assigns their fields.
    /// </summary>
    protected override void Awake() {
        base.Awake();

        if (IsInTestScene())
        {
            // Caps the frame rate only in test scenes; the real scenes leave it unchanged.
            Application.targetFrameRate = 60;
        }

        __bottlesManager = gameObject.AddComponent<BottlesManager>();
        __charactersManager = gameObject.AddComponent<CharactersManager>();
        __vehiclesManager = gameObject.AddComponent<VehiclesManager>();
		__distributionVehiclesManager = gameObject.AddComponent<DistributionVehiclesManager>();
	}
	
	/// <summary>
	/// The drone and projectile must be ready before SetUpTown runs, because SetUpTown repositions
	/// the drone.
	/// </summary>
	public void Start () {

        __drone = drone.GetComponent<DroneObject>();
        AddBottlerProjectile ();
        
        InputController.SetAllowAppInteraction(true);
        InputController.SetAllowSceneInteraction(true);
        InputController.SetAllowTappingInteraction(true);
        InputController.SetAllowSwiping(true);

        __charactersManager.randomCharactersHolder = pubCharactersHolder;
        // Copies the holder's children into an array in hierarchy order so the manager can pick
        // off-screen destinations.
        Transform[] chars = new Transform[offScreenCharacterTargetsHolder.childCount];
        for(int i=0; i< chars.Length; i++){
            chars[i] = offScreenCharacterTargetsHolder.GetChild(i);
        }
        __charactersManager.offscreenTargets = chars;

        __vehiclesManager.randomVehiclesHolder = randomVehiclesHolder;
        __vehiclesManager.bottlerVehicle = bottlerVehicle;
        __vehiclesManager.bottlerTarget = bottlerVehicleTarget;
        __vehiclesManager.warehouseTarget = warehouseVehicleTarget;
        __vehiclesManager.tunnelTarget = tunnelVehicleTarget;
        __vehiclesManager.southWestTownTarget = southWestTownVehicleTarget;
        // The same off-screen vehicle array is shared by both vehicle managers below.
        Transform[] vehs = new Transform[offScreenVehicleTargetsHolder.childCount];
        for(int i=0; i< vehs.Length; i++){
            vehs[i] = offScreenVehicleTargetsHolder.GetChild(i);
        }
		__vehiclesManager.offscreenTargets = vehs;
		__distributionVehiclesManager.vehiclesHolder = distributionVehiclesHolder;
		__distributionVehiclesManager.offscreenTargets = vehs;

        __bottlesManager.bottlesHolder = bottlesHolder;
        __bottlesManager.bottlerVehicleReference = __vehiclesManager.bottlerVehicleObject;

        // Test scenes build the town straight away; otherwise setup waits for sigAppMainReady so
        // that the game data read by SetUpTown exists.
        if (IsInTestScene())
        {
            SetUpTown();
        }
        else
        {
            AppManager.sigAppMainReady += OnLoadingComplete;
        }
    }

    public void OnEnable() {

    }

    /// <summary>
    /// Per-frame work: camera, bottles, characters and input; vehicle movement runs in FixedUpdate
    /// instead.
    /// </summary>
    public void Update() {

        // iTween updates.
        townCamera.OnUpdate();

        // JallaDex updates.
        __bottlesManager.OnUpdate();
        __charactersManager.OnUpdate();

        InputController.OnUpdate ();

    }

    /// <summary>
    /// Physics-step work for bottles and both vehicle managers, so their movement keeps to the
    /// fixed timestep.
    /// </summary>
    public void FixedUpdate() {

        __bottlesManager.OnFixedUpdate();

        // Update vehicles position.
        __vehiclesManager.OnFixedUpdate();
        __distributionVehiclesManager.OnFixedUpdate();

    }

    /// <summary>
    /// Runs once: it unsubscribes itself first, then subscribes to every game signal this class
    /// handles and builds the town.
    /// </summary>
    void OnLoadingComplete()
    {
        AppManager.sigAppMainReady -= OnLoadingComplete;

        // Reset signals take a priority and are added with HIGH priority, while the other signals
        // are plain C# event subscriptions.
        PersistenceManager.sigResetState.Add(OnResetState, Priority.HIGH);
        BreweryManager.sigResetBrewery.Add(OnResetState, Priority.HIGH);
        BreweryStatsHelper.sigOverallProgressChanged += OnOverallProgressChanged;
        MainScreen.sigMainScreenShow += OnShowMainScreen;
        MainScreen.sigMainScreenHide += OnHideMainScreen;
        ResearchManager.sigResearchProgressChanged += OnResearchProgressChanged;
        BrewhouseManager.sigBrewhouseCreated += OnBrewhouseCreated;
        BottlerManager.sigBottlingStarted += OnBottlingStarted;
        BottlerManager.sigBottlesSpawned += OnBottlesSpawned;
        BuildingManager.sigBuildingChanged += OnBuildingChanged;

        ShipmentManager.sigShipmentStarted += OnDistributionShipmentStarted;
        ShipmentManager.sigShipmentHeadingHome += OnDistributionShipmentHeadingHome;
        ShipmentManager.sigShipmentCompleted += OnDistributionShipmentCompleted;

        SetUpTown();
    }

    /// <summary>
    /// A full state or brewery reset rebuilds every building, character and vehicle from the
    /// current game data.
    /// </summary>
    void OnResetState()
    {
        // They could only be missing if something has gone very wrong as had to play the game first to get here.
        // There is now a possibility you've gone through in the background though.
        SetUpTown();
    }

    /// <summary>
    /// Pub level is zero-based, so adding one gives the fraction of levels reached; for example
    /// level 2 of 5 levels gives 3 / 5 = 0.6. _maxPubLevel is a float, so the division is not
    /// truncated.
    /// </summary>
    void OnPubLevelChanged(int pubLevel)
    {
        float progress = (pubLevel + 1) / _maxPubLevel;
        __charactersManager.CheckAddRandomCharacter(progress, minPubCharacters, maxPubCharacters);
        Debug.Log("Progress: "+progress + "|| level = " + pubLevel + " || maxLevel: " + _maxPubLevel);
    }

    /// <summary>
    /// Each overall progress change lets VehiclesManager decide whether to add a random vehicle
    /// within the min/max range.
    /// </summary>
    void OnOverallProgressChanged(float progress)
    {
		__vehiclesManager.CheckAddRandomVehicle (progress, minRandomVehicles, maxRandomVehicles);
    }

    /// <summary>
    /// Showing the main screen gives back scene taps and swipes and passes false to the camera's
    /// SetZoomIn.
    /// </summary>
    void OnShowMainScreen()
    {
        InputController.SetAllowSceneInteraction(true);
        InputController.SetAllowSwiping(true);
        townCamera.SetZoomIn(false);
    }

    /// <summary>
    /// While another screen covers the town, scene taps and swipes are turned off so gestures don't
    /// reach the town.
    /// </summary>
    void OnHideMainScreen()
    {
        InputController.SetAllowSceneInteraction(false);
        InputController.SetAllowSwiping(false);
    }

    /// <summary>
    /// Throttles to one recorded update per second: calls within 1 s of the last accepted one
    /// return early, and an accepted call only stores the time.
    /// </summary>
    void OnResearchProgressChanged(float researchProgress)
    {
        if (Mathf.Abs(Time.time - __previousResearchProgressTime) < 1.0f) { return; }
        __previousResearchProgressTime = Time.time;
    }

	/// <summary>
	/// New brewhouses get the same state subscription that SetUpBrewhouses gives existing ones, and
	/// then their model is replaced.
	/// </summary>
	void OnBrewhouseCreated(Brewhouse brewhouse)
    {
        brewhouse.sigStateChanged += OnBrewhouseStateChanged;

        BuildingInstance brewhouseBuildingInstance = brewhouse.BuildingInstance;
        UpgradeBrewhouse(brewhouseBuildingInstance);
	}

    /// <summary>
    /// No rotation values are given, so the tween only serves as a 0.3-second delay before the
    /// projectile is fired from the brewhouse.
    /// </summary>
    void OnBottlingStarted(Brewhouse brewhouse)
    {
        iTween.RotateTo(gameObject, iTween.Hash(
            "time", 0.3f,
            "oncomplete", (Action<object>)((object newVal) => {
                FireBottlerProjectile(brewhouse);
            })
        ));
    }

    /// <summary>
    /// The bottle count is capped at four in NewBottle.
    /// </summary>
    void OnBottlesSpawned(JallaDex.Recipe recipe, int numOfBottles)
    {
        NewBottle(recipe, numOfBottles);
    }

	/// <summary>
	/// A seller change both feeds pub-level progress to the characters and, through the switch
	/// below, swaps the pub model.
	/// </summary>
	void OnBuildingChanged(BuildingInstance buildingInstance, Building building)
    {
        // If the pub has been upgraded there is a good chance the pub scene is loaded and visited.
        // Spawn the extra characters here (only once actually per session probably)
        if (buildingInstance != null && buildingInstance.BuildingType == BuildingType.BLD_SELLER)
        {
            OnPubLevelChanged(building.Index);
        }

		// A vehicle with building index -1 is being sold; stamping the time makes the check
		// further down return before any vehicle change.
		if (buildingInstance.BuildingType == BuildingType.BLD_VEHICLE && buildingInstance.BuildingIndex == -1) {
			// This is a vehicle being sold.
			__previousVehicleResetTime = Time.time;
		}

		int buildingIndex = buildingInstance.BuildingIndex;
        if (buildingInstance.BuildingType == BuildingType.BLD_BREWHOUSE) {

            UpgradeBrewhouse(buildingInstance);

        } else {

            // moveCamera is passed as the doUpgradeEffect argument, so it decides whether the
            // reveal animation plays.
            bool moveCamera = true;
            switch (buildingInstance.BuildingType) {
                case BuildingType.BLD_RESEARCH:
                    UpgradeBuilding(__research, "research", buildingIndex, buildingInstance.Building.Prefab, moveCamera);
                    break;
                case BuildingType.BLD_BOTTLER:
                    UpgradeBuilding(__bottler, "bottler", buildingIndex, buildingInstance.Building.Prefab, moveCamera);
                    break;
                case BuildingType.BLD_DISTRIBUTOR:
                    UpgradeBuilding(__distribution, "distribution", buildingIndex, buildingInstance.Building.Prefab, moveCamera);
                    break;
                case BuildingType.BLD_WAREHOUSE:
                    UpgradeBuilding(__warehouse, "warehouse", buildingIndex, buildingInstance.Building.Prefab, moveCamera);
                    break;
                case BuildingType.BLD_SELLER:
                    UpgradeBuilding(__pub, "pub", buildingIndex, buildingInstance.Building.Prefab, moveCamera);
                    break;
            }
        }

        // Wait a second for the gameProgress to be updated.
        float timeDif = Mathf.Abs (Time.time - __previousVehicleResetTime);
		// Right after a sale the difference is 0, so the sold vehicle is not rebuilt; any event
		// within 0.5 s of a sale also stops here, after its building upgrade has already been
		// applied.
		if (timeDif < 0.5f) {
			return;
		}

        // Only vehicle buildings reach the distribution manager, with their slot as the vehicle
        // id.
        if (buildingInstance.BuildingType == BuildingType.BLD_VEHICLE) {
            DistributionVehicleChange(buildingInstance.SlotIx, buildingIndex, buildingInstance.Building.Prefab);
        }
    }

    /// <summary>
    /// __brewHouses is kept sorted by plot id, so brewhouse.Index addresses its entry directly. The
    /// passed state is ignored in favour of brewhouse.State.
    /// </summary>
    void OnBrewhouseStateChanged(Brewhouse brewhouse, BrewhouseState brewhouseState)
    {
        // Full is cleared first so that only ReadyForBottling leaves it set; Brewing bounces the
        // model, and every other state stops the bounce.
        __brewHouses[brewhouse.Index].gameObject.GetComponent<BuildingObject>().SetFull(false);

        if (brewhouse.State == BrewhouseState.Brewing) {
            __brewHouses[brewhouse.Index].gameObject.GetComponent<BuildingObject>().SetBouncing(true);
        } else {
            __brewHouses[brewhouse.Index].gameObject.GetComponent<BuildingObject>().SetBouncing(false);
            if (brewhouse.State == BrewhouseState.ReadyForBottling) {
                __brewHouses[brewhouse.Index].gameObject.GetComponent<BuildingObject>().SetFull(true);
            }
        }
    }

    /// <summary>
    /// The shipment's vehicle slot is the id the distribution manager uses to send that vehicle
    /// away; a shipment without a vehicle is ignored.
    /// </summary>
    void OnDistributionShipmentStarted(Shipment shipment)
    {
        BuildingInstance vehicle = shipment.Vehicle;
        if (vehicle != null) {
            DistributionVehicleLeave(vehicle.SlotIx);
        }

    }
    /// <summary>
    /// A returning shipment starts its vehicle's return by slot; a null vehicle is skipped.
    /// </summary>
    void OnDistributionShipmentHeadingHome(Shipment shipment)
    {
        BuildingInstance vehicle = shipment.Vehicle;
        if (vehicle != null)
        {
            DistributionVehicleReturn(vehicle.SlotIx);
        }

    }
    void OnDistributionShipmentCompleted(Shipment shipment)
    {
        BuildingInstance vehicle = shipment.Vehicle;
        if (vehicle != null) {
        }

    }

    public void ToggleCameraBlur(bool on)
    {
        townCamera.ToggleBlur(on);
    }

	/// <summary>
	/// Calls to this method are left out of the build unless ENABLE_LOGS is defined.
	/// </summary>
	[System.Diagnostics.Conditional ("ENABLE_LOGS")]
	public void DebugLog(string copy, object parameter1 = null, object parameter2 = null, int importance = 2) {
		// importance 1, 2 and 3 pick brown, magenta and green; for example the default 2 gives
		// magenta. importance must stay at most 3, while 0 or below logs without colour.
		string[] colours = { "brown", "magenta", "green" };
        string s = "";

        // parameter2 is only printed when parameter1 is also present.
        if (parameter1 == null) {
            s = ": : : : :\t" + copy + "\n";
        } else if (parameter2 == null) {
            s = ": : : : :\t" + copy + "\t:\t" + parameter1 + "\n";
        } else {
            s = ": : : : :\t" + copy + "\t:\t" + parameter1 + "\t:\t" + parameter2 + "\n";
        }

        if (importance > 0) {
            string color = colours[importance - 1];
            Debug.Log("<color=" + color+">" + s +"</color>");
        } else {
            Debug.Log(s);
        }
    }

    public void MoveCamera(Vector3 position)
    {
        townCamera.JumpTo(position);
    }

    /// <summary>
    /// Called when the projectile fired by FireBottlerProjectile arrives, to bounce the current
    /// bottler model.
    /// </summary>
    public void ProjectileLanded() {
        __bottler.GetComponent<BuildingObject>().Bounce(false, false, true);
    }

    public void DistributionVehicleReturn() {
    }


    public void BottlerVehicleLeave() {
        __vehiclesManager.BottlerVehicleLeave();
    }

    public void DroneStart() {
        __drone.EnterTown();
    }

    /// <summary>
    /// Spawns a box where the drone was hit, parents it under droneBoxHolder and raises
    /// sigDronePressed with that position.
    /// </summary>
    public void DroneHit(Vector3 pos, Quaternion rot) {
        GameObject newDroneBox = Instantiate(droneBoxPrefab, pos, rot);
        newDroneBox.transform.SetParent(droneBoxHolder);
        
        if (sigDronePressed != null) { sigDronePressed(pos); }
    }

    public void DroneBoxLanded(Vector3 pos) {
        if (sigDroneBoxLanded != null) { sigDroneBoxLanded(pos); }
    }

    public void DroneFinished() {
        if (sigDroneFinished != null) { sigDroneFinished(); }
    }

    public void LimoStart() {
        __vehiclesManager.StartLimo();
    }

    public void LimoHit(Vector3 pos) {
        if (sigLimoPressed != null) { sigLimoPressed(pos); }
    }

    public void LimoFinished() {
        if (sigLimoFinished != null) { sigLimoFinished(); }
    }

    /// <summary>
    /// The sports field holder must carry a SportsFieldObject component.
    /// </summary>
    public void ChangeSportsFieldType(SportsFieldType type) {
        SportsFieldObject sportsField = sportsFieldHolder.GetComponent<SportsFieldObject>();
        sportsField.ToggleFieldType(type);
    }

    /// <summary>
    /// Dispatches debug UI buttons by GameObject name; each check is independent, and an unknown
    /// name does nothing.
    /// </summary>
    public void TestingButtonPress(GameObject button) {
        if (button.name == "Button-bottle") {
            // Asks for one more bottle than the bottler level; NewBottle caps the count at four.
            NewBottle(null, __bottlesManager.bottlerLevel + 1);
        }
        if (button.name == "Button-bottler-vehicle") {
            BottlerVehicleLeave();
        }
        if (button.name == "Button-bottler-loading") {
            __bottlesManager.LoadingAnimation();
        }
        if (button.name == "Button-distribution-pub" || button.name == "Button-distribution-world") {
            // -1 is passed as the vehicle id for both distribution test buttons.
            DistributionVehicleLeave(-1);
        }
        if (button.name == "Button-add-vehicle") {
            __vehiclesManager.AddRandomVehicle();
        }
        if (button.name == "Button-add-character") {
            __charactersManager.AddRandomCharacter();
        }
        if (button.name == "Button-drone") {
            DroneStart();
        }
        if (button.name == "Button-limo") {
            LimoStart();
        }
    }

    /// <summary>
    /// Static signals raised by this class; each is checked for null before invoking, so having no
    /// listeners is allowed.
    /// </summary>
    public static Action<Vector3> sigDronePressed;
    public static Action<Vector3> sigDroneBoxLanded;
    public static Action sigDroneFinished;
    public static Action<Vector3> sigLimoPressed;
    public static Action sigLimoFinished;
    /// <summary>
    /// Raised with the building's name and new level before the old model is destroyed.
    /// </summary>
    public static Action<string, int> sigBuildingUpgraded;
    /// <summary>
    /// Raised with the game's brewhouse list, "Brewhouse" plus plot number, and the new level.
    /// </summary>
    public static Action<List<Brewhouse>, string, int> sigBrewHouseUpgraded;

    /// <summary>
    /// Rebuilt by SetUpTown and kept sorted by id, so that entry i belongs to plot i; several
    /// methods index it by plot.
    /// </summary>
    List<BrewhouseObject> __brewHouses;
    /// <summary>
    /// Current instantiated building models; UpgradeBuilding tells buildings apart by comparing
    /// against these references.
    /// </summary>
    GameObject __bottler;
    GameObject __distribution;
    GameObject __warehouse;
    GameObject __pub;
    GameObject __research;
    GameObject __boat;

    DroneObject __drone;

    BottlesManager __bottlesManager;
    CharactersManager __charactersManager;
    VehiclesManager __vehiclesManager;
	DistributionVehiclesManager __distributionVehiclesManager;

	ProjectileObject __bottlerProjectile;

    /// <summary>
    /// Time of the last vehicle sale, used to skip vehicle changes for 0.5 s afterwards.
    /// </summary>
    float __previousVehicleResetTime;
    float __previousResearchProgressTime;

    /// <summary>
    /// Floats so that the pub progress division gives a fraction rather than integer division.
    /// </summary>
    float _currentPubLevel;
    float _maxPubLevel;

    /// <summary>
    /// Matches on plot id rather than list position; List.Find returns null when no entry has that
    /// id.
    /// </summary>
    public BrewhouseObject GetBrewhouseObject(int brewhouseIx) {
        return __brewHouses.Find(x => x.id == brewhouseIx);
    }

    /// <summary>
    /// Destroy is deferred until the end of the frame, so old and new models briefly exist
    /// together. The order matters: buildings and the brewhouse list must exist before
    /// SetUpCharacters and SetUpVehicles read them.
    /// </summary>
    void SetUpTown() {

        // Clear the old ones down.
        foreach (Transform child in researchHolder) {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < brewhouseHolders.Length; i++) {
            foreach (Transform child in brewhouseHolders[i]) {
                Destroy(child.gameObject);
            }
        }

        foreach (Transform child in bottlerHolder) {
            Destroy(child.gameObject);
        }

        foreach (Transform child in distributionHolder) {
            Destroy(child.gameObject);
        }

        foreach (Transform child in warehouseHolder) {
            Destroy(child.gameObject);
        }

        foreach (Transform child in pubHolder) {
            Destroy(child.gameObject);
        }

        // Clean up the other elements.
        __bottlesManager.Reset(true);
        __charactersManager.Reset();
        __vehiclesManager.Reset();
		__distributionVehiclesManager.Reset ();
		// The drone is parked off screen on every rebuild.
		__drone.PositionOffScreenLeft ();

        // Set up the brewhouses.
        __brewHouses = new List<BrewhouseObject>();

        // KEEP THIS HERE! This is how we control testing.
        int testingBuildingLevels = 0; // 1 is brand new town, 2 is half way through upgraded town.

        if (IsInTestScene()) {
            // A value of 2 makes every building use level index 1 (2 - 1) from BuildingManager's
            // definitions instead of saved game data.
            testingBuildingLevels = 2;
        }

        bool localTesting = testingBuildingLevels != 0;
        if (localTesting) {

            SetUpBrewhouses(localTesting);

            AddResearch(testingBuildingLevels - 1, SingletonBehaviour<BuildingManager>.Instance.GetBuilding(BuildingType.BLD_RESEARCH, testingBuildingLevels - 1).Prefab);
            AddBottler(testingBuildingLevels - 1, SingletonBehaviour<BuildingManager>.Instance.GetBuilding(BuildingType.BLD_BOTTLER, testingBuildingLevels - 1).Prefab);
            AddDistribution(testingBuildingLevels - 1, SingletonBehaviour<BuildingManager>.Instance.GetBuilding(BuildingType.BLD_DISTRIBUTOR, testingBuildingLevels - 1).Prefab);
            AddWarehouse(testingBuildingLevels - 1, SingletonBehaviour<BuildingManager>.Instance.GetBuilding(BuildingType.BLD_WAREHOUSE, testingBuildingLevels - 1).Prefab);
            AddPub(testingBuildingLevels - 1, SingletonBehaviour<BuildingManager>.Instance.GetBuilding(BuildingType.BLD_SELLER, testingBuildingLevels - 1).Prefab);
        } else {

            SetUpBrewhouses(localTesting);

            // Get buildings and their levels.
            int buildingLevel = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_RESEARCH, 0).BuildingIndex;
            AddResearch(buildingLevel, SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_RESEARCH, 0).Building.Prefab);

            buildingLevel = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_BOTTLER, 0).BuildingIndex;
            AddBottler(buildingLevel, SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_BOTTLER, 0).Building.Prefab);

            buildingLevel = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_DISTRIBUTOR, 0).BuildingIndex;
            AddDistribution(buildingLevel, SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_DISTRIBUTOR, 0).Building.Prefab);

            buildingLevel = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_WAREHOUSE, 0).BuildingIndex;
            AddWarehouse(buildingLevel, SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_WAREHOUSE, 0).Building.Prefab);

            buildingLevel = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_SELLER, 0).BuildingIndex;
            AddPub(buildingLevel, SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_SELLER, 0).Building.Prefab);
            // The boat is added only from real game data, using the pub's level; testing mode
            // creates no boat.
            AddBoat(buildingLevel);
        }

        // Set up the game progress...
        float gameProgress = __testingGameProgress; // Set the testing progress.
        if (!localTesting) {
            gameProgress = SingletonBehaviour<BreweryStatsHelper>.Instance.OverallProgress; // Use the real game progress
        }

        // Characters scale by pub level; for example, pub level 0 with 4 levels gives (0 + 1) / 4
        // = 0.25.
        _currentPubLevel = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_SELLER, 0).BuildingIndex;
        _maxPubLevel = SingletonBehaviour<BuildingManager>.Instance.GetBuildingLevels(BuildingType.BLD_SELLER);

        SetUpCharacters((_currentPubLevel + 1) / _maxPubLevel);
        Debug.Log("Progress: " + (_currentPubLevel + 1) / _maxPubLevel + "|| level = " + _currentPubLevel + " || maxLevel: " + _maxPubLevel);

        // Vehicles scale by overall game progress, or by __testingGameProgress when testing.
        SetUpVehicles(gameProgress, localTesting, testingBuildingLevels);
    }

    // Brewhouse setup.
    void SetUpBrewhouses(bool localTesting) {

        // KEEP THIS HERE! This is how we control testing.
        if (localTesting) {
            // Brewhouse Testing.
            int[] testingLevels = new int[] { 0, 1, 2, 3, 4, 5, 0, 1 };

            for (int i = 0; i < testingLevels.Length; i++) {
                AddBrewhouse(testingLevels[i], i, SingletonBehaviour<BuildingManager>.Instance.GetBuilding(BuildingType.BLD_BREWHOUSE, testingLevels[i]).Prefab);
            }
            
        } else {

            // Plots are added in order 0, 1, 2 and so on, so the list starts out already sorted by
            // id.
            for (int i = 0; i < SingletonBehaviour<BrewhouseManager>.Instance.Brewhouses.Count; i++) {
                int buildingLevel = 0; // Start at level 0.
                Brewhouse brewhouse = SingletonBehaviour<BrewhouseManager>.Instance.Brewhouses[i];
                // A null brewhouse still gets a level-0 model on its plot, but no state
                // subscription.
                if (brewhouse != null) {
                    brewhouse.sigStateChanged += OnBrewhouseStateChanged;
                    buildingLevel = brewhouse.BuildingInstance.BuildingIndex;
                }

                Building building = SingletonBehaviour<BuildingManager>.Instance.GetBuilding(BuildingType.BLD_BREWHOUSE, buildingLevel);
                AddBrewhouse(buildingLevel, i, building.Prefab);

                if (brewhouse != null) {
                    // Replays the current state through the handler so that bouncing or full
                    // visuals match a brewhouse that was already busy.
                    if (brewhouse.State == BrewhouseState.Brewing || brewhouse.State == BrewhouseState.ReadyForBottling) {
                        OnBrewhouseStateChanged(brewhouse, brewhouse.State);
                    }
                }
            }
        }


        // With no argument, materials are refreshed for every brewhouse.
        UpdateBrewhouseMaterials();
    }

    /// <summary>
    /// The prefab must carry a BrewhouseModel component; instantiating with worldPositionStays
    /// false places it by the holder's transform.
    /// </summary>
    GameObject AddBrewhouse(int level, int plotNum, GameObject prefab = null) {
        GameObject brewhouse = Instantiate(prefab, brewhouseHolders[plotNum], false);
        BrewhouseModel brewhouseModel = brewhouse.GetComponent<BrewhouseModel>();
        brewhouseModel.Index = plotNum;

        __brewHouses.Add(new BrewhouseObject(plotNum, level, brewhouse));

        return brewhouse;
    }

    void AddResearch(int level, GameObject prefab = null) {
        GameObject research = Instantiate(prefab, researchHolder, false);

        __research = research;
    }

    void AddBottler(int level, GameObject prefab = null) {
        GameObject bottler = Instantiate(prefab, bottlerHolder, false);

        __bottler = bottler;

        __bottlesManager.SetUpBottler(__bottler.transform, level);
    }

    void AddDistribution(int level, GameObject prefab = null) {
        GameObject distribution = Instantiate(prefab, distributionHolder, false);

        __distribution = distribution;
    }

    void AddWarehouse(int level, GameObject prefab = null) {
        GameObject warehouse = Instantiate(prefab, warehouseHolder, false);

        __warehouse = warehouse;
    }

    void AddPub(int level, GameObject prefab = null) {
        GameObject pub = Instantiate(prefab, pubHolder, false);

        __pub = pub;
    }
    /// <summary>
    /// didUpgrade is true only for a pub upgrade, and only then does the reveal animation play; the
    /// initial setup places the boat silently.
    /// </summary>
    void AddBoat(int level, bool didUpgrade = false)
    {
        // A level past the end of boatPrefabs returns before destroying anything, so the previous
        // boat stays.
        if (level >= boatPrefabs.Length)
        {
            return;
        }
        if(__boat != null)
        {
            Destroy(__boat);
        }
        
        GameObject boatPrefab = boatPrefabs[level];
        // A null entry returns after the old boat was destroyed, leaving the level without a boat.
        if (boatPrefab == null)
        {
            return;
        }
        
        GameObject boat = Instantiate(boatPrefab, boatHolder, false);

        __boat = boat;
        
        if (!didUpgrade)
        {
            return;
        }

        GameObject revealParticleEffect = transform.Find("Objects/Particles/BoatReveal").gameObject;
        RevealParticleEffect(__boat, revealParticleEffect, true, false, false);

    }

    /// <summary>
    /// Takes child i of the holder for each built plot (level above 0), then shuffles them; for
    /// example, levels {0, 1, 2} give children 1 and 2 in random order.
    /// </summary>
    List<Transform> AvailableBrewHouseTargets(Transform brewhouseTargetsHolder)
    {
        List<Transform> targets = new List<Transform>();

        for (int i = 0; i < __brewHouses.Count; i++)
        {
            if (__brewHouses[i].level > 0)
            {
                targets.Add(brewhouseTargetsHolder.GetChild(i));
            } else
            {
            }
        }

        CommonToolsNonGeneric.ShuffleList<Transform>(targets);

        return targets;
    }

    /// <summary>
    /// Replaces one plot's model. The new model is appended, and the sort at the end restores the
    /// id order that other lookups rely on.
    /// </summary>
    void UpgradeBrewhouse(BuildingInstance buildingInstance)
    {
        int plotNum = buildingInstance.SlotIx;
        int buildingLevel = buildingInstance.BuildingIndex;
        GameObject prefab = buildingInstance.Building.Prefab;
        
        // With this false, the zoom block below does not run.
        bool useCameraEffect = false;
        for (int i = 0; i < __brewHouses.Count; i++){
            if(__brewHouses[i].id == plotNum) {

                // Focus on the building being upgraded/unlocked.
                if (useCameraEffect)
                {
                    BuildingObject building = __brewHouses[i].gameObject.GetComponent<BuildingObject>();
                    if (building != null) {
                        building.ZoomToBuilding();
                    }
                }

                // Kill it.
                Destroy(__brewHouses[i].gameObject);
                __brewHouses.RemoveAt(i);

                // Add it back in.
                GameObject brewhouse = AddBrewhouse(buildingLevel, i, prefab);

                // The effect names are one-based, so plot 0 uses "Brewhouse1Reveal".
                GameObject revealParticleEffect = transform.Find("Objects/Particles/Brewhouse" + (plotNum + 1) + "Reveal").gameObject;
                RevealParticleEffect(brewhouse, revealParticleEffect);

                if (sigBrewHouseUpgraded != null) {
                    sigBrewHouseUpgraded(SingletonBehaviour<BrewhouseManager>.Instance.Brewhouses, "Brewhouse"+ plotNum, buildingLevel);
                }

                break;
            }
        }

        // Add a parking space for each plot for delivery.
        if (buildingLevel == 1) {
            __vehiclesManager.AddTownParkingSpace(brewhouseVehicleTargets.GetChild(plotNum));
		}

        // Sort the brewhouse building array so we can work it out when we need it, luckily we don't need to change any models (tick).
        __brewHouses.Sort (delegate (BrewhouseObject bhmA, BrewhouseObject bhmB) { return bhmA.id.CompareTo(bhmB.id); });

        UpdateBrewhouseMaterials(plotNum);
    }

    /// <summary>
    /// Raises the signal, destroys the old model and rebuilds it through the matching Add method.
    /// Destroy is deferred, so the reference comparisons below still match the old object.
    /// </summary>
    void UpgradeBuilding(GameObject oldBuilding, string buildingName, int newLevel, GameObject prefab, bool doUpgradeEffect = true) {

        if (sigBuildingUpgraded != null) {
            sigBuildingUpgraded(buildingName, newLevel);
        }

        Destroy(oldBuilding);

        GameObject newBuilding = null;
        // The bottler effect is the default; each other branch replaces it with its own effect.
        GameObject revealParticleEffect = transform.Find("Objects/Particles/BottlerReveal").gameObject;
        if (oldBuilding == __bottler) {
            // Bottler.
            __bottlesManager.Reset(false);
            AddBottler(newLevel, prefab);
            newBuilding = __bottler;

        } else { 

            if (oldBuilding == __research) {

                // Research.
                AddResearch(newLevel, prefab);
                newBuilding = __research;
                revealParticleEffect = transform.Find("Objects/Particles/ResearchReveal").gameObject;

            }

            if(oldBuilding == __distribution) {

                // Distribution.
                AddDistribution(newLevel, prefab);
                newBuilding = __distribution;
                revealParticleEffect = transform.Find("Objects/Particles/DistributionReveal").gameObject;

                // Add Distribution vehicle objects.
                __distributionVehiclesManager.SetParkingSpaces(__distribution.GetComponent<BuildingObject>().garages);

            }

            if (oldBuilding == __warehouse) {

                // Warehouse.
                AddWarehouse(newLevel, prefab);
                newBuilding = __warehouse;
                revealParticleEffect = transform.Find("Objects/Particles/WarehouseReveal").gameObject;

            }

            if (oldBuilding == __pub) {

                // Pub.
                AddPub(newLevel, prefab);
                // A pub upgrade also replaces the boat for the new level, with its reveal.
                AddBoat(newLevel, true);
                newBuilding = __pub;
                revealParticleEffect = transform.Find("Objects/Particles/PubReveal").gameObject;

                // Sort out the characters sent off screen.
                __charactersManager.pubTarget = __pub.transform.Find("character_target_pos");
                __charactersManager.SendRandomCharactersOffscreen();

            }
        }

        // Do upgrade effect.
        if (doUpgradeEffect) {
            RevealParticleEffect(newBuilding, revealParticleEffect);
        }

    }

    /// <summary>
    /// -1 refreshes every brewhouse; any other value refreshes only the entry with that plot id and
    /// stops.
    /// </summary>
    void UpdateBrewhouseMaterials(int plotNum = -1)
    {
        for (int i = 0; i < __brewHouses.Count; i++)
        {
            if (plotNum == -1)
            {
                __brewHouses[i].gameObject.GetComponent<BuildingObject>().UpdateMaterial(__brewHouses[i].id);
            }
            else if (__brewHouses[i].id == plotNum)
            {
                __brewHouses[i].gameObject.GetComponent<BuildingObject>().UpdateMaterial(__brewHouses[i].id); // Pass through the depot level, not the brewhouse level.
                break;
            }
        }
    }

    /// <summary>
    /// iTween.Stop cancels tweens still running on the gate, so a repeated call restarts the cycle.
    /// The gate opens to -90 on z over 2 s and, after a 5 s delay, rotates back to 0 over another 2
    /// s.
    /// </summary>
    void OpenDistributionGate() {

        GameObject gate = __distribution.transform.Find("plot/entrance_gate").gameObject;
        iTween.Stop(gate);

        float inTime = 2.0f;
        float delay = 5.0f;

        iTween.RotateTo(gate, iTween.Hash(
            "z", -90f,
            "time", inTime,
            "oncomplete", (Action<object>)((object newVal) => {
            })
        ));

        iTween.RotateTo(gate, iTween.Hash(
            "z", 0f,
            "time", inTime,
            "delay", delay,
            "oncomplete", (Action<object>)((object newVal) => {

            })
        ));
    }

    /// <summary>
    /// Needs __pub and the brewhouse list already built, because the targets come from them.
    /// </summary>
    void SetUpCharacters(float gameProgressPercent) {

        List<Transform> availableBrewHousePositions = AvailableBrewHouseTargets(brewhouseCharacterTargets);

        __charactersManager.pubTarget = __pub.transform.Find("character_target_pos");
        __charactersManager.SetTownTargetSpots(availableBrewHousePositions.ToArray(), plotCharacterTargets);
        __charactersManager.SetUpRandomCharacters(gameProgressPercent, minPubCharacters, maxPubCharacters);
        __charactersManager.StartMovingRandomCharacters();

    }

    /// <summary>
    /// Sets up random vehicles with plot parking, then distribution vehicles with the current
    /// depot's garages; in testing it also starts the drone, if active, and the limo cycles.
    /// </summary>
    void SetUpVehicles(float gameProgressPercent, bool localTesting, int localTestingLevel) {

        // ****** PLOT TARGETS (OTHER THAN CENTRAL BOTTLER PLOT) *******

        List<Transform> availableBrewHouseTargets = AvailableBrewHouseTargets(brewhouseVehicleTargets);
        __vehiclesManager.SetTownParkingSpaces(availableBrewHouseTargets.ToArray(), plotVehicleTargets);
        __vehiclesManager.SetUpRandomVehicles(gameProgressPercent, useCollisionTestingVehicles, useDistributionTestingVehicles, vehiclesCollisionTesting, vehiclesDistributionTesting, minRandomVehicles, maxRandomVehicles);
        __vehiclesManager.SetUpLimo();

        // ****** DISTRIBUTION TARGETS *******

        Transform[] dispParkingTargets = new Transform[distribtionParkingTargets.childCount];
        for (int i = 0; i < dispParkingTargets.Length; i++) {
            dispParkingTargets[i] = distribtionParkingTargets.GetChild(i);
        }

        __vehiclesManager.StartMovingRandomVehicles(targetsCollisionTesting, useCollisionTestingVehicles);

        // ****** DISTRIBUTION VEHICLES *******

        __distributionVehiclesManager.SetPlotTargets(distribtionPlotTargets, dispParkingTargets);
        __distributionVehiclesManager.SetParkingSpaces(__distribution.GetComponent<BuildingObject>().garages);
        __distributionVehiclesManager.SetUpVehicles();

        if (localTesting) {

            if (__drone.gameObject.activeInHierarchy) {
                __drone.StartCycle();
            }

            __vehiclesManager.StartLimoCycle();

        }

    }

    /// <summary>
    /// The distribution manager swaps the vehicle in the given slot; ShowVehicleTransition runs
    /// only when revealNewVehicle is true.
    /// </summary>
    void DistributionVehicleChange(int vehicleSlot, int vehicleLevel, GameObject prefab, bool moveCamera = false) {
        DistributionVehicle vehicle = __distributionVehiclesManager.VehicleChange(vehicleSlot, vehicleLevel, prefab);

        bool revealNewVehicle = false;
        if (revealNewVehicle) {
            ShowVehicleTransition(vehicle);
        }
    }

    /// <summary>
    /// Returns early when there is no vehicle or its object is missing.
    /// </summary>
    void ShowVehicleTransition(DistributionVehicle vehicle) {
        if (vehicle == null || vehicle.gameObject == null) {
            return;
        }
        GameObject vehicleObject = vehicle.gameObject;

        GameObject revealParticleEffect = transform.Find("Objects/Particles/VehicleReveal").gameObject;
        // The tween only waits out the reveal's returned duration before telling the manager the
        // vehicle has been revealed.
        float totalTime = RevealParticleEffect(vehicleObject, revealParticleEffect, true, true, true);
        iTween.RotateBy(vehicleObject, iTween.Hash(
            "time", totalTime,
            "oncomplete", (Action<object>)((object newVal) => {
                __distributionVehiclesManager.VehicleRevealed(vehicleObject);
            })
        ));
    }

    void DistributionVehicleLeave(int vehicleID = -1) {

        __distributionVehiclesManager.VehicleLeave(vehicleID);

    }
    void DistributionVehicleReturn(int vehicleID) {

        __distributionVehiclesManager.VehicleStartReturn(vehicleID);

    }

    /// <summary>
    /// Caps the count at four; for example, a request for 6 bottles adds 4.
    /// </summary>
    void NewBottle(Recipe recipe = null, int numOfBottles = 1) {

        numOfBottles = Mathf.Min(numOfBottles, 4);
        __bottlesManager.AddBottles(recipe, numOfBottles);
    }

    /// <summary>
    /// Creates one projectile at the prefab's own position and rotation; each later firing reuses
    /// it.
    /// </summary>
    void AddBottlerProjectile() {
        GameObject bottlerProjectile = Instantiate(bottlerProjectilePrefab, bottlerProjectilePrefab.transform.position, bottlerProjectilePrefab.transform.rotation);
        bottlerProjectile.transform.SetParent(particlesHolder);
        __bottlerProjectile = bottlerProjectile.GetComponent<ProjectileObject>();
    }

    /// <summary>
    /// Colours the projectile with the brew's recipe when there is one, then fires from the
    /// brewhouse's plot to the bottler's landing point.
    /// </summary>
    void FireBottlerProjectile(Brewhouse brewhouse) {

        if (brewhouse.Recipe != null) {
            BottleRenderer projectileRecipe = __bottlerProjectile.transform.GetComponent<BottleRenderer>();
            projectileRecipe.SetRecipe(brewhouse.Recipe);
        }

        Vector3 from = __brewHouses[brewhouse.Index].gameObject.transform.position;
        Vector3 to = __bottler.GetComponent<BuildingObject>().GetProjectilePos();

        __bottlerProjectile.Fire(from, to);

        // Invoke looks up the method by name, so this string must match FocusBottler.
        Invoke("FocusBottler", 1.0f);
    }

    void FocusBottler() {
        BuildingObject building = __bottler.GetComponent<BuildingObject>();

        if (building != null) {
            building.ZoomToBuilding();
        }
    }

    /// <summary>
    /// Lifts the model 40 units (25 when bouncing) and hides it at scale zero. After a 0.5 s delay
    /// it drops back to its original position and regains its scale. The particle effect is
    /// switched on near the end of the fall and off three seconds later.
    /// </summary>
    float RevealParticleEffect(GameObject newBuilding, GameObject revealParticleEffect, bool shakeCamera = true, bool positionEffect = false, bool bounce = false) {

        // Add particle effect reveal...

        Vector3 finalPos = new Vector3(newBuilding.transform.position.x, newBuilding.transform.position.y + 40, newBuilding.transform.position.z);
        if (bounce) {
            finalPos = new Vector3(newBuilding.transform.position.x, newBuilding.transform.position.y + 25f, newBuilding.transform.position.z);
        }
        Vector3 originalPos = newBuilding.transform.position;
        newBuilding.transform.position = finalPos;

        float fallTime = 0.3f;
        float delay = 0.5f;

        Vector3 buildingScale = newBuilding.transform.localScale;
        newBuilding.transform.localScale = Vector3.zero;

        // Only when asked is the effect moved to the object's resting position; otherwise it plays
        // where it sits in the scene.
        if (positionEffect) {
            revealParticleEffect.transform.position = originalPos;
        }

        revealParticleEffect.SetActive(false);

        if (!bounce) {
            iTween.MoveTo(newBuilding, iTween.Hash(
                    "position", originalPos,
                    "time", fallTime,
                    "delay", delay,
                    "easeType", iTween.EaseType.easeInQuad,
                    "onstart", (Action<object>)((object newVal) => {
                        newBuilding.transform.localScale = buildingScale;
                    })
                )
            );

            // Used as a timer: particles appear at 0.5 + 0.3 × 0.9 = 0.77 s, just before the 0.8 s
            // landing.
            iTween.RotateTo(newBuilding, iTween.Hash(
                "time", delay + (fallTime * 0.9f),
                "oncomplete", (Action<object>)((object newVal) => {
                    revealParticleEffect.SetActive(true);
                })
            ));
        } else {

            // Bouncing triples the fall to 0.3 × 2.5 = 0.75 s, so the object lands at 1.25 s.
            fallTime *= 2.5f;

            iTween.MoveTo(newBuilding, iTween.Hash(
                    "position", originalPos,
                    "time", fallTime,
                    "delay", delay,
                    "easeType", iTween.EaseType.easeOutBounce,
                    "onstart", (Action<object>)((object newVal) => {
                        newBuilding.transform.localScale = buildingScale;
                    }),
                    "oncomplete", (Action<object>)((object newVal) => {

                    })
                )
            );

            // The particles start at 0.5 + 0.75 × 0.4 = 0.8 s, during the first bounce.
            iTween.RotateTo(newBuilding, iTween.Hash(
                "time", delay + (fallTime * 0.4f),
                "oncomplete", (Action<object>)((object newVal) => {
                    revealParticleEffect.SetActive(true);
                })
            ));
        }


        // Turns the particles off 3 s after landing: at 3.8 s normally and 4.25 s when bouncing.
        iTween.RotateTo(revealParticleEffect, iTween.Hash(
            "delay", fallTime + delay + 3.0f,
            "oncomplete", (Action<object>)((object newVal) => {
                revealParticleEffect.SetActive(false);
            })
        ));


        // Returns the landing time, 0.8 s normally or 1.25 s when bouncing, so callers can wait
        // for the reveal to finish.
        return fallTime + delay;
    }

}
