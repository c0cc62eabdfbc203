/*
 * Draws the in-game HUD with immediate-mode GUI: an eight-digit score, the rank, a health bar and
 * a right-hand panel with the current event icon and the countdown to the next event. Every value
 * is read from the GameManager in each OnGUI call. Styles are built in Awake and the panel
 * rectangle in Start, from field elements projected to the screen. Score and rank flashes run as
 * coroutines guarded by flags, and each updates its previous value only when done.
 */
using UnityEngine;
using System.Collections;

public class GUIManager : MonoBehaviour
{

    // fields
    GUIStyle   fontStyle, scoreStyle, rankStyle, hpBoxStyle, hpBarStyle, rightLabelStyle,
               eventBoxStyle, eventTimeStyle, eventEffectStyle;
    GameManager gm;
    int        fieldWidth, fieldHeight;

    Rect       rightBox;
    string     rank = "--";
    Color      pulsingCyan;
    char[]     score;
    float      effectScale, effectAlpha, eventBoxSize;

    bool isScoreFlash, isRankFlash;
    /// <summary>
    /// prevRank starts high so the first real rank below it flashes; prevScore starts at 0.
    /// </summary>
    int prevScore, prevRank = 100000;

    public Texture2D
               hpBox, hpBar, eventBox,
               topBoxesLockTex, leftBoxesLockTex, fixArrowsTex, fastSpawnTex, shuffleArrowsTex,
               shuffleBoxesTex;
    public AudioClip decideClip;
    
        
    
    // methods

    void Awake()
    {
        // The HUD's base colour.
        Color cyan = new Color(0, 1, 1);
        Font font = Resources.Load("Fonts/v dub") as Font;


        // Awake reads the field size from this at once, so a GameManager must already be in the
        // scene.
        gm = FindObjectOfType(typeof(GameManager)) as GameManager;


        fontStyle = new GUIStyle();
        fontStyle.fontSize = (int)(Screen.height * 0.02f);
        fontStyle.normal.textColor = cyan;
        fontStyle.font = font;


        scoreStyle = new GUIStyle();
        scoreStyle.fontSize = (int)(Screen.height * 0.025f);
        scoreStyle.normal.textColor = cyan;
        scoreStyle.font = font;
        scoreStyle.alignment = TextAnchor.MiddleCenter;


        rankStyle = new GUIStyle();
        rankStyle.fontSize = (int)(Screen.height * 0.03f);
        rankStyle.normal.textColor = cyan;
        rankStyle.font = font;
        rankStyle.alignment = TextAnchor.MiddleCenter;


        hpBoxStyle = new GUIStyle();
        hpBoxStyle.normal.background = hpBox;
        // The 4-pixel border keeps the box edges unstretched while the centre scales to the
        // rectangle.
        hpBoxStyle.border = new RectOffset(4, 4, 4, 4);


        hpBarStyle = new GUIStyle();
        hpBarStyle.normal.background = hpBar;


        fieldWidth = gm.GetFieldWidth();
        fieldHeight = gm.GetFieldHeight();


        rightLabelStyle = new GUIStyle();
        rightLabelStyle.alignment = TextAnchor.MiddleCenter;
        rightLabelStyle.fontSize = (int)(Screen.height * 0.015f);
        rightLabelStyle.normal.textColor = cyan;
        rightLabelStyle.font = font;


        eventBoxStyle = new GUIStyle();
        eventBoxStyle.normal.background = eventBox;
        eventBoxStyle.border = new RectOffset(6, 6, 6, 6);
        eventBoxStyle.padding = new RectOffset(8, 8, 8, 8);


        eventTimeStyle = new GUIStyle();
        eventTimeStyle.alignment = TextAnchor.MiddleCenter;
        eventTimeStyle.fontSize = (int)(Screen.height * 0.03f);
        eventTimeStyle.normal.textColor = cyan;
        eventTimeStyle.font = font;

        // Shares the event box's border and padding but has no background, so the overlay shows
        // only the icon at the same inset.
        eventEffectStyle = new GUIStyle(eventBoxStyle);
        eventEffectStyle.normal.background = null;
    }



    // GUI表示
    void OnGUI()
    {
        // basic
        float sinVal = Mathf.Sin(Time.time) * 0.125f + 0.5f;
        // Alpha swings between 0.375 and 0.625 over about 6.3 seconds.
        pulsingCyan = new Color(0f, 1f, 1f, sinVal);

        fontStyle.normal.textColor = pulsingCyan;
        rightLabelStyle.normal.textColor = pulsingCyan;
        eventTimeStyle.normal.textColor = pulsingCyan;

        // A score of 1234 becomes "00001234"; PadLeft never truncates, so longer scores get more
        // cells.
        score = gm.GetScore().ToString().PadLeft(8, '0').ToCharArray();

        rank = gm.GetRank() < 1000 ? gm.GetRank().ToString() : "--";

        // score flash
        if (gm.GetScore() > prevScore && !isScoreFlash)
        {
            // While a flash runs prevScore is not updated, so the score stays white until
            // FlashScore catches it up and the branch below restores the pulse.
            StartCoroutine("FlashScore");
        }
        else if (gm.GetScore() <= prevScore)
        {
            scoreStyle.normal.textColor = pulsingCyan;
        }

        // rank flash
        if (gm.GetRank() < prevRank && !isRankFlash)
        {
            // A smaller rank number counts as an improvement and blinks the rank five times over
            // one second.
            StartCoroutine("FlashRank");
        }
        else if (gm.GetRank() >= prevRank)
        {
            rankStyle.normal.textColor = pulsingCyan;
        }

        // score
        for (int i = 0; i < score.Length; i++)
        {
            // Each digit gets its own cell 1.3 font sizes wide from x 14, so digits line up evenly
            // whatever the font's widths.
            GUI.Label(
                new Rect(14 + i * fontStyle.fontSize * 1.3f, (fontStyle.fontSize + 4),
                fontStyle.fontSize * 1.3f, scoreStyle.fontSize),
                score[i].ToString(), scoreStyle);
        }

        // rank
        GUI.Label(new Rect(Screen.width * 0.75f / 2, 4 + fontStyle.fontSize,
            Screen.width * 0.25f, fontStyle.fontSize),
            "RANK", fontStyle);
        GUI.Label(new Rect(Screen.width * 0.75f / 2, fontStyle.fontSize,
            Screen.width * 0.25f, rankStyle.fontSize),
            rank, rankStyle);

        fontStyle.alignment = TextAnchor.UpperLeft;

        // hp
        float sinVal2 = Mathf.Cos(Time.time * 3) * 0.125f + 0.4f;

        // The health frame pulses between 0.275 and 0.525 alpha, tinting both the frame and the
        // bar.
        GUI.color = new Color(0f, 1f, 1f, sinVal2);
        GUI.Label(new Rect(Screen.width * 0.8f - 14, fontStyle.fontSize,
            Screen.width * 0.2f, fontStyle.fontSize + 8), "", hpBoxStyle);

        // The bar fills the frame less 4 pixels a side in proportion to health: a 200-pixel frame
        // at 30 of 100 health gives 192 / 100 * 30 = 57.6 pixels.
        GUI.Label(
            new Rect(Screen.width * 0.8f - 14 + 4, 4 + fontStyle.fontSize,
            (Screen.width * 0.2f - 8) / gm.GetMaxHealth() * gm.GetHealth(), fontStyle.fontSize),
            "", hpBarStyle);

        GUI.color = Color.white;

        eventTimeStyle.normal.textColor = pulsingCyan;

        // right box
        GUI.BeginGroup(rightBox);

        // Rectangles inside the group are relative to the panel's top-left corner.
        GUI.Label(new Rect(0, 0, rightBox.width, rightBox.height * 0.1f), "EVENT", rightLabelStyle);

        // The plain icon is hidden while the effect is bright and returns to 0.6 alpha as
        // effectAlpha falls to 0.
        GUI.color = new Color(0f, 1f, 1f, (1 - effectAlpha) * 0.6f);
        GUI.Box(
            new Rect((rightBox.width - eventBoxSize) / 2, rightBox.height * 0.1f,
            eventBoxSize, eventBoxSize), 
            SwitchEvent(), eventBoxStyle);
        GUI.color = Color.white;

        // effect
        GUI.color = new Color(0f, 1f, 1f, effectAlpha);
        // The enlarged box stays centred on the plain icon: at scale 1.5 a 100-pixel icon draws
        // 150 pixels wide, moved 25 pixels up and left.
        GUI.Box(
            new Rect(
                (rightBox.width - eventBoxSize - eventBoxSize * (effectScale - 1)) / 2,
                rightBox.height * 0.1f - eventBoxSize * (effectScale - 1) * 0.5f,
                eventBoxSize * effectScale,
                eventBoxSize * effectScale),
            SwitchEvent(), eventEffectStyle);
        GUI.color = Color.white;

        GUI.Label(new Rect(0, rightBox.height * 0.7f, rightBox.width, rightBox.height * 0.1f),
            "NEXT EVENT", rightLabelStyle);
        
        // CeilToInt shows 1 for the last partial second, so 0.2 seconds left reads "1".
        GUI.Label(new Rect(0, rightBox.height * 0.8f, rightBox.width, rightBox.height * 0.2f),
            Mathf.CeilToInt(gm.GetEventTimer()).ToString(), eventTimeStyle);

        GUI.EndGroup();
    }

    IEnumerator FlashScore()
    {
        isScoreFlash = true;
        scoreStyle.normal.textColor = Color.white;
        yield return new WaitForSeconds(0.1f);

        prevScore = gm.GetScore();
        isScoreFlash = false;
    }

    IEnumerator FlashRank()
    {
        isRankFlash = true;

        for (int i = 0; i < 5; i++)
        {
            rankStyle.normal.textColor = Color.white;
            yield return new WaitForSeconds(0.1f);

            // Blinks alternate white and opaque cyan every 0.1 seconds; the pulse returns only
            // once prevRank is updated afterwards.
            rankStyle.normal.textColor = new Color(0f, 1f, 1f, 1f);
            yield return new WaitForSeconds(0.1f);
        }

        prevRank = gm.GetRank();
        isRankFlash = false;
    }



    void Start()
    {
        // right boxの描画範囲を計算
        Vector3
            pos = gm.GetFieldElement(fieldWidth - 1, fieldHeight - 2).transform.position +
            new Vector3(gm.GetMargin() + gm.GetBlockSize() / 2, 0f, gm.GetMargin());

        // Start runs after every Awake, so fieldWidth and fieldHeight are set and the panel spans
        // from near the top-right field element to one three blocks past the second row.
        Vector3 start = Camera.main.WorldToScreenPoint(pos);


        pos = gm.GetFieldElement(fieldWidth - 1, 1).transform.position +
            new Vector3(gm.GetMargin() * 4 + gm.GetBlockSize() * 3, 0f,
            -gm.GetBlockSize() / 2);

        Vector3 end = Camera.main.WorldToScreenPoint(pos);


        // Screen y counts up from the bottom and GUI y down from the top, so the panel's top is
        // Screen.height - start.y and its height start.y - end.y.
        rightBox = new Rect(start.x, Screen.height - start.y, end.x - start.x, start.y - end.y);

        // The event icon is a square half the panel's height.
        eventBoxSize = rightBox.height * 0.5f;

    }

    GUIContent SwitchEvent()
    {
        GUIContent gc;

        switch (gm.GetCurrentEvent())
        {
            case GameManager.Events.FastSpawn:
                gc = new GUIContent(fastSpawnTex);
                break;
            case GameManager.Events.FixArrowFive:
                gc = new GUIContent(fixArrowsTex);
                break;
            case GameManager.Events.LeftBoxesLock:
                gc = new GUIContent(leftBoxesLockTex);
                break;
            case GameManager.Events.ShuffleArrows:
                gc = new GUIContent(shuffleArrowsTex);
                break;
            case GameManager.Events.ShuffleBoxes:
                gc = new GUIContent(shuffleBoxesTex);
                break;
            case GameManager.Events.TopBoxesLock:
                gc = new GUIContent(topBoxesLockTex);
                break;
            default:
                // Events without an icon get empty content, so the box draws with no image.
                gc = new GUIContent(string.Empty);
                break;
        }
        return gc;
    }

    IEnumerator ApplyEffect()
    {
        effectScale = 1f;
        // PlayOneShot needs an AudioSource on this object.
        audio.PlayOneShot(decideClip);

        // Each step waits about 0.01 seconds, resuming on a frame, and lowers alpha 0.01, so the
        // fade takes at least a second; the scale reaches about 1.5 after about 25 steps and then
        // holds.
        for (effectAlpha = 1; effectAlpha > 0; )
        {
            if (effectScale < 1.5f)
            {
                effectScale += 0.02f;
            }

            yield return new WaitForSeconds(0.01f);
            effectAlpha -= 0.01f;

        }
    }

}
