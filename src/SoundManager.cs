/*
 * Plays background music and persists across scenes. PlayBGM picks a clip, resets the volume to 1
 * and loops it. FadeOutBGM starts a linear fade that Update runs over fadeOutTime seconds until
 * the volume reaches zero, which IsVolumeZero reports. The m key toggles mute.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {
    public enum KindOfMusic {Title, Playing, Result};

    public AudioClip title;
    public AudioClip playing;
    public AudioClip result;

    private bool bgmFadeOut = false;               // BGMフェードアウト中
    private float fadeOutTime = 1.0f;

    private void Awake () {
        DontDestroyOnLoad(this);
    }

    void Start () {
	}

    void Update () {
        if (Input.GetKeyUp("m")) {
            audio.mute = !audio.mute;
        }

        if (bgmFadeOut) {
            // With a one-second fade at 60 fps each frame lowers the volume by about 0.017; the
            // last step snaps to exactly 0 so that IsVolumeZero's equality check can succeed.
            if (audio.volume - Time.deltaTime/fadeOutTime > 0) {
                audio.volume -= Time.deltaTime/fadeOutTime;
            } else {
                audio.volume = 0;
                bgmFadeOut = false;
            }
        }
    }

    public bool IsVolumeZero () {
        return audio.volume == 0;
    }

    public void FadeOutBGM () {
        bgmFadeOut = true;
    }

    public void PlayBGM (KindOfMusic kom) {
        audio.volume = 1.0f;

        switch (kom) {
            case KindOfMusic.Title :
                audio.clip = title;
                break;
            case KindOfMusic.Playing :
                audio.clip = playing;
                break;
            case KindOfMusic.Result :
                audio.clip = result;
                break;
            default :
                audio.clip = null;
                break;
        }
        audio.loop = true;
        audio.Play();
    }

    public void SetFadeOutTime (float t) {
        fadeOutTime = t;
    }
}
