/*
 * Splits one payload value across up to _maxItems pooled icons that fly from a start point to a
 * target, and reports when each icon begins and ends and when all are done. Init must come first
 * to supply the pool and parent. Start spawns every item at once, and each item's sigFinished
 * returns it to the pool until none remain, which completes the flock.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class Flock
{
    public System.Action<Flock, FlockPrefab> sigOnFlockItemBegin;
    public System.Action<Flock, FlockPrefab> sigOnFlockItemEnd;
    public System.Action<Flock> sigFlockCompleted;

    private List<FlockPrefab> _items = new List<FlockPrefab>();
    public List<FlockPrefab> Items { get { return _items; } }

    private int _maxItems = 100;
    /// <summary>
    /// Only the first this many items of a flock play their finish sound.
    /// </summary>
    private int _maxSoundItems = 5;

    private Transform _worldParent;
    private MultiPrefabPool<FlockPrefab> _itemPool;
    private Vector3 _startPos;
    private RectTransform _endTransform;
    private FlockPrefab _itemPrefab;

    public void Init(MultiPrefabPool<FlockPrefab> itemPool, Transform worldParent)
    {
        _itemPool = itemPool;
        _worldParent = worldParent;
    }

    public void Clear()
    {
        _items.Clear();
        _startPos = Vector3.zero;
        _itemPrefab = null;
    }

    public void Start(FlockPrefab itemPrefab, Vector3 startPosition, RectTransform endTransform, string payloadId, double payloadValue, System.Object userData)
    {
        if (_itemPool == null)
        {
            Debug.LogError("Flock.Start called before Init!");
            return;
        }

        _itemPrefab = itemPrefab;
        _startPos = startPosition;
        _endTransform = endTransform;

        // Example: a payload of 250 at a ratio of 100 gives ceil(2.5) = 3 items, each worth
        // floor(250/3) = 83, and the last item takes the remaining 84. The count is kept between
        // 1 and _maxItems, so a zero payload still sends one item and the flock completes.
        int itemCount = (int)Math.Ceiling(payloadValue / itemPrefab.ItemToValueRatio);
        // A payload of 1000 at a ratio of 1 asks for 1000 items and is capped at 100, each worth
        // 10.
        itemCount = Mathf.Clamp(itemCount, 1, _maxItems);

        double valueLeft = payloadValue;
        double itemValue = Math.Floor(payloadValue / itemCount);

        for (int i = 0; i < itemCount; ++i)
        {
            if (i == itemCount - 1)
            {
                // The last item takes whatever is left, so the item values add up to the payload
                // despite the floor.
                itemValue = valueLeft;
            }

            SpawnItem(payloadId, itemValue, userData, i < _maxSoundItems);

            valueLeft -= itemValue;
        }
    }

    private void SpawnItem(string payloadId, double payloadValue, System.Object userData, bool playSound)
    {
        FlockPrefab item = _itemPool.Take(_itemPrefab);
        item.gameObject.SetActive(true);
        item.transform.SetParent(_worldParent);
        item.transform.position = _startPos;
        item.transform.localScale = Vector3.one;
        item.Init(_startPos, _endTransform, payloadId, payloadValue, userData, playSound);
        // The pooled item may be reused, so this subscription is undone in OnItemFinished before
        // the item goes back.
        item.sigFinished += OnItemFinished;
        _items.Add(item);

        if (sigOnFlockItemBegin != null)
        {
            sigOnFlockItemBegin(this, item);
        }
    }

    private void OnItemFinished(FlockPrefab item)
    {
        if (sigOnFlockItemEnd != null)
        {
            // Listeners see the item before it leaves _items and returns to the pool.
            sigOnFlockItemEnd(this, item);
        }

        item.sigFinished -= OnItemFinished;
        _items.Remove(item);
        _itemPool.Return(item);

        if (_items.Count == 0)
        {
            if (sigFlockCompleted != null)
            {
                sigFlockCompleted(this);
            }
        }
    }
}
