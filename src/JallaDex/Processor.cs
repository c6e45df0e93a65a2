/*
 * Turns input packets into one output packet according to per-input ratios, an output ratio and a
 * per-second throughput. Each tick UpdateOutProxies measures what the inputs can supply, grows the
 * output packet within that and the throughput, and offers every packet downstream. Inputs are
 * consumed only when downstream takes output: OnPacketAmountChanged then draws each input in
 * proportion and restarts a delay. Remaining time, progress and a one-second processed sum are
 * published through transient link properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JallaDex
{
	public class Processor : Node
	{
		/// <summary>
		/// Per-input entry, matched to input proxies by index. Ratio is how much of that input each
		/// processed unit needs; Weight and Amount are recomputed every tick by UpdateInRatios.
		/// </summary>
		[Serializable]
		public class UnitRatio
		{
			private float _weight;
			private double _amount;

			[SerializeField]
			private float _ratio = 1f;

			[TransientLinkField]
			public float Ratio {
				get { return _ratio; }
				set { TransientLink.Set<float>(this, "Ratio", ref _ratio, value); }
			}

			public float Weight {
				get { return _weight; }
				set { _weight = value; }
			}

			public double Amount {
				get { return _amount; }
				set { _amount = value; }
			}
		}

		[SerializeField]
		private List<UnitRatio> _inRatios = new List<UnitRatio>();

		/// <summary>
		/// Output produced per processed unit.
		/// </summary>
		[SerializeField]
		private double _outRatio = 1.0;

		[SerializeField]
		private double _throughput = 100.0;
		
		[SerializeField]
		private bool _useThroughput = true;

		/// <summary>
		/// One-shot extra throughput added on the next tick, then cleared.
		/// </summary>
		[SerializeField]
		private double _throughputBump;

		[SerializeField]
		private double _processedTotal;

		[SerializeField]
		private float _progress;

		[SerializeField]
		private double _processedLastTick;

		[SerializeField]
		private double _processedAverage;

		[SerializeField]
		private double _remainingAmount;

		[SerializeField]
		private float _remainingTime;

		/// <summary>
		/// Seconds production is held back after output is taken; _delayTimer counts it down.
		/// </summary>
		[SerializeField]
		private double _delayDuration;

		private double _delayTimer;

		/// <summary>
		/// Processed amounts of recent ticks, trimmed to about one second's worth.
		/// </summary>
		private List<double> _processedBuffer = new List<double>();

		public Action<float> sigRemainingTimeChanged;

		public List<UnitRatio> InRatios {
			get { return _inRatios; }
		}

		[TransientLinkField]
		public double OutRatio {
			get { return _outRatio; }
			set { TransientLink.Set<double>(this, "OutRatio", ref _outRatio, value); }
		}

		[TransientLinkField]
		public double Throughput {
			get { return _throughput; }
			set { TransientLink.Set<double>(this, "Throughput", ref _throughput, value); }
		}

		[TransientLinkField]
		public bool UseThroughput {
			get { return _useThroughput; }
			set { TransientLink.Set<bool>(this, "UseThroughput", ref _useThroughput, value); }
		}

		[TransientLinkField]
		public double ThroughputBump {
			get { return _throughputBump; }
			set { TransientLink.Set<double>(this, "ThroughputBump", ref _throughputBump, value); }
		}
		
		[TransientLinkField]
		public double ProcessedTotal {
			get { return _processedTotal; }
			set { TransientLink.Set<double>(this, "ProcessedTotal", ref _processedTotal, value); }
		}

		[TransientLinkField]
		public float Progress {
			get { return _progress; }
			set { TransientLink.Set<float>(this, "Progress", ref _progress, value); }
		}

		[TransientLinkField]
		public double ProcessedLastTick {
			get { return _processedLastTick; }
			set { TransientLink.Set<double>(this, "ProcessedLastTick", ref _processedLastTick, value); }
		}

		[TransientLinkField]
		public double ProcessedAverage {
			get { return _processedAverage; }
			set { TransientLink.Set<double>(this, "ProcessedAverage", ref _processedAverage, value); }
		}

		[TransientLinkField]
		public double RemainingAmount {
			get { return _remainingAmount; }
			set { TransientLink.Set<double>(this, "RemainingAmount", ref _remainingAmount, value); }
		}

		[TransientLinkField]
		public float RemainingTime {
			get { return _remainingTime; }
			set {
				// Listeners hear only when TransientLink.Set reports true.
				if (TransientLink.Set<float>(this, "RemainingTime", ref _remainingTime, value)) {
					if (sigRemainingTimeChanged != null) sigRemainingTimeChanged(_remainingTime);
				}
			}
		}

		/// <summary>
		/// Each ratio is exposed under an indexed prefix, e.g. InRatio0, InRatio1.
		/// </summary>
		public override void ForEachTransientLink(string prefix, Action<string, object, System.Reflection.PropertyInfo> action)
		{
			base.ForEachTransientLink(prefix, action);

			for (int i = 0; i < _inRatios.Count; i++) {
				TransientLink.ForEach(_inRatios[i], prefix + "InRatio" + i, action);
			}
		}

		protected override bool Init()
		{
			return base.Init();
		}

		public override void Clear()
		{
			base.Clear();
			ProcessedTotal = 0.0;
		}

		protected override void UpdateOutProxies(float deltaTime)
		{
			UpdateRemainingTime();
			// Runs before ProcessedLastTick is zeroed, so the buffer records what downstream took
			// since the previous tick.
			UpdateProcessedPerSecond(deltaTime);
			ProcessedLastTick = 0.0;
			double inputAvailable = UpdateInRatios ();
			// Without the throughput cap a tick may produce everything the inputs allow.
			double throughput = inputAvailable;

			if (_useThroughput) {
				throughput = _throughput * deltaTime;

				// The bump applies once on top of per-second throughput, e.g. 20/s over 0.5 s plus
				// a bump of 5 gives 15.
				if (_throughputBump > 0) {
					throughput += _throughputBump;
					ThroughputBump = 0.0;
				}
			}

			// While the delay runs, nothing new is produced this tick.
			if (_delayTimer > 0) {
				_delayTimer -= deltaTime;
				throughput = 0.0;
			}

			UpdateOutAmount(throughput, inputAvailable);

			// Each held packet is offered downstream in full; takes come back through
			// OnPacketAmountChanged.
			for (int i = 0; i < _packets.Count; i++) {
				var packet = _packets[i];
				var proxy = _proxyPool.Take();
				proxy.Init(packet, packet.Amount);
				_outProxies.Add(proxy);
			}

			// Recomputed after production so remaining time reflects this tick's output.
			UpdateRemainingTime();
		}

		/// <summary>
		/// Returns how many processed units the inputs can supply: the smallest amount/Ratio over
		/// all ratios. Example: ratios 2 and 1 with inputs 10 and 3 give min(5, 3) = 3, with
		/// Weights 2/3 and 1/3. A ratio with no matching proxy, or with Ratio 0, yields 0, and no
		/// ratios at all also yields 0.
		/// </summary>
		private double UpdateInRatios()
		{
			double available = _inRatios.Count > 0 ? double.MaxValue : 0.0;
			float weightSum = 0f;

			for (int i = 0; i < _inRatios.Count; i++) {
				weightSum += _inRatios [i].Ratio;
			}

			for (int i = 0; i < _inRatios.Count; i++) {
				var ratio = _inRatios [i];
				double amount = 0;

				if (i < _inProxies.Count) {
					var proxy = _inProxies [i];
					amount = proxy.Amount;

					// Take recipe from input
					Packet recipePacket = null;
					if(_packets.Count == 0) {
						// Create recipe packet even with no input yet
						recipePacket = CreatePacket(proxy.Packet.RecipeUid);
					}
					else {
						recipePacket = _packets[0];
					}
					// Only the first input sets the output packet's recipe here.
					if(i == 0 && recipePacket != null) {
						recipePacket.RecipeUid = proxy.Packet.RecipeUid;
					}
				}

				ratio.Amount = amount;
				ratio.Weight = ratio.Ratio / weightSum;
				double maxInput = 0;

				if (ratio.Ratio > 0f) {
					maxInput = amount / ratio.Ratio;
				}

				available = Math.Min (available, maxInput);
			}

			return available;
		}

		/// <summary>
		/// Example: throughput 10 with OutRatio 0.5 allows 5; if inputs supply 4 units, output may
		/// reach 2, so a packet already holding 1 gains at most 1, and never more than its Max
		/// minus its current amount.
		/// </summary>
		private void UpdateOutAmount(double throughput, double inputAvailable)
		{
			if (_inProxies.Count == 0) {
				return;
			}

			Packet toPacket = null;

			if (_packets.Count > 0) {
				toPacket = GetPacket(0);
			}
			else {
				toPacket = CreatePacket(string.Empty);
			}

			double outThroughput = throughput * _outRatio;
			double outAvailable = inputAvailable * _outRatio;
			double max = toPacket.Max;
			max = Math.Max (max, toPacket.Amount + outThroughput);
			max = Math.Min (max, inputAvailable);
			// With input ratios the cap comes from the first input's packet Max times its Ratio,
			// replacing the value computed above.
			if (_inRatios.Count > 0) {
				max = _inProxies[0].Packet.Max * _inRatios[0].Ratio;
			}
			toPacket.Max = max;
			double current = Math.Min (toPacket.Amount, max);
			outThroughput = Math.Min (outThroughput, Math.Max (0.0, outAvailable - toPacket.Amount));
			outThroughput = Math.Min (outThroughput, max - current);
			toPacket.AddAmount (outThroughput);

			for (int i = 0; i < _inProxies.Count; i++) {
				var inProxy = _inProxies [i];
				// Take recipe last
				toPacket.RecipeUid = inProxy.Packet.RecipeUid;
			}

			Progress = toPacket.Progress;
		}

		/// <summary>
		/// Only decreases matter, as they mean output was taken. Each restarts the delay, counts as
		/// processed and draws inputs to match: delta -5 with OutRatio 0.5 is 10 processed units,
		/// so an input with Ratio 2 gives up 20.
		/// </summary>
		protected override void OnPacketAmountChanged (Packet packet, double delta)
		{
			base.OnPacketAmountChanged (packet, delta);

			if (delta >= 0) {
				return;
			}

			_delayTimer = _delayDuration;
			ProcessedLastTick += -delta;
			ProcessedTotal += -delta;

			double outAmount = -delta / _outRatio;

			for (int i = 0; i < _inRatios.Count; i++) {
				PacketProxy inProxy = null;

				if (i < _inProxies.Count) {
					inProxy = _inProxies [i];
				}

				if (inProxy == null) {
					// one of the _inProxies decoupled midway through tick
					continue;
				}

				var ratio = _inRatios [i];

				double inTake = outAmount * ratio.Ratio;
				double actual = inProxy.TakeAmount(inTake, TakeAmountMode.AcceptPartAmount);

				if (actual < inTake) {
					// This should never happen
					Debug.LogWarningFormat("JallaDex.Processor:{0} failed to take {1} from input proxy (got {2})", name, inTake, actual);
				}
			}
		}

		/// <summary>
		/// Remaining is the first input's amount times its Ratio minus current output, e.g. 50*2-40
		/// = 60, which at Throughput 20 is 3 seconds. Throughput is used even when UseThroughput is
		/// off; zero throughput gives 0 seconds.
		/// </summary>
		private void UpdateRemainingTime()
		{
			if (_inProxies.Count == 0 || _inProxies[0] == null) { return; }
			if (_inRatios.Count == 0) { return; }

			double current = 0;
			if (_packets.Count > 0) {
				current = _packets[0].Amount;
			}

			var inProxy = _inProxies[0];
			var ratio = _inRatios[0];
			double remainingAmount = inProxy.Packet.Amount * ratio.Ratio - current;
			RemainingAmount = remainingAmount;

			float seconds = 0;

			if (_throughput > 0) {
				seconds = (float)(_remainingAmount / _throughput);
			}

			RemainingTime = seconds;
		}

		/// <summary>
		/// Keeps at most 1/deltaTime entries, e.g. 10 at 0.1 s ticks, so their sum approximates the
		/// amount processed per second.
		/// </summary>
		private void UpdateProcessedPerSecond(float deltaTime)
		{
			_processedBuffer.Add (ProcessedLastTick);

			while (_processedBuffer.Count > 1f / deltaTime) {
				_processedBuffer.RemoveAt (0);
			}

			double cumulative = 0;

			for (int i = 0; i < _processedBuffer.Count; i++) {
				cumulative += _processedBuffer [i];
			}

			ProcessedAverage = cumulative;
		}
	}
}
