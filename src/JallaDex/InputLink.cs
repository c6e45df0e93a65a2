/*
 * Points at one out proxy of another node by index; Node.ResolveInputPackets treats an Index of -1
 * as all of that node's out proxies. GetProxy returns null for a missing node or an out-of-range
 * index.
 */
using System;
using UnityEngine;

namespace JallaDex
{
    [Serializable]
    public struct InputLink
    {
        [SerializeField] Node _node;
        [SerializeField] int _index;

        public Node Node {
            get { return _node; }
            set { _node = value; }
        }
        public int Index {
            get { return _index; }
        }

        public PacketProxy GetProxy()
        {
            PacketProxy result = null;
            if (_node != null)
            {
                result = _node.GetOutProxy(_index);
            }
            return result;
        }
    }
}
