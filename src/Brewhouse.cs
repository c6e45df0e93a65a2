using JallaDex;
using System;
using UnityEngine;

/// <summary>
/// One brew vessel. It owns a JallaDex flow with an input storage and a brewer processor, and it
/// moves through Empty, Brewing, Maturing, ReadyForBottling and Bottling.
/// </summary>
[System.Serializable]
public class Brewhouse : UnityEngine.ISerializationCallbackReceiver
{
    Flow _flow;
    int _index;
    Recipe _recipe;
    [SerializeField]
    string _recipeId;
    [SerializeField]
    BrewhouseState _state = BrewhouseState.Empty;
    [SerializeField]
    string _flowState;
    Storage _brewInput;
    Processor _brewer;
    [SerializeField]
    float _brewingProgress;
    [SerializeField]
    float _brewRemainingTime;
    BuildingInstance _buildingInstance;

    public Action<Brewhouse, BrewhouseState> sigStateChanged;
    public Action<Brewhouse, float> sigBrewingProgressChanged;
    public Action<Brewhouse, float> sigBrewRemainingTimeChanged;
    public Action<Brewhouse, float, SkipTimeMethod> sigBrewingTimeSkipped;
    public Action<Brewhouse, Prototype> sigPrototypeChanged;
    public Action<Brewhouse, Recipe> sigRecipeChanged;

    public Action<Building> sigBuildingChanged;

    string _brewInputId = "CF_NODE_BREWING_INPUT";
    string _brewerId = "CF_NODE_BREWER";

    public Flow Flow {
        get { return _flow; }
    }

    public int Index {
        get { return _index; }
        set { SetIndex(value); }
    }

    public Recipe Recipe {
        get { return _recipe; }
    }

    public Processor Brewer {
        get { return _brewer; }
    }

    public BrewhouseState State {
        get { return _state; }
    }

    public bool IsBrewing {
        get { return _state == BrewhouseState.Brewing; }
    }

    public float BrewingProgress {
        get { return _brewingProgress; }
    }

    public float BrewRemainingTime {
        get { return _brewRemainingTime; }
    }

    public BuildingInstance BuildingInstance {
        get { return _buildingInstance; }
    }

    public void Clear() {
        SetState(BrewhouseState.Empty);
        SetFlow(null);
        SetRecipe(null);
        // Index -1 detaches the building instance and its change handler.
        SetIndex(-1);
    }

    void SetIndex(int index) {
        if (_buildingInstance != null) {
            _buildingInstance.sigBuildingChanged -= OnBuildingChanged;
        }

        _buildingInstance = null;

        _index = index;
        if (_index >= 0) {
            _buildingInstance = BuildingManager.Instance.GetBuildingInstance(BuildingType.BLD_BREWHOUSE, _index);
            // The handler is removed again at the start of SetIndex, so re-indexing does not stack
            // subscriptions.
            _buildingInstance.sigBuildingChanged += OnBuildingChanged;

            if (_buildingInstance.IsEmpty) {
                _buildingInstance.SetDefaultBuilding();
            }
        }
    }

    public void OnBeforeSerialize() {
        if (_flow != null) {
            // Save JallaDex state
            _flowState = _flow.SaveStateToString();
        }
    }

    public void OnAfterDeserialize() {
        // Restore recipe
        Recipe recipe = null;
        if (!string.IsNullOrEmpty(_recipeId)) {
            recipe = RecipeManager.Instance.FindRecipe(_recipeId);
        }
        SetRecipe(recipe);

        // Restore flow state
        if (_flow != null) {
            // Callbacks are detached during the restore so the packet changes it causes do not run
            // the state logic part-way through.
            DisconnectFlowCallbacks();
            _flow.RestoreStateFromString(_flowState);
            ConnectFlowCallbacks();
        }

        // Restore state - when restoring a saved state that didn't have _state,
        // then just set it to Empty
        if (_state == default(BrewhouseState)) {
            SetState(BrewhouseState.Empty);
        }
        // If brewhouse is serialized (because we saved during tutorial or a bottle event)
        // but the bottler's been destroyed, then move back to ReadyForBottling
        if (_state == BrewhouseState.Bottling) {
            SetState(BrewhouseState.ReadyForBottling);
        }

        // Restore our brewing progress
        // Since JallaDex restores all the state for the bubbling process, we want
        // to simulate by having the Brewhouse update its own progress
        if (_state == BrewhouseState.Brewing) {
            // Delta 0 recomputes the progress from the restored packet without a real change.
            OnBrewingPacketChanged(_brewer, _brewer.GetPacket(0), 0);
        }

        if (sigStateChanged != null) {
            sigStateChanged.Invoke(this, _state);
        }
    }

    public void SetFlow(Flow flow) {
        if (_flow != flow) {
            // Cleanup
            if (_flow != null) {
                DisconnectFlowCallbacks();
                _brewInput = null;
                _brewer = null;
            }

            _flow = flow;

            // Setup
            if (_flow != null) {
                _brewInput = _flow.FindNode<Storage>(_brewInputId);
                _brewer = _flow.FindNode<Processor>(_brewerId);

                ConnectFlowCallbacks();
            }
        }
    }

    void ConnectFlowCallbacks() {
        JallaDexManager.sigUpdateBegin += OnJallaDexUpdate;

        if (_brewInput != null) {
            _brewInput.sigPacketChanged += OnBrewInputPacketChanged;
        }

        if (_brewer != null) {
            _brewer.sigPacketChanged += OnBrewingPacketChanged;
            _brewer.sigRemainingTimeChanged += OnBrewingRemainingTimeChanged;
        }
    }

    void DisconnectFlowCallbacks() {
        JallaDexManager.sigUpdateBegin -= OnJallaDexUpdate;

        if (_brewInput != null) {
            _brewInput.sigPacketChanged -= OnBrewInputPacketChanged;
        }

        if (_brewer != null) {
            _brewer.sigPacketChanged -= OnBrewingPacketChanged;
            _brewer.sigRemainingTimeChanged -= OnBrewingRemainingTimeChanged;
        }
    }

    void OnBuildingChanged(BuildingInstance instance, Building building) {
        // When the building changes during Maturing or ReadyForBottling, brewing restarts so the
        // batch refills to the new capacity.
        if (_state == BrewhouseState.Maturing || _state == BrewhouseState.ReadyForBottling) {
            if (_recipe != null) {
                StartBrewing();
            }
        }

        if (_brewInput != null) {
            _brewInput.Max = GetMaxBrewingStorage();
        }

        if (sigBuildingChanged != null) {
            sigBuildingChanged.Invoke(building);
        }
    }

    public void SetRecipe(Recipe recipe) {
        if (_recipe != recipe) {
            _recipe = recipe;
            _recipeId = (_recipe != null) ? _recipe.Id : null;

            if (sigRecipeChanged != null) {
                sigRecipeChanged.Invoke(this, recipe);
            }
        }
    }

    public double GetMaxBrewingStorage() {
        return _buildingInstance.GetCurrentValueWithUpgrades();
    }

    void OnJallaDexUpdate(float deltaTime) {
        if (_recipe == null) {
            return;
        }

        Packet packet = _brewer.FindOrCreatePacket(_recipe.Id);
        if (packet != null) {
            packet.Max = _brewInput.Max;
        }

        // Update speed that Brewer produces brewPackets
        double performanceScalar = 0d;
        if (IsBrewing) {
            // Rate in litres per second: capacity 100 and TimeToBrew 50 give 2.
            performanceScalar = _buildingInstance.GetCurrentValueWithUpgrades() / _recipe.TimeToBrew;
        }
        // Throughput is set every update, so it stays zero outside Brewing.
        _brewer.Throughput = performanceScalar;
	}

    public void SkipBrewing(float deltaTime, SkipTimeMethod method) {
        // Skipping applies the current rate over deltaTime as a one-off bump, so it only advances
        // while Throughput is nonzero, which means brewing.
        _brewer.ThroughputBump += _brewer.Throughput * deltaTime;

        if (sigBrewingTimeSkipped != null) {
            sigBrewingTimeSkipped.Invoke(this, deltaTime, method);
        }
    }

    public void StartBrewing() {
        if (_recipe == null) {
            Debug.LogError("Brewhouse.StartBrewing - No recipe to brew!");
            return;
        }

        // Clear all nodes
        if (_brewer != null) {
            _brewer.Clear();
        }

        if (_brewInput != null) {
            // Update brewInput's Max value with the max brewing storage, in case the brewery has been upgraded
            _brewInput.Clear();
            _brewInput.Max = GetMaxBrewingStorage();
            Packet iPacket = _brewInput.FindOrCreatePacket(_recipe.Id);
            iPacket.Max = _brewInput.Max;

            // Set amount right away
            iPacket.Amount = _brewInput.Max;
        }

        SetState(BrewhouseState.Brewing);

        // Applies the brewing throughput right away instead of waiting for the next update.
        OnJallaDexUpdate(0);
    }

    public void RemoveRecipe() {
        SetState(BrewhouseState.Empty);
    }

    // JallaDex callbacks
    void OnBrewInputPacketChanged(Node node, Packet packet, double delta) {
    }
    void OnBrewingPacketChanged(Node node, Packet packet, double delta) {
        if (_state != BrewhouseState.Brewing) {
            return;
        }

        float progress = 0f;
        if (packet != null) {
            progress = packet.Progress;
        }
        SetBrewingProgress(progress);

        // If we've filled up our packet, move to ready for bottling
        if (packet.IsFull && _recipe != null) {
            SetState(BrewhouseState.ReadyForBottling);
        }
    }

    void OnBrewingRemainingTimeChanged(float remainingTime) {
        SetBrewRemainingTime(remainingTime);
    }

    // BottlerManager callbacks
    public void SetReadyForBottling() {
        SetState(BrewhouseState.ReadyForBottling);
    }

    public void StartBottling() {
        SetState(BrewhouseState.Bottling);

		// Turning the Brewer off for time being
		this._brewer.Throughput = 0.0;

		// Tell Bottler Manager that it's time to start bottling
		BottlerManager.Instance.StartBottling(this);
        // The handler is added after StartBottling returns, so a brewhouse stopped during that
        // call is not seen by it. It removes itself when it fires.
        BottlerManager.sigBottlingStopped += OnBottlingStopped;
    }

    public void OnBottlingStopped(Brewhouse brewhouse) {
        BottlerManager.sigBottlingStopped -= OnBottlingStopped;

        // Check bottler's brew packet. If there is none there (e.g. the
        //  bottler's been destroyed), then revert back to ReadyForBottling
        //  state
        Packet packet = _brewer.GetPacket(0);
        // Litres left in the brewer mean the batch was interrupted and can be bottled again; an
        // empty brewer means it is finished.
        if (packet != null && packet.Amount > 0d) {
            SetState(BrewhouseState.ReadyForBottling);
        } else {
            RemoveRecipe();
        }
    }

    void SetState(BrewhouseState state) {
        if (_state != state) {
            _state = state;

            // Progress only resets to zero outside the four active states, so a full batch still
            // shows its progress while it waits or is bottled.
            if (_state != BrewhouseState.Brewing &&
               _state != BrewhouseState.Maturing &&
               _state != BrewhouseState.ReadyForBottling &&
               _state != BrewhouseState.Bottling) {
                SetBrewingProgress(0f);
            }

            // Going Empty clears the flow, which throws away any brew that is left.
            if (_state == BrewhouseState.Empty && _flow != null) {
                _flow.Clear();
            }

            if (sigStateChanged != null) {
                sigStateChanged.Invoke(this, _state);
            }
        }

    }

    void SetBrewingProgress(float progress) {
        if (_brewingProgress != progress) {
            _brewingProgress = progress;

            if (sigBrewingProgressChanged != null) {
                sigBrewingProgressChanged.Invoke(this, progress);
            }
        }
    }

    void SetBrewRemainingTime(float brewRemainingTime) {
        if (_brewRemainingTime != brewRemainingTime) {
            _brewRemainingTime = brewRemainingTime;

            if (sigBrewRemainingTimeChanged != null) {
                sigBrewRemainingTimeChanged.Invoke(this, brewRemainingTime);
            }
        }
    }
}
