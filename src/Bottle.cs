/*
 * Wraps one bottle's renderer, its cap object and the BottleObject that moves it along a
 * MotionPath. Each fixed step, OnFixedUpdate advances the mover and reads back its normalised
 * position. When that position first reaches the cap place, the bottle shows its cap and applies
 * its recipe. The method returns true once the position reaches 1.
 */
using UnityEngine;

public class Bottle
{

    private GameObject __gameObject;
    private GameObject __capObject;
    private float __normalisedCapPlace;
    private float __currentMovementPosition;
    private BottleObject __bottleObject;
    private JallaDex.Recipe __recipe;
    private bool __processed;
    
    public BottleRenderer bottleRenderer{
        get{ return __bottleRenderer;}
    }
    /*getters*/
    public GameObject gameObject{
        get{ return __gameObject;}
    }
    //0f = newly instantiated, 1f = passed convayor
    public Bottle(BottleRenderer renderer, MotionPath motionPath, float normalisedCapPlace, JallaDex.Recipe recipe){

        __bottleRenderer = renderer;
        if(__bottleRenderer != null)
        {
            __gameObject = renderer.gameObject;
            __capObject =renderer.GetCapObject();
        }
        __normalisedCapPlace = normalisedCapPlace;
        __recipe = recipe;

        __bottleObject = __gameObject.GetComponent<BottleObject>();
        __bottleObject.SetUp(motionPath);

        // The cap stays hidden from construction until ProcessBottle shows it.
        if ( __capObject != null ) {
            __capObject.SetActive (false);
        }
    }
    public bool OnFixedUpdate(float speed)
    {
        __bottleObject.OnFixedUpdate(speed);
        __currentMovementPosition = __bottleObject.movementPositon;
        // The end check comes before the capping check, so a step that jumps from below the cap
        // place straight to 1 or more returns true without capping.
        if(__currentMovementPosition >= 1f) return true;
        // Capping runs once, since it is marked as processed afterwards.
        if(__currentMovementPosition >= __normalisedCapPlace && !__processed) ProcessBottle();
                
        return false;
    } 
    void ProcessBottle(){
        __processed = true;
        if ( __capObject != null ) {
            __capObject.SetActive(true);
        }

        // The recipe is applied only when both a recipe and a renderer were supplied.
        if ( __recipe != null && __bottleRenderer != null ) {
            __bottleRenderer.SetRecipe ( __recipe );
        }
    }
    private BottleRenderer __bottleRenderer;
}
