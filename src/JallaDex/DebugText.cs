/*
 * Copies the assigned node's ToString output into the sibling UI Text every frame, and does
 * nothing while either reference is missing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JallaDex
{
    public class DebugText : MonoBehaviour
    {
        Text _text;

        [SerializeField]
        Node _node;

        void Awake()
        {
            _text = GetComponent<Text>();
        }

        void Update()
        {
            if (_text != null && _node != null)
            {
                _text.text = _node.ToString();
            }
        }
    }
}
