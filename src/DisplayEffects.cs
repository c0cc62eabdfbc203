/*
 * Fades a full-screen black texture in and out. The state, fade time and credit flag are static,
 * so callers drive it through FadeIn, FadeOut and NoEffect without a reference. FadeOut settles in
 * Black, which holds alpha at 1 and is what IsBlack reports; the credit image is drawn only then.
 */
using UnityEngine;

public class DisplayEffects : MonoBehaviour
{

    enum DisplayState
    {
        NoEffect = 0,
        FadeIn = 1,
        FadeOut = 2,
        Black = 3
    }

    // fields

    public Texture2D blackTexture, creditTexture;
    float alpha;
    static float fadeInOutTime = 0.5f;
    static DisplayState ds;
    static bool isCredit;
    float creditWidth, creditHeight;



    // methods

    void Awake()
    {
        // Kept across scene loads, so a fade to black can end in the next scene.
        DontDestroyOnLoad(this);

        creditHeight = Screen.height;
        // The credit image fills the screen height and keeps its aspect: a 1024x768 texture on a
        // 720-high screen is 960 wide.
        creditWidth = Screen.height * 1.0f / creditTexture.height * creditTexture.width;
    }

    void OnGUI()
    {
        GUI.depth = 0;

        GUI.color = new Color(1f, 1f, 1f, alpha);
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), blackTexture);

        // credit
        if (isCredit && alpha >= 1f)
            GUI.DrawTexture(new Rect((Screen.width - creditWidth) / 2, 0, creditWidth, creditHeight), creditTexture);
    }

    void Update()
    {
        switch (ds)
        {
            case DisplayState.FadeIn:
                if (alpha > 0)
                {
                    // Alpha moves deltaTime/fadeInOutTime per frame, about 0.033 at 60 fps for 0.5
                    // s; it is clamped and the state changes on the frame after the bound is
                    // crossed.
                    alpha -= Time.deltaTime / fadeInOutTime;
                }
                else
                {
                    alpha = 0f;
                    ds = DisplayState.NoEffect;
                }
                break;

            case DisplayState.FadeOut:
                if (alpha < 1)
                {
                    alpha += Time.deltaTime / fadeInOutTime;
                }
                else
                {
                    alpha = 1f;
                    ds = DisplayState.Black;
                }
                break;

            case DisplayState.Black:
                alpha = 1f;
                break;

            default:
                alpha = 0f;
                break;
        }
    }

    public static void SetFadeInOutTime(float s)
    {
        fadeInOutTime = s;
    }

    public static void SetCredit()
    {
        isCredit = true;
    }

    public static void FadeIn()
    {
        ds = DisplayState.FadeIn;
    }

    public static void FadeOut()
    {
        ds = DisplayState.FadeOut;
    }

    public static void NoEffect()
    {
        ds = DisplayState.NoEffect;
    }

    public static bool IsBlack()
    {
        return ds == DisplayState.Black;
    }

}
