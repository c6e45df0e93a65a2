/*
 * Gives a consumer a per-tick view of a packet with its own available amount. TakeAmount forwards
 * to the packet and lowers the view's amount by what was actually taken, never below 0.
 */
using System;
using UnityEngine;

namespace JallaDex
{
    [Serializable]
    public class PacketProxy
    {
        [SerializeField] Packet _packet;
        [SerializeField] double _amount;
        [SerializeField] double _max;

        public Packet Packet => _packet;

        public double Amount => _amount;

        public void Init(Packet packet, double amount)
        {
            _packet = packet;
            _amount = amount;
            _max = packet.Max;
        }

        public void Clear()
        {
            _packet = null;
            _amount = 0;
            _max = 0;
        }

        public double TakeAmount(double amount, TakeAmountMode mode)
        {
            var taken = _packet.TakeAmount(amount, mode);
            _amount = Math.Max(0, _amount - taken);
            return taken;
        }
    }
}
