/*
 * Turns amounts taken from a single upstream proxy into timed batches, each producing output after
 * Duration seconds. Each tick UpdateOutProxies releases completed batches whose output has been
 * claimed downstream, advances running batches, starts new ones from available input, and then
 * exposes every completed batch's output packet as an out proxy. Claiming is tracked through
 * negative amount changes on the node's packets, which OnPacketAmountChanged adds to
 * _claimedAmount. ProcessCount, the sum of stack counts across running and completed batches, is
 * recomputed only at the end of a tick in which a batch started, completed or was released.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JallaDex
{
    // ------------------------------------------------------------------
    // Process consecutive ProcessInstances, ie multiple crafting units.
    // ------------------------------------------------------------------
    [Serializable]
    public class BulkProcessor : Node
    {
        [SerializeField] double _inAmount = 1;
        [SerializeField] double _outAmount = 1;
        [SerializeField] float _duration = 1f;
        /// <summary>
        /// Batches still timing; they move to _completedInstances once their timer reaches their
        /// duration.
        /// </summary>
        [SerializeField] List<ProcessInstance> _activeInstances = new List<ProcessInstance>();
        /// <summary>
        /// Finished batches whose output packets are offered downstream until they are claimed.
        /// </summary>
        [SerializeField] List<ProcessInstance> _completedInstances = new List<ProcessInstance>();
        /// <summary>
        /// Cap on the summed stack count of running and completed batches; 0 means no cap.
        /// </summary>
        [SerializeField] int _maxInstances = 1;

        [SerializeField] Pool<ProcessInstance> _instancePool;
        /// <summary>
        /// Running total of negative amount changes on this node's packets that has not yet been
        /// matched against a released batch.
        /// </summary>
        [SerializeField] double _claimedAmount;
        [SerializeField] int _processCount;
        [SerializeField] double _processedTotal;
        /// <summary>
        /// Set whenever a batch starts, completes or is released, so UpdateProcessCount runs at
        /// most once per tick.
        /// </summary>
        bool _processCountDirty;

        public Action<ProcessInstance> sigInstanceStarted;
        public Action<int> sigProcessCountChanged;

        public BulkProcessor()
        {
            // Batch objects are pooled and reused, with ProcessInstance.Clear given to the pool as
            // its reset hook.
            _instancePool = new Pool<ProcessInstance>(true);
            _instancePool.ClearFunc = (instance) => instance.Clear();
        }

        [TransientLinkField]
        public double InAmount {
            get { return _inAmount; }
            set { TransientLink.Set(this, "InAmount", ref _inAmount, value); }
        }

        [TransientLinkField]
        public double OutAmount {
            get { return _outAmount; }
            set { TransientLink.Set(this, "OutAmount", ref _outAmount, value); }
        }

        [TransientLinkField]
        public float Duration {
            get { return _duration; }
            set { TransientLink.Set(this, "Duration", ref _duration, value); }
        }

        [TransientLinkField]
        public int ProcessMax {
            get { return _maxInstances; }
            set { TransientLink.Set(this, "ProcessMax", ref _maxInstances, value); }
        }

        [TransientLinkField]
        public int ProcessCount {
            get { return _processCount; }
            set { SetProcessCount(value); }
        }

        [TransientLinkField]
        public double ProcessedTotal {
            get { return _processedTotal; }
            set { TransientLink.Set(this, "ProcessedTotal", ref _processedTotal, value); }
        }

        /// <summary>
        /// Refuses to enable the node unless it has exactly one input link and exactly one packet;
        /// Awake assigns the returned value to enabled.
        /// </summary>
        protected override bool Init()
        {
            if (_inputLinks.Count != 1)
            {
                Debug.LogError("JallaDex - BulkProcessor nodes only support 1 input (Input Links count != 1)");
                return false;
            }
            if (_packets.Count != 1)
            {
                Debug.LogError("JallaDex - BulkProcessor nodes only support 1 output (Packet count != 1)");
                return false;
            }
            return base.Init();
        }

        /// <summary>
        /// The order matters. Releasing first frees cap room for new batches, and batches started
        /// here are not advanced until the next tick, so even with Duration 0 a batch completes one
        /// tick after it starts.
        /// </summary>
        protected override void UpdateOutProxies(float timeDelta)
        {
            UpdateCompletedInstances(timeDelta);
            UpdateActiveInstances(timeDelta);
            StartNewInstances(timeDelta);
            // Out proxy indices follow completion order, which is what an InputLink index on a
            // downstream node refers to.
            for (int j = 0; j < _completedInstances.Count; ++j)
            {
                var instance = _completedInstances[j];
                var proxy = _proxyPool.Take();
                proxy.Init(instance.OutputPacket, instance.OutputPacket.Amount);
                _outProxies.Add(proxy);
            }
            if (_processCountDirty)
            {
                UpdateProcessCount();
                _processCountDirty = false;
            }
        }

        void UpdateCompletedInstances(float timeDelta)
        {
            // Iterates backwards because entries are removed inside the loop.
            for (int i = _completedInstances.Count - 1; i >= 0; --i)
            {
                var instance = _completedInstances[i];
                // A batch is released once its output packet's remaining amount is no more than
                // the unmatched claimed amount. Its packet then leaves _packets and returns to the
                // pool along with the batch.
                if (instance.OutputPacket.Amount <= _claimedAmount)
                {
                    _claimedAmount -= instance.OutputPacket.Amount;
                    _packets.Remove(instance.OutputPacket);
                    _packetPool.Return(instance.OutputPacket);
                    _completedInstances.Remove(instance);
                    _instancePool.Return(instance);
                    _processCountDirty = true;
                }
            }
        }

        void UpdateActiveInstances(float timeDelta)
        {
            for (int i = _activeInstances.Count - 1; i >= 0; --i)
            {
                var instance = _activeInstances[i];
                // A batch that completes here is exposed as an out proxy later in this same tick.
                instance.Update(timeDelta);
                if (instance.IsCompleted)
                {
                    _activeInstances.Remove(instance);
                    _completedInstances.Add(instance);
                    _processCountDirty = true;
                }
            }
        }

        void UpdateProcessCount()
        {
            var count = 0;
            for (int j = 0; j < _activeInstances.Count; ++j)
            {
                count += _activeInstances[j].StackCount;
            }
            for (int j = 0; j < _completedInstances.Count; ++j)
            {
                count += _completedInstances[j].StackCount;
            }
            // Goes through SetProcessCount, so sigProcessCountChanged fires only when
            // TransientLink.Set returns true.
            ProcessCount = count;
        }

        void SetProcessCount(int processCount)
        {
            if (TransientLink.Set(this, "ProcessCount", ref _processCount, processCount))
            {
                if (sigProcessCountChanged != null)
                {
                    sigProcessCountChanged.Invoke(_processCount);
                }
            }
        }

        void StartNewInstances(float timeDelta)
        {
            // Only the first in proxy is consumed, even when the input link yields several.
            PacketProxy proxy = null;
            if (_inProxies.Count > 0)
            {
                proxy = _inProxies[0];
            }
            if (proxy == null)
            {
                return;
            }
            // An InAmount of 0 stops here, before the division below.
            if (_inAmount == 0)
            {
                return;
            }
            // A ProcessMax of 0 means no limit. _processCount is only refreshed at the end of the
            // tick, so the stacks started in this call are counted in pendingCount.
            var pendingCount = _processCount;
            while (proxy.Amount >= _inAmount && (_maxInstances == 0 || pendingCount < _maxInstances))
            {
                var outputPacket = CreatePacket(proxy.Packet.RecipeUid);
                // Every whole multiple of the input, up to the ProcessMax limit, is batched into one
                // instance. With 7 available and InAmount 2 that is 3 stacks taking 6 and producing
                // 3 times OutAmount.
                var stackCount = (int)(Math.Floor(proxy.Amount / _inAmount));
                if (_maxInstances != 0)
                {
                    // With ProcessMax 5 and 3 stacks already counted, at most 2 more are started
                    // even if the input covers 3.
                    stackCount = Math.Min(stackCount, _maxInstances - pendingCount);
                }
                // Max equals the produced amount, so the new packet starts full. The positive
                // delta from AddAmount is ignored by OnPacketAmountChanged.
                outputPacket.Max = _outAmount * stackCount;
                outputPacket.AddAmount(_outAmount * stackCount);
                {
                    // AllOrNothing removes either the whole batch input from the upstream packet
                    // or nothing, and the proxy's own Amount falls by what was taken.
                    var inputAmount = proxy.TakeAmount(_inAmount * stackCount, TakeAmountMode.AllOrNothing);
                    if (inputAmount > 0)
                    {
                        StartNewInstance(_duration, inputAmount, outputPacket, stackCount);
                        pendingCount += stackCount;
                    }
                }
            }
        }

        ProcessInstance StartNewInstance(float duration, double inputAmount, Packet outputPacket, int stackCount)
        {
            var instance = _instancePool.Take();
            // Init resets the timer, so a reused instance starts from zero; StackCount is set
            // separately afterwards.
            instance.Init(duration, inputAmount, outputPacket);
            instance.StackCount = stackCount;
            _activeInstances.Add(instance);
            _processCountDirty = true;
            if (sigInstanceStarted != null)
            {
                sigInstanceStarted.Invoke(instance);
            }
            return instance;
        }

        /// <summary>
        /// Only decreases count here. Each unit taken from a packet of this node, such as a
        /// downstream node pulling completed output, adds to both the claimed amount and
        /// ProcessedTotal.
        /// </summary>
        protected override void OnPacketAmountChanged(Packet packet, double delta)
        {
            base.OnPacketAmountChanged(packet, delta);
            if (delta >= 0)
            {
                return;
            }
            _claimedAmount += -delta;
            ProcessedTotal += -delta;
        }

        /// <summary>
        /// One batch: tracks elapsed time against its duration and holds the input amount taken and
        /// the output packet it produced.
        /// </summary>
        [Serializable]
        public class ProcessInstance
        {
            [SerializeField] float _duration;
            [SerializeField] float _timer;
            [SerializeField] double _inputAmount;
            [SerializeField] Packet _outputPacket;
            int _stackCount;
            [SerializeField] Attributes _attributes = new Attributes();

            public ProcessInstance()
            {
            }

            public double InputAmount => _inputAmount;

            public Packet OutputPacket => _outputPacket;

            public Attributes Attributes => _attributes;

            public int StackCount { get { return _stackCount; } set { _stackCount = value; } }

            /// <summary>
            /// A duration of 0 reads as completed straight after Init.
            /// </summary>
            public bool IsCompleted => _timer >= _duration;

            public void Init(float duration, double inputAmount, Packet outputPacket)
            {
                _duration = duration;
                _inputAmount = inputAmount;
                _outputPacket = outputPacket;
                _timer = 0f;
            }

            public void Clear()
            {
                _duration = 0;
                _timer = 0;
                _inputAmount = 0;
                _outputPacket = null;
            }

            /// <summary>
            /// The timer stops advancing once it reaches the duration, so it overshoots by less
            /// than one timeDelta.
            /// </summary>
            public void Update(float timeDelta)
            {
                if (_timer < _duration)
                {
                    _timer += timeDelta;
                }
            }
        }
    }
}
