/*
 * Plays the star sound once on spawn and hides the renderer one second later.
 */
using UnityEngine;
using System.Collections;

public class RainbowEffect : MonoBehaviour {
    public AudioClip starClip;

    IEnumerator Start () {
        audio.PlayOneShot(starClip);
        yield return new WaitForSeconds(1.0f);
        renderer.enabled = false;
    }
}
