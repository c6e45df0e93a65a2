/*
 * Drives the flow. While active it runs on AppManager's fixed tick and fires sigUpdateBegin,
 * sigUpdate and sigUpdateEnd in that order, so every registered node resets before any node
 * resolves. It becomes active once the app reports main ready, and pause events counted in
 * _pauseEventCount turn it off until all are popped.
 */
using System;
using System.Collections.Generic;

public class JallaDexManager : SingletonBehaviour<JallaDexManager>
{
    bool _active;
    int _pauseEventCount;

    public static Action<JallaDexManager> sigFlowInitialised;
    public static Action<float> sigUpdateBegin;
    public static Action<float> sigUpdate;
    public static Action<float> sigUpdateEnd;

    /// <summary>
    /// Static, so the list is shared across the process rather than held by the singleton instance.
    /// </summary>
    static List<JallaDex.Node> _nodes = new List<JallaDex.Node>();

    public bool Active {
        get { return _active; }
        set { SetActive(value); }
    }

    public static void RegisterNodes(List<JallaDex.Node> nodes)
    {
        for (int i = 0; i < nodes.Count; ++i)
        {
            RegisterNode(nodes[i]);
        }
    }

    public static void UnregisterNodes(List<JallaDex.Node> nodes)
    {
        for (int i = 0; i < nodes.Count; ++i)
        {
            UnregisterNode(nodes[i]);
        }
    }

    public static void RegisterNode(JallaDex.Node node)
    {
        _nodes.Add(node);
        node.OnRegistered();
    }

    public static void UnregisterNode(JallaDex.Node node)
    {
        _nodes.Remove(node);
        node.OnUnregistered();
    }

    protected override void Awake()
    {
        base.Awake();

        AppManager.sigAppMainLoad.Add(OnMainLoad, 0);
        AppManager.sigAppMainReady += OnMainReady;
    }

    void OnMainLoad()
    {
        sigFlowInitialised?.Invoke(this);
    }

    void OnMainReady()
    {
        SetActive(true);
    }

    void SetActive(bool active)
    {
        // Unsubscribes before switching and subscribes after, so Tick is attached at most once.
        if (_active != active)
        {
            if (_active)
            {
                AppManager.sigFixedTick -= Tick;
            }
            _active = active;
            if (_active)
            {
                AppManager.sigFixedTick += Tick;
            }
        }
    }

    /// <summary>
    /// Any push leaves the count at 1 or more, so it always deactivates.
    /// </summary>
    public void PushPauseEvent()
    {
        ++_pauseEventCount;
        SetActive(_pauseEventCount == 0);
    }

    /// <summary>
    /// Pops at 0 are ignored. Pauses nest, so two pushes need two pops before SetActive(true).
    /// </summary>
    public void PopPauseEvent()
    {
        if (_pauseEventCount > 0)
        {
            --_pauseEventCount;
            SetActive(_pauseEventCount == 0);
        }
    }

    public void Tick(float deltaTime)
    {
        sigUpdateBegin?.Invoke(deltaTime);
        sigUpdate?.Invoke(deltaTime);
        sigUpdateEnd?.Invoke(deltaTime);
    }
}
