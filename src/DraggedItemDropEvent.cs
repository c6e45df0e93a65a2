/*
 * Inspector-serializable UnityEvent passing a DraggableItem, a DragReceiver and a GameObject to
 * listeners.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class DraggedItemDropEvent : UnityEvent<DraggableItem, DragReceiver, GameObject> {}
