/*
 * Drives a building's hit reactions and visual effects through iTween. A hit on a serum machine
 * outside the "Main" scene toggles its filled state. Any other hit plays a big bounce and, when
 * TutorialController allows it, moves the camera to the building and raises sigActivated once
 * _activateTimer finishes. Awake caches the start scale, the optional particle children and the
 * zoom anchor that the other methods rely on. Bounce, BounceLoop and BounceTween share
 * __animatingBounceLoop, so a one-shot bounce neither replaces a running loop nor resets its
 * scale.
 */
using UnityEngine;

public class BuildingObject : ObjectBase {

    public BuildingType type;
    public GameObject[] garages;
    public Material[] materials;

    /// <summary>
    /// Multiplier applied to __startScale when a one-shot bounce starts or ends; SetBouncing(false)
    /// restores plain __startScale instead.
    /// </summary>
    public float scale = 1;

    GameObject __model;
    /// <summary>
    /// Scale captured in Awake; every bounce path returns the model to it, times scale for one-shot
    /// bounces.
    /// </summary>
    Vector3 __startScale;
    /// <summary>
    /// True while the looping ScaleTo from BounceLoop runs; it blocks big bounces and stops
    /// BounceTween's completion from resetting scale.
    /// </summary>
    bool __animatingBounceLoop;
    GameObject __bubblesParticleEffect;
    GameObject __liquidParticleEffect;
    GameObject __liquidParticleEffect2;
    Transform _zoomObject;

    public System.Action<BuildingObject> sigActivated;
    /// <summary>
    /// Started from WasHit; its sigFinished handler, added in Awake, passes this building to
    /// sigActivated listeners.
    /// </summary>
    private EasyTimer _activateTimer = new EasyTimer(.35f);

    public void Awake() {
        __allowHit = true;
        __model = this.gameObject;
        __startScale = transform.localScale;

        // Particle children are optional: each is cached and hidden only if found, so later code
        // null-checks them. Serum machines use Bubbles, Liquid and Liquid2, while research
        // buildings reuse __liquidParticleEffect for bottle/LiquidBottle.
        if (type == BuildingType.SERUM_MACHINE) {
            if (transform.Find("Bubbles")) {
                __bubblesParticleEffect = transform.Find("Bubbles").gameObject;
                __bubblesParticleEffect.SetActive(false);
            }
            if (transform.Find("Liquid")) {
                __liquidParticleEffect = transform.Find("Liquid").gameObject;
                __liquidParticleEffect.SetActive(false);
            }
            if (transform.Find("Liquid2")) {
                __liquidParticleEffect2 = transform.Find("Liquid2").gameObject;
                __liquidParticleEffect2.SetActive(false);
            }
        } else if (type == BuildingType.BLD_RESEARCH) {
            if (transform.Find("bottle/LiquidBottle")) {
                __liquidParticleEffect = transform.Find("bottle/LiquidBottle").gameObject;
                __liquidParticleEffect.SetActive(false);
            }
        }

        // Null when there is no zoom_pos child, which makes ZoomToBuilding do nothing.
        _zoomObject = transform.Find("zoom_pos");

        _activateTimer.sigFinished += () => {
            if (sigActivated != null) sigActivated(this);
        };
    }

    public void OnEnable () {
        AddListeners();
    }

    public void OnDisable () {
        RemoveListeners();
    }

    protected override void WasHit () {
        // Outside the "Main" scene a serum machine with a liquid effect acts as a switch: each hit
        // flips SetFull based on whether the liquid effect is currently active.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Main" && type == BuildingType.SERUM_MACHINE
            && __liquidParticleEffect != null)
		{
			SetFull(!__liquidParticleEffect.activeSelf);
		} 
        else 
        {
			Bounce (false, false, true);

			//check if you are valid building to interact with in tutorial
			bool shouldActivate = SingletonBehaviour<TutorialController>.Instance.HandleBuildingObjectHit (this);
			if (shouldActivate) {
				ZoomToBuilding ();
				_activateTimer.Start ();
			}
		}
	}


	public void ZoomToBuilding() {
		
		if (_zoomObject != null) {
			SingletonBehaviour<TownController>.Instance.MoveCamera (_zoomObject.position);
		}
	}

    public Vector3 GetProjectilePos() {
        return this.transform.Find("projectile_pos").position;
    }

    public void UpdateMaterial(int buildingIndex) {
        
        if(materials.Length == 0) {
            return;
        }
        
        // Wraps the index into the array, e.g. index 5 with 3 materials picks materials[2].
        int newMaterialIndex = buildingIndex % materials.Length;
        Material newMaterial = materials[newMaterialIndex];
        GameObject plot = this.transform.Find("plot/house").gameObject;
        plot.GetComponent<Renderer>().material = newMaterial;
    }

	public void SetBouncing(bool animate) {

		// Looping turns on the bubbles and a named ScaleTo; stopping finds the tween by the same
		// "BounceLoop" + name and snaps scale back to __startScale.
		__animatingBounceLoop = animate;

		if (__animatingBounceLoop) {
            if (__bubblesParticleEffect != null) {
                __bubblesParticleEffect.SetActive(true);
            }
			BounceLoop(this.name);
		} else { 
            if (__bubblesParticleEffect != null) {
                __bubblesParticleEffect.SetActive(false);
            }
			iTween.StopByName(__model, "BounceLoop" + this.name);
			__model.transform.localScale = __startScale;
		}
	}

    public void SetFull(bool full) {
        // The vat and bottle branches are independent: a building with both children shakes both
        // and shares __liquidParticleEffect between them. Each shake is a named pingPong loop so
        // the false branch can stop it by name.
        if(this.transform.Find("plot/vat")) {
            GameObject vat = this.transform.Find("plot/vat").gameObject;
            if(full) {
                iTween.ShakePosition(vat, iTween.Hash(
                    "name", "VatShakeLoop" + this.name,
                    "amount", (new Vector3(0.2f, 0f, 0.2f)),
                    "time", 1.5f,
                    "delay", 0f,
                    "easetype", "linear",
                    "looptype", iTween.LoopType.pingPong
                ));
                if (__liquidParticleEffect != null) {
                    __liquidParticleEffect.SetActive(true);
                }
                if (__liquidParticleEffect2 != null) {
                    __liquidParticleEffect2.SetActive(true);
                }
                
            } else {
                // The vat branch turns liquid effects on with the shake and off when it stops.
                iTween.StopByName(vat, "VatShakeLoop" + this.name);
                if (__liquidParticleEffect != null) {
                    __liquidParticleEffect.SetActive(false);
                }
                if (__liquidParticleEffect2 != null) {
                    __liquidParticleEffect2.SetActive(false);
                }
            }
        }

        if(this.transform.Find("bottle")) {
            GameObject bottle = this.transform.Find("bottle").gameObject;
            if(full) {
                iTween.ShakePosition(bottle, iTween.Hash(
                    "name", "ResearchShakeLoop" + this.name,
                    "amount", (new Vector3(0.05f, 0.1f, 0.05f)),
                    "time", 0.3f,
                    "delay", 0f,
                    "easetype", "linear",
                    "looptype", iTween.LoopType.pingPong
                ));
                
                if (__liquidParticleEffect != null) {
                    __liquidParticleEffect.SetActive(true);
                }
                
            } else {
                iTween.StopByName(bottle, "ResearchShakeLoop" + this.name);
                if (__liquidParticleEffect != null) {
                    __liquidParticleEffect.SetActive(false);
                }
                
            }
        }
    }

    public void Bounce (bool quick = false, bool reverse = false, bool big = false) {
		// Any iTween component on the model means a tween is already running, including the bounce
		// loop, so a new bounce is ignored instead of stacking.
		iTween tween = __model.GetComponent<iTween> ();
		if (tween != null) {
			return;
		}

		if (big && __animatingBounceLoop == true) {
			return;
		}

        if (__animatingBounceLoop == false) {
            iTween.Stop(__model);
        }
		
		__model.transform.localScale = __startScale * scale;
		// This MoveTo carries no position; it is used to run BounceTween from its oncomplete after
		// a 0.01 tween.
		iTween.MoveTo (this.gameObject, iTween.Hash (
			"time", 0.01f,
			"oncomplete", (System.Action<object>)(newVal => {
				BounceTween(quick, reverse, big);
			})
		)
		);
	}

	/// <summary>
	/// Scales toward the fixed local scale (1, 1.15, 1), not one relative to __startScale. Each
	/// call picks a random duration between 0.3 and 0.9, so buildings drift out of step.
	/// </summary>
	void BounceLoop(string name) {
		iTween.ScaleTo (__model, iTween.Hash (
            "name", "BounceLoop" + name,
			"scale", new Vector3 (1, 1.15f, 1),
			"time", Random.Range(0.3f, 0.9f),
            "easetype", "linear",
            "looptype", "pingPong",
            "islocal", true
		));		
	}

	void BounceTween(bool quick = false, bool reverse = false, bool big = false) {
		// Amount and time are set in order: big sets 0.8, quick then overrides to 0.15 over 0.15,
		// and reverse negates the amount and adds a 0.2 delay. A hit from WasHit gives 0.8 over
		// 0.35; quick plus reverse gives -0.15 over 0.15 after 0.2.
		float amount = 0.2f;

		if (big) {
			amount = 0.8f;
		}

		float time = 0.35f;
		float delay = 0.0f;
		if (quick) {
			amount = 0.15f;
			time = 0.15f;
		}

		if (reverse) {
			amount = -amount;
			delay = 0.2f;
		}
			
		iTween.PunchScale (__model, iTween.Hash (
            "name", "BounceObject" + this.name,
			"amount", (new Vector3 (0, amount, 0)),
			"time", time,
			"delay", delay,
			"oncomplete", (System.Action<object>)(newVal => {
				// Resets scale only if no loop started meanwhile, so a running loop's animated
				// scale is left alone.
				if(__animatingBounceLoop == false) {
					__model.transform.localScale = __startScale * scale;
				}
			})	
		));
	}
    
}
