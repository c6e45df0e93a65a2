/*
 * Base for nodes in a pull-based flow of packet amounts. Each manager tick fires OnUpdateBegin on
 * every registered node, which clears the resolved flag and all proxies. It then fires Tick, which
 * calls ResolveOutput: a node resolves each upstream node it links to, collects their out proxies
 * as its own in proxies, and lets the subclass fill its out proxies. The _resolved flag makes each
 * node resolve once per tick, however many downstream nodes ask. Packets are pooled and owned by
 * the node, amount changes are reported through OnPacketAmountChanged and sigPacketChanged, and
 * whole-node state is saved and restored with JsonUtility.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace JallaDex
{
    public abstract class Node : MonoBehaviour, ITransientLinkProvider
    {
        [SerializeField] string _id;
        bool _registered;
        bool _resolved;
        bool _updating;
        [SerializeField] bool _hasInput;        // Did we successfully receive input from our inputs last tick?
        [SerializeField] bool _disabled;

        [Header("Debug")]
        [SerializeField] protected bool _debug;

        protected Pool<Packet> _packetPool;
        protected Pool<PacketProxy> _proxyPool;

        /// <summary>
        /// Packets owned by this node; subclasses expose them downstream as out proxies.
        /// </summary>
        [SerializeField] protected List<Packet> _packets = new List<Packet>();

        [SerializeField] protected List<InputLink> _inputLinks = new List<InputLink>();

        /// <summary>
        /// In proxies are rebuilt each tick from upstream out proxies and are not owned here, so
        /// they are dropped without pooling. Out proxies come from this node's pool and are
        /// returned to it when cleared.
        /// </summary>
        [Header("Runtime")]
        [SerializeField] protected List<PacketProxy> _inProxies = new List<PacketProxy>();
        [SerializeField] protected List<PacketProxy> _outProxies = new List<PacketProxy>();

        public Action<Node, Packet, double> sigPacketChanged;

        string _initStateData;

        protected abstract void UpdateOutProxies(float timeDelta);

        public string Id => _id;

        public List<Packet> Packets => _packets;

        [TransientLinkField]
        public int PacketCount => _packets.Count;     

        public List<PacketProxy> OutProxies => _outProxies;

        public bool Resolved => _resolved;

        public bool IsUpdating => _updating;

        [TransientLinkField]
        public bool HasInput {
            get { return _hasInput; }
            set { TransientLink.Set(this, "HasInput", ref _hasInput, value); }
        }

        [TransientLinkField]
        public bool Disabled {
            get { return _disabled; }
            set { TransientLink.Set(this, "Disabled", ref _disabled, value); }
        }

        /// <summary>
        /// Pools are built before Init runs. A false Init leaves the component disabled, and the
        /// state serialized right after Init is what Serialize restores on Clear.
        /// </summary>
        void Awake()
        {
            _inProxies.Clear();
            _outProxies.Clear();

            _packetPool = new Pool<Packet>(true);
            _packetPool.ClearFunc = (packet) => packet.Clear();

            _proxyPool = new Pool<PacketProxy>(true);
            _proxyPool.ClearFunc = (proxy) => proxy.Clear();

            enabled = Init();

            _initStateData = SerializeToString();

            if (!string.IsNullOrEmpty(_id))
            {
                Transient.SetObject(_id, this);
            }
        }

        /// <summary>
        /// Reports the transient link properties of each packet under keys prefixed Packet0,
        /// Packet1 and so on.
        /// </summary>
        public virtual void ForEachTransientLink(string prefix, Action<string, object, PropertyInfo> action)
        {
            for (int i = 0; i < _packets.Count; ++i)
            {
                TransientLink.ForEach(_packets[i], $"{prefix}Packet{i}", action);
            }
        }

        public Packet GetPacket(int ix)
        {
            Packet result = null;
            if (ix >= 0 && ix < _packets.Count)
            {
                result = _packets[ix];
            }
            return result;
        }

        /// <summary>
        /// Called by JallaDexManager on registration; hooks the node into the manager's three
        /// per-tick signals.
        /// </summary>
        public void OnRegistered()
        {
            JallaDexManager.sigUpdateBegin += OnUpdateBegin;
            JallaDexManager.sigUpdate += Tick;
            JallaDexManager.sigUpdateEnd += OnUpdateEnd;
            _registered = true;
        }

        public void OnUnregistered()
        {
            JallaDexManager.sigUpdateBegin -= OnUpdateBegin;
            JallaDexManager.sigUpdate -= Tick;
            JallaDexManager.sigUpdateEnd -= OnUpdateEnd;
            _registered = false;
        }

        /// <summary>
        /// Skips nodes that a downstream node's pull already resolved earlier in this tick.
        /// </summary>
        void Tick(float timeDelta)
        {
            if (!Resolved)
            {
                ResolveOutput(timeDelta);
            }
        }

        protected virtual bool Init()
        {
            ConnectPacketCallbacks();
            return true;
        }

        /// <summary>
        /// Iterates backwards because DestroyPacket removes from _packets.
        /// </summary>
        public virtual void Clear()
        {
            for (int i = _packets.Count - 1; i >= 0; --i)
            {
                DestroyPacket(_packets[i]);
            }
        }

        public virtual string SerializeToString()
        {
            return JsonUtility.ToJson(this);
        }

        /// <summary>
        /// The current input links are set aside during the overwrite and put back after it, so
        /// links stored in the data are ignored and scene references survive a load. Packet
        /// handlers are detached before and reattached after, so they end up on the packets present
        /// after the overwrite. Touching every transient property and raising sigPacketChanged with
        /// delta 0 for each packet lets listeners refresh.
        /// </summary>
        public virtual void SerializeFromString(string data)
        {
            var savedInputs = _inputLinks;
            _inputLinks = null;
            DisconnectPacketCallbacks();
            var glue = GetComponent<TransientGlue>();
            if (glue != null)
            {
                glue.Disconnect();
            }
            JsonUtility.FromJsonOverwrite(data, this);
            if (glue != null)
            {
                glue.Connect();
            }
            ConnectPacketCallbacks();
            _inputLinks = savedInputs;

            SyncTransients();

            for (int i = 0; i < _packets.Count; ++i)
            {
                sigPacketChanged?.Invoke(this, _packets[i], 0);
            }
        }

        void SyncTransients()
        {
            TransientLink.ForEach(this, (id, obj, property) =>
            {
                TransientLink.Touch(obj, property.Name);
            });
        }

        /// <summary>
        /// The prefs key is built from the GameObject name, so nodes sharing a name share one saved
        /// entry. Load does nothing when no entry exists; Clear deletes the entry and restores the
        /// state captured in Awake.
        /// </summary>
        public virtual void Serialize(SerializeMode mode, int version)
        {
            var id = "JallaDex" + name;
            if (mode == SerializeMode.Load)
            {
                if (PrefsManager.HasKey(id))
                {

                    var data = PrefsManager.GetString(id, string.Empty);
                    SerializeFromString(data);
                }
            }

            else if (mode == SerializeMode.Save)
            {
                var data = SerializeToString();
                PrefsManager.SetString(id, data);
            }

            else if (mode == SerializeMode.Clear)
            {
                PrefsManager.DeleteKey(id);
                SerializeFromString(_initStateData);
            }
        }

        /// <summary>
        /// Packet Parent is not serialized, so it is reassigned each tick; Packet.TakeAmount uses
        /// it in its error message.
        /// </summary>
        void OnUpdateBegin(float deltaTime)
        {
            _resolved = false;
            _updating = true;
            for (int i = 0; i < _packets.Count; ++i)
            {
                _packets[i].Parent = this;
            }
            ClearInProxies();
            ClearOutProxies();
        }

        void OnUpdateEnd(float deltaTime)
        {
            _updating = false;
        }

        public virtual int GetInputCount()
        {
            return _inputLinks.Count;
        }

        public InputLink GetInputLink(int index)
        {
            return _inputLinks[index];
        }

        /// <summary>
        /// Returns null when the index is past the last link.
        /// </summary>
        public virtual Node GetInputNode(int index)
        {
            if (index < _inputLinks.Count)
            {
                return _inputLinks[index].Node;
            }
            return null;
        }

        /// <summary>
        /// InputLink is a struct, so the modified copy has to be written back into the list.
        /// </summary>
        public virtual Node SetInputNode(int index, Node node)
        {
            if (index < _inputLinks.Count)
            {
                var link = _inputLinks[index];
                link.Node = node;
                _inputLinks[index] = link;
            }
            return null;
        }

        protected void ClearInProxies()
        {
            _inProxies.Clear();
        }

        protected void ClearOutProxies()
        {
            for (int i = _outProxies.Count - 1; i >= 0; --i)
            {
                _proxyPool.Return(_outProxies[i]);
            }
            _outProxies.Clear();
        }

        public PacketProxy GetOutProxy(int ix)
        {
            PacketProxy result = null;
            if (ix >= 0 && ix < _outProxies.Count)
            {
                result = _outProxies[ix];
            }
            return result;
        }


        /// <summary>
        /// Upstream nodes are resolved before this node's out proxies are cleared and rebuilt.
        /// HasInput is true when any in proxy has a positive amount. An inactive or disabled node
        /// leaves its out proxies empty, so downstream nodes see no input from it that tick.
        /// </summary>
        public void ResolveOutput(float timeDelta)
        {
            if (_resolved)
            {
                return;
            }
            ClearInProxies();
            ResolveInputPackets(timeDelta);
            ClearOutProxies();
            var hasInput = false;
            for (int ix = 0; ix < _inProxies.Count; ++ix)
            {
                hasInput |= _inProxies[ix].Amount > 0;
            }
            HasInput = hasInput;
            if (isActiveAndEnabled && !_disabled)
            {
                UpdateOutProxies(timeDelta);
            }
            _resolved = true;
        }

        void ResolveInputPackets(float timeDelta)
        {
            var inputCount = GetInputCount();
            for (int inputIndex = 0; inputIndex < inputCount; ++inputIndex)
            {
                var link = GetInputLink(inputIndex);
                var node = link.Node;
                if (node != null)
                {
                    node.ResolveOutput(timeDelta);
                    // An Index of -1 collects every out proxy of the upstream node. Any other
                    // index takes just that one and skips it when it is out of range.
                    if (link.Index == -1)
                    {
                        for (int packetIndex = 0; packetIndex < node.OutProxies.Count; ++packetIndex)
                        {
                            var proxy = node.OutProxies[packetIndex];
                            if (proxy != null)
                            {
                                _inProxies.Add(proxy);
                            }
                        }
                    }
                    else
                    {
                        var proxy = link.GetProxy();
                        if (proxy != null)
                        {
                            _inProxies.Add(proxy);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first packet with a matching RecipeUid, or null.
        /// </summary>
        public Packet FindPacket(string RecipeUid)
        {
            Packet result = null;
            for (int packetIndex = 0; packetIndex < _packets.Count; ++packetIndex)
            {
                if (_packets[packetIndex].RecipeUid == RecipeUid)
                {
                    result = _packets[packetIndex];
                    break;
                }
            }
            return result;
        }

        public Packet FindOrCreatePacket(string recipeUid)
        {
            var result = FindPacket(recipeUid);
            if (result == null)
            {
                result = CreatePacket(recipeUid);
            }
            return result;
        }

        /// <summary>
        /// PacketCount is touched so that linked listeners see the new count.
        /// </summary>
        public Packet CreatePacket(string recipeUid)
        {          
            var packet = _packetPool.Take(); 
            packet.RecipeUid = recipeUid;
            _packets.Add(packet);
            packet.sigAmountChanged += OnPacketAmountChanged;
            TransientLink.Touch(this, "PacketCount");
            return packet;
        }

        /// <summary>
        /// Reverses CreatePacket: unsubscribes the packet, removes it and returns it to the pool.
        /// </summary>
        public void DestroyPacket(Packet packet)
        {
            packet.sigAmountChanged -= OnPacketAmountChanged;
            _packets.Remove(packet);
            _packetPool.Return(packet);
            TransientLink.Touch(this, "PacketCount");
        }

        void ConnectPacketCallbacks()
        {
            for (int i = 0; i < _packets.Count; ++i)
            {
                _packets[i].sigAmountChanged += OnPacketAmountChanged;
            }
        }

        void DisconnectPacketCallbacks()
        {
            for (int i = 0; i < _packets.Count; ++i)
            {
                _packets[i].sigAmountChanged -= OnPacketAmountChanged;
            }
        }

        /// <summary>
        /// Subclasses override this to react to amount changes; BulkProcessor uses negative deltas
        /// to track claimed output.
        /// </summary>
        protected virtual void OnPacketAmountChanged(Packet packet, double delta)
        {
            sigPacketChanged?.Invoke(this, packet, delta);
        }
    }
}
