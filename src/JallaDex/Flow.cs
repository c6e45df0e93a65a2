/*
 * Groups the Node components under this GameObject into one flow. It gathers them on Awake,
 * registers them with JallaDexManager while enabled, and can save or restore all their states as
 * one JSON list of per-node strings. The state captured on Awake is kept so that Clear can return
 * every node to it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JallaDex
{
    public class Flow : MonoBehaviour
    {
        [SerializeField] string _id;
        List<Node> _nodes = new List<Node>();
        string _initalState;

        /// <summary>
        /// Node references are gathered before the snapshot is taken. Unity runs Awake before
        /// OnEnable, so the list is filled by the time the nodes are registered.
        /// </summary>
        void Awake()
        {
            InitNodeReferences();
            _initalState = SaveStateToString();
            if (!string.IsNullOrEmpty(_id))
            {
                Transient.SetObject(_id, this);
            }
        }

        public void InitNodeReferences()
        {
            _nodes.Clear();
            GetComponentsInChildren(_nodes);
        }

        public void Clear()
        {
            RestoreStateFromString(_initalState);
        }

        void OnEnable()
        {
            JallaDexManager.RegisterNodes(_nodes);
        }

        void OnDisable()
        {
            JallaDexManager.UnregisterNodes(_nodes);
        }

        /// <summary>
        /// Returns null both when no node has the id and when the match is not a T; only the first
        /// case logs a warning.
        /// </summary>
        public T FindNode<T>(string id) where T : Node
        {
            var result = _nodes.Find(x => x.Id == id);
            if (result == null)
            {
                Debug.LogWarningFormat("Flow.FindNode - Failed to find node with id '{0}'", id);
            }
            return result as T;
        }

        public string SaveStateToString()
        {
            var strings = new List<string>();
            for (int i = 0; i < _nodes.Count; ++i)
            {
                var str = _nodes[i].SerializeToString();
                strings.Add(str);
            }
            return JsonHelper.ToJson(strings);
        }

        /// <summary>
        /// Entries are applied by position, so the child node order must match the order at save
        /// time. A count mismatch logs an error and applies nothing.
        /// </summary>
        public void RestoreStateFromString(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            var strings = JsonHelper.FromJsonList<string>(json);
            if (_nodes.Count != strings.Count)
            {
                Debug.LogErrorFormat("Flow.RestoreStateFromString nodes.Count ({0}) != states.Count({1})", _nodes.Count, strings.Count);
                return;
            }
            for (int i = 0; i < _nodes.Count; ++i)
            {
                _nodes[i].SerializeFromString(strings[i]);
            }
        }
    }
}
