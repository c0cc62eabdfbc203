/*
 * Counts a chain of consecutive successes sharing one tag and draws the count with " COMBO" at
 * this object's screen position. The current and best counts are static, so GetCombo and
 * GetMaxCombo need no instance, and Awake zeroes them with the previous tag. CalcCombo updates
 * them, sliding the label in with iTween once the chain passes 2 and out when it breaks.
 */
using UnityEngine;

public class ComboManager : MonoBehaviour
{

    // fields
    Vector3 startPosition, endPosition;
    GameManager gm;
    static int combo;
    static int maxCombo;

    GUIStyle
        leftStyle  = new GUIStyle(),
        rightStyle = new GUIStyle();

    static string prevTag = string.Empty;



    // methods
    void Awake()
    {
        Font font = Resources.Load("Fonts/astron boy video") as Font;
        leftStyle.font  = font;
        leftStyle.fontSize = (int)(Screen.height * 0.09f);
        leftStyle.normal.textColor = Color.white;
        leftStyle.alignment = TextAnchor.LowerCenter;

        rightStyle.font = font;
        rightStyle.fontSize = (int)(Screen.height * 0.05f);
        rightStyle.normal.textColor = Color.white;
        rightStyle.alignment = TextAnchor.LowerLeft;

        combo = 0;
        maxCombo = 0;
        prevTag = string.Empty;
    }
    
    void Start()
    {
        gm = FindObjectOfType(typeof(GameManager)) as GameManager;

        Vector3 pos = gm.GetFieldElement(gm.GetFieldWidth() - 1, gm.GetFieldHeight() - 1).transform.position;
        // The anchor is the field element at width-1, height-1; the label shows half a block plus
        // a margin past it in x, and starts parked at endPosition.
        startPosition = pos + new Vector3(gm.GetBlockSize() / 2 + gm.GetMargin(), 0.0f, gm.GetBlockSize() / 2);
        endPosition   = new Vector3(startPosition.x * 2.5f, startPosition.y, startPosition.z);
        
        transform.position = endPosition;
    }
    
    void OnGUI()
    {
        Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);

        Vector2
            leftSize = leftStyle.CalcSize(new GUIContent("113")),
            rightSize = leftStyle.CalcSize(new GUIContent("COMBO"));

        GUI.Label(new Rect(screenPos.x, Screen.height - screenPos.y, leftSize.x, leftSize.y),
            combo.ToString(), leftStyle);

        GUI.Label(new Rect(screenPos.x + leftSize.x, Screen.height - screenPos.y,
            rightSize.x, leftSize.y - rightSize.y / 8),
            " COMBO", rightStyle);
    }

    void DisplayCombo()
    {
        iTween.MoveTo(gameObject, iTween.Hash(
            "position", startPosition,
            "time", 0.5f
        ));
    }

    void HideCombo()
    {
        iTween.MoveTo(gameObject, iTween.Hash(
            "position", endPosition,
            "time", 0.5f
        ));
    }

    public void CalcCombo(string tag, bool isSuccess)
    {
        // The first success counts as 1 with its tag; a miss starts no chain.
        if (combo == 0 && isSuccess)
        {
            prevTag = tag;
            combo++;

            if (combo > maxCombo)
            {
                maxCombo = combo;
            }

            return;
        }

        // Example with tag A: successes A, A, A give 1, 2, 3 and the third slides the label in; a
        // success with B hides it and restarts at 1 under B; a miss hides it and drops to 0, so
        // the next success takes the first branch.
        if (tag == prevTag && isSuccess)
        {
            combo++;

            if (combo > 2)
            {
                DisplayCombo();
            }
        }
        else if (isSuccess)
        {
            HideCombo();
            combo = 1;
            prevTag = tag;
        }
        else
        {
            HideCombo();
            combo = 0;
        }

        if (combo > maxCombo)
        {
            maxCombo = combo;
        }
    }

    public static int GetCombo()
    {
        return combo;
    }

    public float GetComboPower()
    {
        // combo 3 gives 1.5^3 = 3.375 and combo 4 gives 5.0625; chains of 2 or less give 1.
        return combo > 2 ? Mathf.Pow(1.5f, combo) : 1;
    }

    public static int GetMaxCombo()
    {
        return maxCombo;
    }
    
}
