using UnityEngine;
using UnityEngine.UI;

//THIS SCRIPT CONNECTS THE CONTROLLER WITH THE UI OBJECTS (IT GETS THEIR VALUES AND ASSIGNS THEM TO THE ANIMATION VARIABLES)
[DisallowMultipleComponent]
public class UI : MonoBehaviour
{
    //POSITION (X)

    public void UnlockPosX (bool Var) //IF THE TOGGLE IS CHANGED, THIS METHOD EXECUTES
    {
        // ContainerMove MUST BE ON THIS SAME OBJECT. IT IS LOOKED UP ON EVERY CALL, NOT CACHED.
        GetComponent<ContainerMove>().UnlockPosX = Var; //ASSIGN THE VALUE TO THE 'UnlockPosX' MEMBER OF 'ContainerMove.cs'
    }

    //POSITION (Z)

    public void UnlockPosZ (bool Var) //IF THE TOGGLE IS CHANGED, THIS METHOD EXECUTES
    {
        GetComponent<ContainerMove> ().UnlockPosZ = Var; //ASSIGN THE VALUE TO THE 'UnlockPosZ' MEMBER OF 'ContainerMove.cs'
    }

    //LIQUID AMOUNT

    public void LiquidAmount (float Var) //IF THE SEPARATOR IS MOVED, THIS METHOD EXECUTES
    {
        // ContainerManager MUST ALSO BE ON THIS OBJECT. EVERY HANDLER BELOW DEPENDS ON IT.
        GetComponent<ContainerManager>().LiquidBehavior.Amount = Var; //ASSIGN THE VALUE TO THE 'LiquidBehavior.Amount' MEMBER OF 'ContainerManager.cs'
    }

    //LIQUID COLOR R

    public void LiquidColorR (float Var) //IF THE SEPARATOR IS MOVED, THIS METHOD EXECUTES
    {
        // DIVIDING BY 255 TURNS A 0-255 VALUE INTO A 0-1 CHANNEL: 255 GIVES 1, 128 GIVES ABOUT
        // 0.502. NOTHING CLAMPS VALUES OUTSIDE THAT RANGE.
        GetComponent<ContainerManager> ().Colors.Liquid.Color.r = Var / 255; //ASSIGN THE VALUE TO THE 'Liquid.Color.r' MEMBER OF 'ContainerManager.cs' 
    }

    //LIQUID COLOR G

    public void LiquidColorG (float Var) //IF THE SEPARATOR IS MOVED, THIS METHOD EXECUTES
    {
        GetComponent<ContainerManager> ().Colors.Liquid.Color.g = Var / 255; //ASSIGN THE VALUE TO THE 'Liquid.Color.g' MEMBER OF 'ContainerManager.cs' 
    }

    //LIQUID COLOR B

    public void LiquidColorB (float Var) //IF THE SEPARATOR IS MOVED, THIS METHOD EXECUTES
    {
        GetComponent<ContainerManager> ().Colors.Liquid.Color.b = Var / 255; //ASSIGN THE VALUE TO THE 'Liquid.Color.b' MEMBER OF 'ContainerManager.cs' 
    }

    //GLASS COLOR R

    public void GlassColorR (float Var) //IF THE SEPARATOR IS MOVED, THIS METHOD EXECUTES
    {
        // SAME 0-255 TO 0-1 SCALING AS THE LIQUID CHANNELS.
        GetComponent<ContainerManager> ().Colors.Glass.Color.r = Var / 255; //ASSIGN THE VALUE TO THE 'Glass.Color.r' MEMBER OF 'ContainerManager.cs' 
    }

    //GLASS COLOR G

    public void GlassColorG (float Var) //IF THE SEPARATOR IS MOVED, THIS METHOD EXECUTES
    {
        GetComponent<ContainerManager> ().Colors.Glass.Color.g = Var / 255; //ASSIGN THE VALUE TO THE 'Glass.Color.g' MEMBER OF 'ContainerManager.cs' 
    }

    //GLASS COLOR B

    public void GlassColorB (float Var) //IF THE SEPARATOR IS MOVED, THIS METHOD EXECUTES
    {
        GetComponent<ContainerManager> ().Colors.Glass.Color.b = Var / 255; //ASSIGN THE VALUE TO THE 'Glass.Color.b' MEMBER OF 'ContainerManager.cs' 
    }

    //ENABLED STATIC ANIMATION

    public void EnableStaticAnimation (bool Var) 
    {
        GetComponent<ContainerManager>().UseStaticAnimation = Var; //ASSIGN THE VALUE TO THE 'UseStaticAnimation' MEMBER OF 'ContainerManager.cs' 
        // SETTING isOn FIRES THE 'Enable Physics' CALLBACK ONLY IF THE VALUE CHANGES, SO
        // EnablePhysicsAnimation RUNS ONCE AND THE TWO MODES STAY OPPOSITE. FIND SEES ONLY ACTIVE
        // OBJECTS, SO A RENAMED OR HIDDEN TOGGLE THROWS A NULL REFERENCE.
        GameObject.Find ("Enable Physics").GetComponent<Toggle> ().isOn = !Var;
    }

    //SLICE HEIGHT

    public void SliceHeight (float Var) //IF THE SEPARATOR IS MOVED, THIS METHOD EXECUTES
    {
        GetComponent<ContainerManager>().LiquidBehavior.OnStaticAnimation.SliceHeight = Var; //ASSIGN THE VALUE TO THE 'SliceHeight' MEMBER OF 'ContainerManager.cs' 
    }

    //SLICE SPEED

    public void SliceSpeed (float Var) //IF THE SEPARATOR IS MOVED, THIS METHOD EXECUTES
    {
        GetComponent<ContainerManager>().LiquidBehavior.OnStaticAnimation.SliceSpeed = Var; //ASSIGN THE VALUE TO THE 'SliceSpeed' MEMBER OF 'ContainerManager.cs' 
    }

    //ENABLED PHYSICS ANIMATION
    public void EnablePhysicsAnimation (bool Var) 
    {
        GetComponent<ContainerManager>().UsePhysicsAnimation = Var; //ASSIGN THE VALUE TO THE 'UsePhysicsAnimation' MEMBER OF 'ContainerManager.cs' 
        // MIRROR OF EnableStaticAnimation: THE 'Enable Static' TOGGLE GETS THE OPPOSITE VALUE, AND
        // ITS CALLBACK CHANGES NOTHING FURTHER.
        GameObject.Find ("Enable Static").GetComponent<Toggle> ().isOn = !Var;
    }

    //DENSITY MOVE

    public void DensityMoving (float Var) //IF THE SEPARATOR IS MOVED, THIS METHOD EXECUTES
    {
        GetComponent<ContainerManager>().LiquidBehavior.OnPhysicsAnimation.DensityMoving = Var; //ASSIGN THE VALUE TO THE 'DensityMoving' MEMBER OF 'ContainerManager.cs' 
    }

    //DENSITY DIRECTION

    public void DensityDirection (float Var) //IF THE SEPARATOR IS MOVED, THIS METHOD EXECUTES
    {
        GetComponent<ContainerManager>().LiquidBehavior.OnPhysicsAnimation.DensityDirection = Var; //ASSIGN THE VALUE TO THE 'DensityDirection' MEMBER OF 'ContainerManager.cs' 
    }

    //WEIGHT

    public void Weight (float Var) //IF THE SEPARATOR IS MOVED, THIS METHOD EXECUTES
    {
        GetComponent<ContainerManager>().LiquidBehavior.OnPhysicsAnimation.Weight = Var; //ASSIGN THE VALUE TO THE 'Weight' MEMBER OF 'ContainerManager.cs' 
    }
}
