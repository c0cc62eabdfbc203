/*
 * Shows a three-page how-to-play screen with PREV, NEXT and GO TITLE buttons drawn by the
 * immediate-mode GUI. Start works out each page's drawn size once. OnGUI rebuilds the button style
 * and draws the current page on every GUI event. Its buttons either change the page or start
 * GoTitle, which fades the title button, waits for DisplayEffects to black out the screen and then
 * loads the title scene.
 */
using UnityEngine;
using System.Collections;

public class HowToPlayScript : MonoBehaviour {
    public Texture2D[] howto;
    public Texture2D button;
    public AudioClip buttonClip;
    private GUIStyle buttonStyle;
    private float buttonWidth;
    private float buttonHeight;
    /// <summary>
    /// Filled in Start and fixed at three entries, so howto must hold at least three textures.
    /// </summary>
    private float[] howtoWidth;
    private float[] howtoHeight;
    /// <summary>
    /// One-based current page, kept between 1 and 3 by the button checks.
    /// </summary>
    private int page = 1;
    private float prevButtonAlpha = 1.0f;
    private float nextButtonAlpha = 1.0f;
    private float titleButtonAlpha = 1.0f;
    /// <summary>
    /// Set when GoTitle starts, so further clicks cannot start a second scene change.
    /// </summary>
    private bool isGoingTitle = false;

    void Start () {
        howtoWidth = new float[3];
        howtoHeight = new float[3];
        for (int i = 0; i < howtoWidth.Length; i++) {
            howtoHeight[i] = Screen.height;
            // Scales each page to the full screen height and keeps its aspect ratio, so a 1024x768
            // texture on a 1080-pixel-high screen is drawn 1440 wide.
            howtoWidth[i] = howtoHeight[i] / howto[i].height * howto[i].width;
        }
    }

    void OnGUI () {
        buttonWidth = Screen.width * 0.2f;
        buttonHeight = buttonWidth / button.width * button.height;
        buttonStyle = new GUIStyle();
        buttonStyle.font = Resources.Load("Fonts/v dub") as Font;
        buttonStyle.fontSize = (int)(Screen.height * 0.027f);
        buttonStyle.normal.textColor = Color.white;
        buttonStyle.normal.background = button;
        buttonStyle.contentOffset = new Vector2(Screen.width*0.05f, (buttonHeight-buttonStyle.fontSize)/2.2f);

        // Centres the page; a page wider than the screen gets a negative x offset and is cropped
        // at both sides.
        switch (page) {
            case 1 :
                GUI.DrawTexture(new Rect((Screen.width-howtoWidth[0])/2.0f, (Screen.height-howtoHeight[0])/2.0f, howtoWidth[0], howtoHeight[0]), howto[0]);
                break;
            case 2 :
                GUI.DrawTexture(new Rect((Screen.width-howtoWidth[1])/2.0f, (Screen.height-howtoHeight[1])/2.0f, howtoWidth[1], howtoHeight[1]), howto[1]);
                break;
            case 3 :
                GUI.DrawTexture(new Rect((Screen.width-howtoWidth[2])/2.0f, (Screen.height-howtoHeight[2])/2.0f, howtoWidth[2], howtoHeight[2]), howto[2]);
                break;
            default :
                break;
        }

        if (page > 1) {
            GUI.color = new Color (1.0f, 1.0f, 1.0f, prevButtonAlpha);
        } else {
            // On the first page PREV is dimmed to 0.3 alpha; it still takes clicks, but the page >
            // 1 check ignores them.
            GUI.color = new Color (1.0f, 1.0f, 1.0f, 0.3f);
        }
        if (GUI.Button (new Rect (Screen.width*0.08f, Screen.height*0.85f, buttonWidth, buttonHeight), "PREV", buttonStyle) && page > 1) {
            page--;
            audio.PlayOneShot(buttonClip);
        }

        if (page < 3) {
            GUI.color = new Color (1.0f, 1.0f, 1.0f, nextButtonAlpha);
        } else {
            GUI.color = new Color (1.0f, 1.0f, 1.0f, 0.3f);
        }
        if (GUI.Button (new Rect (Screen.width*0.35f, Screen.height*0.85f, buttonWidth, buttonHeight), "NEXT", buttonStyle) && page < 3) {
            page++;
            audio.PlayOneShot(buttonClip);
        }

        GUI.color = new Color (1.0f, 1.0f, 1.0f, titleButtonAlpha);
        if (GUI.Button (new Rect (Screen.width*0.7f, Screen.height*0.85f, buttonWidth, buttonHeight), "GO TITLE", buttonStyle)) {
            StartCoroutine("GoTitle");
        }
    }

    IEnumerator GoTitle () {
        if (isGoingTitle) {
            yield break;
        }
        isGoingTitle = true;
        audio.PlayOneShot(buttonClip);
        titleButtonAlpha = 1.0f;
        // Fades the title button from 1 to 0.5 at one unit per second, which takes about half a
        // second.
        while (titleButtonAlpha > 0.5f) {
            yield return new WaitForSeconds(0);
            titleButtonAlpha -= Time.deltaTime;
        }

        DisplayEffects.SetFadeInOutTime(0.5f);
        DisplayEffects.FadeOut();
        // Polls every frame until DisplayEffects reports a black screen, so the scene switch
        // happens while the screen is hidden.
        while (!DisplayEffects.IsBlack()) {
            yield return new WaitForSeconds(0);
        }
        Application.LoadLevel("title");
        DisplayEffects.FadeIn();
    }

    void Update () {
        transform.Rotate(Time.deltaTime * 5, 0, 0);
    }
}
