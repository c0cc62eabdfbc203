/*
 * Pulses the alpha of a light under a box according to the parent's BoxController, keeping the
 * material's original colour.
 */
using UnityEngine;

public class BoxLight : MonoBehaviour
{

    // fields
    float r, g, b;

    BoxController boxController;


    
    // methods
    void Awake()
    {
        r = renderer.material.color.r;
        g = renderer.material.color.g;
        b = renderer.material.color.b;

        boxController = transform.parent.gameObject.GetComponent(typeof(BoxController)) as BoxController;
    }

    void Update()
    {
        // Locked boxes hold a dim 0.2 alpha; unlocked ones swing between 0.1 and 1.1 about every
        // 2.1 seconds.
        if (boxController.IsLocked())
        {
            renderer.material.color = new Color(r, g, b, 0.2f);
        }
        else
        {
            renderer.material.color = new Color(r, g, b, Mathf.Sin(Time.time * 3) * 0.5f + 0.6f);
        }
    }
    
}
