/*
 * Drops a box to height 1 when it starts, then swaps the box child for a smoke effect, tells
 * TownController where it landed, and destroys itself.
 */
using UnityEngine;

public class DroneBoxObject : ObjectBase {

	public void Awake() {
		
	}

    public void Start()
    {
        var boxInner = this.transform.Find("box").gameObject;
        var smokeEffect = this.transform.Find("DroneBoxSmokePuff").gameObject;

        Vector3 landingPosition = new Vector3(this.transform.position.x, 1f, this.transform.position.z);
        var landingDuration = 0.5f;
        var landingStart = 0f;
        iTween.MoveTo(this.gameObject, iTween.Hash(
            "position", landingPosition,
            "time", landingDuration,
            "delay", landingStart,
            "easeType", iTween.EaseType.easeInQuad,
            "onstart", (System.Action<object>)(newVal => {
            }),
            "oncomplete", (System.Action<object>)(newVal => {
                boxInner.SetActive(false);
                smokeEffect.SetActive(true);
                SingletonBehaviour<TownController>.Instance.DroneBoxLanded(this.transform.position);
            })
        ));

        // This RotateTo has no rotation value; it acts as a timer of 2 seconds, four times the
        // landing duration, before Destroy runs.
        iTween.RotateTo(this.gameObject, iTween.Hash(
            "time", landingStart + (landingDuration * 4),
            "oncomplete", (System.Action<object>)(newVal => {
                Destroy(this.gameObject);
            })
        ));
    }

}
