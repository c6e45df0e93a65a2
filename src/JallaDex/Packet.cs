/*
 * Holds an amount of one recipe, with an optional cap in Max that applies only when Max is above
 * 0. Amount changes go through SetAmount, which clamps, snaps tiny differences, floors at 0, and
 * notifies listeners and linked derived properties only when the stored value changes.
 */
using System;
using UnityEngine;

namespace JallaDex
{
    [Serializable]
    public class Packet
    {
        [SerializeField] double _amount;
        [SerializeField] double _max;
        [SerializeField] string _recipeUid;
        Node _parent;

        public Action<Packet, double> sigAmountChanged;
        public Action<Packet, double> sigMaxChanged;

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

        /// <summary>
        /// Amount as a fraction of Max, e.g. 3 of 4 gives 0.75, or 0 when Max is not positive.
        /// </summary>
        [TransientLinkField]
        public float Progress {
            get {
                if (_max > 0)
                {
                    return (float)(_amount / _max);
                }
                return 0;
            }
        }

        /// <summary>
        /// With Max 0 this is true for any non-negative amount, including an empty packet.
        /// </summary>
        [TransientLinkField]
        public bool IsFull => _amount >= _max;

        [TransientLinkField]
        public bool IsEmpty => _amount <= 0;

        [TransientLinkField]
        public string RecipeUid {
            get { return _recipeUid; }
            set { TransientLink.Set(this, "RecipeUid", ref _recipeUid, value); }
        }

        public Node Parent {
            get { return _parent; }
            set { _parent = value; }
        }

        public void Clear()
        {
            _recipeUid = string.Empty;
            _amount = 0;
            _max = 0;
        }

        /// <summary>
        /// The delta is measured after clamping: with Max 10 and Amount 8, SetAmount(15) stores 10
        /// and reports a delta of 2. Changes under 1e-10 count as none, so no signal fires.
        /// </summary>
        public void SetAmount(double amount)
        {
            if (_max > 0)
            {
                amount = Math.Min(amount, _max);
            }
            var delta = amount - _amount;
            if (Math.Abs(delta) < 1e-10)
            {
                amount = _amount;
                delta = 0;
            }
            // A negative result is logged and stored as 0.
            if (amount < 0)
            {
                Debug.LogErrorFormat("Packet.SetAmount - amount is less than 0! amount={0}", amount);
                amount = 0;
            }
            if (TransientLink.Set(this, "Amount", ref _amount, amount))
            {
                TransientLink.Touch(this, "Progress");
                TransientLink.Touch(this, "IsFull");
                TransientLink.Touch(this, "IsEmpty");
                sigAmountChanged?.Invoke(this, delta);
            }
        }

        void SetMax(double max)
        {
            var delta = max - _max;
            if (TransientLink.Set(this, "Max", ref _max, max))
            {
                TransientLink.Touch(this, "Progress");
                TransientLink.Touch(this, "IsFull");
                sigMaxChanged?.Invoke(this, delta);
            }
        }

        /// <summary>
        /// A request within 1e-10 of the whole amount takes it all. AllOrNothing takes nothing when
        /// the request exceeds the amount, so 7 from 5 returns 0 and logs an error, while
        /// AcceptPartAmount returns 5. Negative requests take nothing in either mode.
        /// </summary>
        public double TakeAmount(double amount, TakeAmountMode mode)
        {
            double takenAmount = 0;
            if (Math.Abs(_amount - amount) < 1e-10)
            {
                amount = _amount;
            }
            if (amount >= 0 && (amount <= _amount || mode == TakeAmountMode.AcceptPartAmount))
            {
                takenAmount = Math.Min(_amount, amount);
                SetAmount(_amount - takenAmount);
            }
            if (takenAmount < amount && mode == TakeAmountMode.AllOrNothing)
            {
                Debug.LogErrorFormat("Packet.TakeAmount: Failed to take full amount, parent={0} amount={1} amountTaken={2}", _parent, amount, takenAmount);
            }
            return takenAmount;
        }

        /// <summary>
        /// Non-positive amounts are ignored, so this never lowers the amount.
        /// </summary>
        public void AddAmount(double amount)
        {
            if (amount <= 0)
            {
                return;
            }
            SetAmount(_amount + amount);
        }
    }
}
