/*
 * Toggles a box between normal and locked: locking swaps in the locked material and retags the
 * object "lock", and unlocking restores the normal material and the tag captured in Awake.
 */
using UnityEngine;

public class BoxController : MonoBehaviour
{

    // fields
    public Material normalMaterial;
    public Material lockedMaterial;
    bool isLocked = false;
    string colorTag = string.Empty;



    // methods
    void Awake()
    {
        colorTag = gameObject.tag;
    }

    void Lock()
    {
        isLocked = true;
        gameObject.tag = "lock";

        renderer.material = lockedMaterial;
    }

    void UnLock()
    {
        isLocked = false;
        gameObject.tag = colorTag;

        renderer.material = normalMaterial;
    }

    public bool IsLocked()
    {
        return isLocked;
    }
    
}
