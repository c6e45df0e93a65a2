/*
 * A singleton that starts flocks by payload id and relays their events through static signals. It
 * looks up a prefab and target registered in Transient under the id, takes a Flock from a pool,
 * wires its callbacks and starts it. When the flock completes, it is unwired and pooled again.
 * Icons are parented under this object and share one prefab pool.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class Flocker : SingletonBehaviour<Flocker>
{
    public static System.Action<Flock, FlockPrefab> sigOnFlockItemBegin;
    public static System.Action<Flock, FlockPrefab> sigOnFlockItemEnd;
    public static System.Action<Flock> sigOnFlockBegin;
    public static System.Action<Flock> sigOnFlockEnd;

    private Pool<Flock> _flockPool = new Pool<Flock>(true);
    private MultiPrefabPool<FlockPrefab> _itemPool = new MultiPrefabPool<FlockPrefab>();

    protected override void Awake()
    {
        base.Awake();

        // FlockPrefab.Clear wipes the payload and deactivates the icon.
        _itemPool.ClearFunc = x =>
            {
                x.Clear();
            };
    }

    private void ConnectFlockCallbacks(Flock flock, bool connect)
    {
        if (connect)
        {
            flock.sigOnFlockItemBegin += OnFlockItemBegin;
            flock.sigOnFlockItemEnd += OnFlockItemEnd;
            flock.sigFlockCompleted += OnFlockCompleted;
        }
        else
        {
            flock.sigOnFlockItemBegin -= OnFlockItemBegin;
            flock.sigOnFlockItemEnd -= OnFlockItemEnd;
            flock.sigFlockCompleted -= OnFlockCompleted;
        }
    }

    public Flock StartFlockFromWorld(Vector3 worldPosition, string payloadId, double payloadValue, System.Object userData = null)
    {
        Flock flock = null;
        Canvas canvas = Transient.GetObject<Canvas>("MAIN_CANVAS");
        Camera worldCamera = Transient.GetObject<Camera>("WORLD_CAMERA");

        if (worldCamera != null && canvas != null)
        {
            Vector3 screenpos = worldCamera.WorldToScreenPoint(worldPosition);
            // Puts the point at the canvas plane's depth, so the canvas camera maps it to the same
            // screen spot on the UI.
            screenpos.z = canvas.planeDistance;
            Vector3 pos = canvas.worldCamera.ScreenToWorldPoint(screenpos);

            flock = StartFlock(pos, payloadId, payloadValue, userData);
        }

        // Stays null when the canvas or world camera is not registered; then nothing is started or
        // credited.
        return flock;
    }

    public Flock StartFlockFromUI(RectTransform startTransform, string payloadId, double payloadValue, System.Object userData = null)
    {
        Vector3 startPosition = startTransform.GetWorldCenter();
        return StartFlock(startPosition, payloadId, payloadValue, userData);
    }

    private Flock StartFlock(Vector3 startPosition, string payloadId, double payloadValue, System.Object userData = null)
    {
        Flock flock = null;

        // Example: an id of COINS looks up COINS_FLOCK_PREFAB and COINS_FLOCK_TARGET.
        FlockPrefab itemPrefab = Transient.GetObject<FlockPrefab>(payloadId + "_FLOCK_PREFAB");
        RectTransform endTransform = Transient.GetObject<RectTransform>(payloadId + "_FLOCK_TARGET");

        if (itemPrefab != null && endTransform != null)
        {
            flock = _flockPool.Take();
            flock.Init(_itemPool, transform);
            // Connected before Start, which spawns items and raises their begin events right away.
            ConnectFlockCallbacks(flock, true);
            flock.Start(itemPrefab, startPosition, endTransform, payloadId, payloadValue, userData);

            if (sigOnFlockBegin != null)
            {
                // Fires after the items' begin events, since Start has already spawned them.
                sigOnFlockBegin(flock);
            }
        }
        else if (!string.IsNullOrEmpty(payloadId))
        {
            // Without a prefab or target the value is credited at once, so it is not lost.
            StatsManager.UpdateStat(payloadId, payloadValue);
        }

        return flock;
    }

    private void OnFlockCompleted(Flock flock)
    {
        if (sigOnFlockEnd != null)
        {
            sigOnFlockEnd(flock);
        }

        // Unwiring before pooling keeps a reused flock from raising each event twice.
        ConnectFlockCallbacks(flock, false);
        _flockPool.Return(flock);
    }

    private void OnFlockItemBegin(Flock flock, FlockPrefab item)
    {
        if (sigOnFlockItemBegin != null)
        {
            sigOnFlockItemBegin(flock, item);
        }
    }

    private void OnFlockItemEnd(Flock flock, FlockPrefab item)
    {
        if (sigOnFlockItemEnd != null)
        {
            sigOnFlockItemEnd(flock, item);
        }
    }
}
