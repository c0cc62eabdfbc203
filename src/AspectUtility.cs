/*
 * Once at start, fits the main camera's viewport to a height-to-width ratio of 0.75 by centring it
 * between bars, then removes this component.
 */
using UnityEngine;

public class AspectUtility : MonoBehaviour
{
    void Start ()
    {
        Camera camera = Camera.mainCamera;

        float baseAspectRatio = 0.75f;
        float nowAspectRatio = (float)Screen.height / Screen.width;
        Debug.Log("base" + baseAspectRatio + " now" + nowAspectRatio);

        float width;

        // A 1920x1080 screen gives 0.5625, so width is 0.75 and the viewport starts at x 0.125.
        if (baseAspectRatio > nowAspectRatio)
        {
            width = nowAspectRatio / baseAspectRatio;
            camera.rect = new Rect((1f - width) * 0.5f, 0f, width, 1f);
        }
        else
        {
            width = baseAspectRatio / nowAspectRatio;
            camera.rect = new Rect(0f, (1f - width) * 0.5f, 1f, width);
        }

        Destroy(this);
    }

    void Update()
    {
    }
}
