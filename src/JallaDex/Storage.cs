/*
 * Node that pulls what its inputs offer, up to Max, into one packet per recipe and offers the
 * stored packets onward each tick. RefreshAmount recomputes Amount as the sum of its packets after
 * intake, loading and any packet change, updating IsEmpty, IsFull, Progress and sigAmountChanged
 * with it. Outside changes to Amount or Max go through SetAmount and SetMax.
 */
using System;
using UnityEngine;

namespace JallaDex
{
	public class Storage : Node
	{
		/// <summary>
		/// Not serialized; rebuilt from packet amounts by RefreshAmount.
		/// </summary>
		private double _amount;

		[SerializeField]
		private double _max;

		[SerializeField]
		private float _progress;

		[SerializeField]
		private bool _isFull;

		[SerializeField]
		private bool _isEmpty;

		[SerializeField]
		private bool _airlock;

		public Action<double> sigAmountChanged;
		public Action<double> sigMaxChanged;

		[TransientLinkField]
		public double Amount {
			get { return _amount; }
			set { SetAmount(value); }
		}

		[TransientLinkField]
		public double Max {
			get { return _max; }
			set { SetMax(value); }
		}

		[TransientLinkField]
		public float Progress {
			get { return _progress; }
			set { TransientLink.Set<float>(this, "Progress", ref _progress, value); }
		}

		[TransientLinkField]
		public bool IsFull {
			get { return _isFull; }
			set { TransientLink.Set<bool>(this, "IsFull", ref _isFull, value); }
		}

		[TransientLinkField]
		public bool IsEmpty {
			get { return _isEmpty; }
			set { TransientLink.Set<bool>(this, "IsEmpty", ref _isEmpty, value); }
		}

		protected override bool Init()
		{
			return base.Init();
		}

		public override void Clear()
		{
			SetAmount(0.0);
			SetMax(0.0);
			base.Clear();
		}

		protected override void UpdateOutProxies (float timeDelta)
		{
			UpdateStorageAmount();

			// With airlock on and an input connected, each packet is still offered but with amount
			// 0, so nothing leaves.
			bool allowExit = !_airlock || !HasInput;

			for (int i = 0; i < _packets.Count; i++) {
				var packet = _packets[i];
				var proxy = _proxyPool.Take();
				double initialAmount = allowExit ? packet.Amount : 0.0;
				proxy.Init(packet, initialAmount);
				_outProxies.Add(proxy);
			}
		}

		public override void SerializeFromString(string data)
		{
			// _amount isn't serialized, so it is recomputed from the loaded packets.
			base.SerializeFromString(data);
			RefreshAmount();
		}

		private void UpdateStorageAmount()
		{
			// Free space is shared across inputs in order: with Max 100 and 90 stored, an input
			// offering 6 gives 6 and the next gets at most 4.
			double slack = _max - _amount;

			for (int i = 0; i < _inProxies.Count; i++) {
				var inProxy = _inProxies [i];

				if (inProxy == null) {
					continue;
				}

				UpdateStorageAmountFromProxy(inProxy, ref slack);
			}

			RefreshAmount();
		}

		private void RefreshAmount()
		{
			for (int i = _packets.Count - 1; i >= 0; i--) {
				var packet = _packets[i];

				if (packet.Amount == 0.0) {
					DestroyPacket(packet);
				}
			}

			double cumulative = 0.0;

			for (int i = 0; i < _packets.Count; i++) {
				var packet = _packets[i];
				cumulative += packet.Amount;
			}

			// Flags and sigAmountChanged update only when the total actually changes.
			if (_amount != cumulative) {
				_amount = cumulative;
				TransientLink.Touch(this, "Amount");

				IsEmpty = _amount == 0.0;
				IsFull = _max > 0.0 && _amount >= _max;

				if (sigAmountChanged != null) {
					sigAmountChanged(_amount);
				}
			}

			if (_max > 0.0) {
				Progress = (float)(_amount / _max);
			}
			else {
				Progress = 0f;
			}
		}

		private void UpdateStorageAmountFromProxy (PacketProxy inProxy, ref double slack)
		{
			if (inProxy.Amount == 0.0 || slack <= 0.0) {
				return;
			}

			// One stored packet per recipe uid, each capped at the storage Max.
			var storedPacket = FindOrCreatePacket (inProxy.Packet.RecipeUid);
			storedPacket.Max = _max;
			double amount = Math.Min (inProxy.Amount, slack);
			double actual = inProxy.TakeAmount (amount, TakeAmountMode.AcceptPartAmount);

			if (actual > 0.0) {
				slack -= actual;
				storedPacket.AddAmount (actual);
			} else {
				Debug.LogErrorFormat ("{0} failed to take {1} from input proxy", name, amount);
			}
		}

		protected override void OnPacketAmountChanged (Packet packet, double delta)
		{
			base.OnPacketAmountChanged(packet, delta);
			RefreshAmount();
		}

		/// <summary>
		/// Increases go into the last packet, raising its Max to fit; setting 0 empties every
		/// packet; other decreases only warn. With no packets there is nowhere to put the amount,
		/// so the call does nothing.
		/// </summary>
		private void SetAmount (double amount)
		{
			double current = _amount;
			double diff = amount - current;

			if (Math.Abs (diff) == 0.0) {
				return;
			}

			if (_packets.Count == 0) {
				Debug.LogErrorFormat ("Storage.SetAmount({0}) - Nowhere to put amount in {1}", amount, name);
				return;
			}

			if (TransientLink.Set<double> (this, "Amount", ref _amount, amount)) {
				if (diff > 0.0) {
					var packet = GetPacket (_packets.Count - 1);
					packet.Max = packet.Amount + diff;
					packet.AddAmount (diff);
				}
				else if(_amount == 0.0) {
					for (int i = 0; i < _packets.Count; i++) {
						_packets[i].Amount = 0;
					}
				}
				else {
					Debug.LogWarning("JallaDex.Storage: Unsupported operation");
				}

				if (sigAmountChanged != null) {
					sigAmountChanged(amount);
				}
			}
		}

		private void SetMax(double max)
		{
			if(max > _amount) {
				double clampedAmount = Math.Min(_amount, max);
				SetAmount(clampedAmount);
			}

			if(TransientLink.Set<double>(this, "Max", ref _max, max)) {
				if(sigMaxChanged != null) {
					sigMaxChanged(max);
				}
			}

			// IsFull is recomputed even when Max is unchanged.
			IsFull = _amount >= _max;
		}
	}
}
