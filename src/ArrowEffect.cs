/*
 * Plays a brief expanding fade: each frame the object's x and z scale grow by 20 per second and
 * its alpha falls from 1, until 0.4 seconds pass and it destroys itself.
 */
using UnityEngine;

public class ArrowEffect : MonoBehaviour
{
    float lifeTime = 0.4f;
    float currentTime;
    float speed = 20f;
    float alpha = 1f;

    Vector3 scale;

    void Start()
    {
        scale = transform.localScale;
    }

    void Update()
    {
        scale.x += Time.deltaTime * speed;
        scale.z += Time.deltaTime * speed;
        alpha -= Time.deltaTime / lifeTime;
        currentTime += Time.deltaTime;

        if (currentTime < lifeTime)
        {
            transform.localScale = scale;
            renderer.material.color = new Color(1f, 1f, 1f, alpha);
        }
        else
        {
            Destroy(gameObject);
        }

    }
}
