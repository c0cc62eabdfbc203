/*
 * Runs the result screen. It shows the score from the persistent TemporarySaveData, takes a name
 * of up to 10 characters and offers SUBMIT and GO TITLE buttons. A ButtonState shared by OnGUI and
 * two coroutines keeps them apart: SendData starts only from Default, and once GoTitle begins the
 * submit path no longer switches to its message. SendData posts the score and shows the reply or
 * ERROR, while GoTitle destroys the objects kept across scenes and then loads the title scene.
 */
using UnityEngine;
using System.Collections;

public class ResultScript : MonoBehaviour {
    /// <summary>
    /// Default allows submitting; SendData covers the button fade; Message swaps the submit button
    /// for labelString; GoTitle marks the exit as under way.
    /// </summary>
    private enum ButtonState {Default, SendData, Message, GoTitle};

    public Texture2D button;
    private GUIStyle resultStyle;
    private GUIStyle nameStyle;
    private GUIStyle formStyle;
    private GUIStyle buttonStyle;
    private float buttonWidth;
    private float buttonHeight;

    private TemporarySaveData tsd;
    private string playerName = "no name";
    /// <summary>
    /// Endpoint that the score form is posted to.
    /// </summary>
    private string url = "http://scores.example/direction_arrows/secretScriptdir/submit.php";
    private ButtonState buttonState = ButtonState.Default;
    private float sendButtonAlpha = 1.0f;
    private float titleButtonAlpha = 1.0f;
    /// <summary>
    /// Shown in place of SUBMIT in the Message state and replaced by the reply text or ERROR when
    /// the request ends.
    /// </summary>
    private string labelString = "Waiting...";

    public AudioClip buttonClip;
    private SoundManager soundManager;

    void Awake () {
        Font font = Resources.Load("Fonts/v dub") as Font;

        resultStyle = new GUIStyle();
        resultStyle.fontSize = (int)(Screen.height * 0.05f);
		resultStyle.normal.textColor = Color.white;
		resultStyle.font = font;
        resultStyle.alignment = TextAnchor.MiddleCenter;

        nameStyle = new GUIStyle();
        nameStyle.fontSize = (int)(Screen.height * 0.03f);
        nameStyle.normal.textColor = Color.white;
        nameStyle.font = font;
        nameStyle.alignment = TextAnchor.MiddleCenter;

        buttonWidth = Screen.width * 0.2f;
        buttonHeight = buttonWidth / button.width * button.height;
        buttonStyle = new GUIStyle();
        buttonStyle.font = font;
        buttonStyle.fontSize = (int)(Screen.height * 0.023f);
		buttonStyle.normal.textColor = Color.white;
		buttonStyle.normal.background = button;
		// Insets the text from the left and roughly centres it vertically on the button texture.
		buttonStyle.contentOffset = new Vector2(Screen.width*0.06f, (buttonHeight-buttonStyle.fontSize)/2.2f);
    }

	void Start () {
        soundManager = FindObjectOfType(typeof(SoundManager)) as SoundManager;
        soundManager.PlayBGM(SoundManager.KindOfMusic.Result);
        // OnGUI reads tsd on every call, so a TemporarySaveData must already exist when this scene
        // starts.
        tsd = FindObjectOfType(typeof(TemporarySaveData)) as TemporarySaveData;
	}
	
	void OnGUI () {
        formStyle = new GUIStyle(GUI.skin.textField);
        formStyle.normal.textColor = Color.white;

        // Everything below is laid out in this group, which is centred and covers 60% of the
        // screen's width and height; rows are spaced in multiples of the result font size.
        GUI.BeginGroup (new Rect (Screen.width*0.4f/2.0f, Screen.height*0.4f/2.0f, Screen.width*0.6f, Screen.height*0.6f));
        GUI.Label (new Rect (0,0,Screen.width*0.6f,resultStyle.fontSize*3), "RESULT", resultStyle);
        GUI.Label (new Rect (0,resultStyle.fontSize*3,Screen.width*0.6f,resultStyle.fontSize*3), "SCORE  " + tsd.GetScore().ToString(), resultStyle);
        GUI.Label (new Rect (0,resultStyle.fontSize*6,Screen.width*0.6f,resultStyle.fontSize*3), "YOUR NAME", nameStyle);
        playerName = GUI.TextField (new Rect(Screen.width*0.2f,resultStyle.fontSize*8, Screen.width*0.2f, nameStyle.fontSize), playerName, 10);

        // During the SendData fade and after GO TITLE the submit button is still drawn; only
        // Message replaces it with the label.
        if (buttonState == ButtonState.Message) {
            GUI.Label(new Rect (Screen.width*0.08f, resultStyle.fontSize*10, buttonWidth, buttonHeight), labelString, nameStyle);
        } else {
            GUI.color = new Color (1.0f, 1.0f, 1.0f, sendButtonAlpha);
            if ( GUI.Button (new Rect (Screen.width*0.08f, resultStyle.fontSize*10, buttonWidth, buttonHeight), "SUBMIT", buttonStyle)) {
                StartCoroutine("SendData");
            }
        }
            GUI.color = new Color (1.0f, 1.0f, 1.0f, titleButtonAlpha);
            if ( GUI.Button (new Rect (Screen.width*0.3f, resultStyle.fontSize*10, buttonWidth, buttonHeight), "GO TITLE", buttonStyle)) {
                StartCoroutine("GoTitle");
            }

        GUI.color = Color.white;
        GUI.EndGroup();
    }

    IEnumerator SendData () {
        // An empty name or any state but Default ignores the click, and the state never returns to
        // Default, so at most one submission is sent.
        if (buttonState != ButtonState.Default || playerName == string.Empty) {
            yield break;
        }
        buttonState = ButtonState.SendData;
        audio.PlayOneShot(buttonClip);

        // Fades SUBMIT out at two units per second, which takes half a second from full alpha.
        while (sendButtonAlpha > 0.0f) {
            yield return new WaitForSeconds(0);
            sendButtonAlpha -= Time.deltaTime * 2;
        }

        // The label shows "Waiting..." until the request completes, unless GO TITLE was pressed.
        if (buttonState == ButtonState.SendData) {
            buttonState = ButtonState.Message;
        }

        WWWForm form = new WWWForm();
        form.AddField("name", playerName);
        form.AddField("score", tsd.GetScore());
        form.AddField("time", tsd.GetTime().ToString());
        form.AddField("combo", tsd.GetMaxCombo());
        switch (TemporarySaveData.GetGameMode()) {
            case TemporarySaveData.GameMode.Standard :
                form.AddField("mode", "standard");
                break;
            case TemporarySaveData.GameMode.FullSpeed :
                form.AddField("mode", "fullspeed");
                break;
            case TemporarySaveData.GameMode.ThreeBoxes :
                form.AddField("mode", "threeboxes");
                break;
        }

        // Passing a form makes this a POST, and the coroutine resumes when the response or an
        // error arrives.
        WWW www = new WWW(url, form);
        yield return www;
        if (www.error != null) {
            labelString = "ERROR";
        } else {
            labelString = www.text;
        }
    }

    IEnumerator GoTitle () {
        if (buttonState == ButtonState.GoTitle) {
            yield break;
        }
        buttonState = ButtonState.GoTitle;
        audio.PlayOneShot(buttonClip);

        // Fades GO TITLE from 1 to 0.3 at two units per second, which takes about 0.35 seconds.
        while (titleButtonAlpha > 0.3f) {
            yield return new WaitForSeconds(0);
            titleButtonAlpha -= Time.deltaTime * 2;
        }
    
        // Destroys the scene-persistent data, display-effects and sound objects so they do not
        // carry over into the title scene.
        Destroy(tsd.transform.gameObject);
        DisplayEffects de = FindObjectOfType(typeof(DisplayEffects)) as DisplayEffects;
        Destroy(de.transform.gameObject);
        Destroy(soundManager.gameObject);

        yield return new WaitForSeconds(1.0f);

        Application.LoadLevel("title");
    }

	void Update () {
        transform.Rotate(new Vector3(0, Time.deltaTime * 5, 0));
	}
}
