/*
 * Drives the title menu: it draws the logo and two button screens with immediate-mode GUI and
 * starts a named coroutine for each button press. The isTitle flag picks the screen. The
 * buttonState flag lets only one coroutine run at a time; each one plays the click sound, fades
 * its own button's alpha, and then either switches screens, opens the ranking page, loads a scene
 * after a screen fade, or quits. The saved best score, combo and time, read in Awake, decide
 * whether the two extra modes can be picked.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The audio, SoundManager, DisplayEffects and TemporarySaveData members must exist, since the
/// coroutines call them without null checks, apart from the SoundManager fallback in Start.
/// </summary>
public class TitleScript : MonoBehaviour
{
	/*---変数---*/

	// ボタンの状態
	private enum ButtonState
	{
		/// <summary>
		/// Default is the only state in which a button coroutine may begin; every coroutine checks
		/// for it first and sets its own state before anything else.
		/// </summary>
		Default,
		GoMain,
		GoHowToPlay,
		GoRanking,
		GoSelect,
		GoFullSpeed,
		GoThreeBoxes,
		GoBack,
		Exit,
	}

	/// <summary>
	/// Used in Start only when no SoundManager or DisplayEffects object already exists in the
	/// scene.
	/// </summary>
	public GameObject soundPrefab;
	public GameObject effecterPrefab;
	public Texture2D logo;
	public Texture2D button;
	public Texture2D lockedButton;
	public Texture2D balloon1;
	public Texture2D balloon2;

	/// <summary>
	/// Built once in Awake from the screen size at that moment, so resizing the screen later does
	/// not update them.
	/// </summary>
	private GUIStyle buttonStyle;
	private GUIStyle lockedButtonStyle;

	/// <summary>
	/// Both values are in pixels and keep the button texture's aspect ratio, and the balloon size
	/// follows the same rule.
	/// </summary>
	private float buttonHeight;
	private float buttonWidth;
	private float balloonHeight;
	private float balloonWidth;

	// 各ボタンの透明度
	private float startButtonAlpha = 1f;
	private float howtoButtonAlpha = 1f;
	private float rankingButtonAlpha = 1f;
	private float exitButtonAlpha = 1f;
	private float mainButtonAlpha = 1f;
	private float fullButtonAlpha = 1f;
	private float threeButtonAlpha = 1f;
	private float backButtonAlpha = 1f;

	// ボタンの状態
	private ButtonState buttonState;
	// ランキングのURL
	private string url = "http://ranking.example/direction_arrows/index.php";
	// BGM
	private SoundManager soundManager;
	// タイトルのクリック数
	private int countClick;

	// スタートボタンのクリックの有無
	private bool isTitle = true;

	// ハイスコアを保存する変数
	private int score;
	private int combo;
	private float time;

	/*---ゲーム開始時に実行---*/
	void Awake()
	{
		// ボタン状態を初期化
		buttonState = ButtonState.Default;

		// ボタンの倍率を計算
		buttonWidth = Screen.width * 0.3f;
		// Height follows the texture's proportions: on a 1000-pixel-wide screen the width is 300,
		// so a 256x64 texture gives 300 / 256 * 64 = 75.
		buttonHeight = buttonWidth / button.width * button.height;

		// ボタンのスタイルを設定
		buttonStyle = new GUIStyle();
		buttonStyle.font = Resources.Load("Fonts/v dub") as Font;
		buttonStyle.fontSize = (int)(Screen.height * 0.027f);
		buttonStyle.normal.textColor = Color.white;
		buttonStyle.normal.background = button;
		// Moves the label in from the left and roughly centres it vertically: with a 600-pixel
		// screen the font is 16, so (75 - 16) / 2.2 ≈ 26.8 pixels down.
		buttonStyle.contentOffset = new Vector2(Screen.width * 0.075f, (buttonHeight - buttonStyle.fontSize) / 2.2f);

		balloonWidth = buttonWidth;
		balloonHeight = balloonWidth / balloon1.width * balloon1.height;

		// ロック状態のスタイルを設定
		lockedButtonStyle = new GUIStyle(buttonStyle);
		lockedButtonStyle.normal.background = lockedButton;

		// 保存した記録データを読み込む
		score = PlayerPrefs.GetInt("maxScore");
		combo = PlayerPrefs.GetInt("maxCombo");
		time = PlayerPrefs.GetFloat("maxTime");
	}

	/*---ゲーム開始時に"Awake"が実行された後に実行---*/
	// サウンドマネージャを読み込んで音楽再生
	void Start()
	{
		soundManager = FindObjectOfType(typeof(SoundManager)) as SoundManager;

		if(soundManager == null)
		{
			// Reusing an existing SoundManager avoids making a second one, for example when this
			// scene is entered again.
			soundManager = Instantiate(soundPrefab).GetComponent(typeof(SoundManager)) as SoundManager;
		}

		soundManager.PlayBGM(SoundManager.KindOfMusic.Title);

		if(FindObjectOfType(typeof(DisplayEffects)) == null)
		{
			Instantiate(effecterPrefab);
		}
	}

	// ボタンの表示と処理
	void OnGUI()
	{
		// ロゴを表示
		GUI.DrawTexture(new Rect(0, Screen.height * 0.1f, Screen.width, (float)Screen.width / logo.width * logo.height), logo);

		// An empty GUIStyle makes this an invisible click area laid over the logo.
		if(GUI.Button(new Rect((Screen.width - Screen.width * 0.75f) / 2, Screen.height * 0.13f, Screen.width * 0.75f, Screen.height * 0.4f), string.Empty, new GUIStyle()))
		{
			// 10回クリックしたら
			countClick++;
			// Only the tenth click counts; later clicks keep raising the count but change nothing.
			// The values set here pass both unlock checks in ModeSelect (1000001 > 1000000, 15 >
			// 14, 1000 > 600). They are only held in the fields and are not written back to
			// PlayerPrefs here.
			if(countClick == 10)
			{
				// 効果音を再生して全モードを解放
				audio.Play();
				score = 1000001;
				combo = 15;
				time = 1000f;
			}
		}

		/*---ボタンの表示---*/
		if(isTitle)
		{
			DisplayTitle();
		}
		else
		{
			ModeSelect();
		}
	}

	// カメラを回転
	void Update()
	{
		// Turns 5 degrees per second around the Y axis, so a full turn takes 72 seconds.
		transform.Rotate(0, Time.deltaTime * 5, 0);
	}

	// タイトルボタン
	void DisplayTitle()
	{
		/*---ゲームスタートボタン-*/
		GUI.color = new Color(1, 1, 1, startButtonAlpha);
		if(GUI.Button(new Rect(Screen.width * 0.1f, Screen.height * 0.65f, buttonWidth, buttonHeight), "GAME START", buttonStyle))
		{
			// StartCoroutine with a string needs the name to match the method exactly; these calls
			// pair with the IEnumerator methods below.
			StartCoroutine("GoSelect");
		}

		/*---遊び方ボタン---*/
		GUI.color = new Color(1f, 1f, 1f, howtoButtonAlpha);
		if(GUI.Button(new Rect(Screen.width * 0.5f, Screen.height * 0.65f, buttonWidth, buttonHeight), "HOW TO PLAY", buttonStyle))
		{
			StartCoroutine("GoHowToPlay");
		}

		/*---ランキングボタン---*/
		GUI.color = new Color(1f, 1f, 1f, rankingButtonAlpha);
		if(GUI.Button(new Rect(Screen.width * 0.2f, Screen.height * 0.8f, buttonWidth, buttonHeight), "RANKING", buttonStyle))
		{
			StartCoroutine("GoRanking");
		}

		/*---終了ボタン---*/
		GUI.color = new Color(1f, 1f, 1f, exitButtonAlpha);
		if(GUI.Button(new Rect(Screen.width * 0.6f, Screen.height * 0.8f, buttonWidth, buttonHeight), "EXIT", buttonStyle))
		{
			StartCoroutine("Exit");
		}

		GUI.color = Color.white;
	}

	void ModeSelect()
	{
		/*---スタンダードボタン---*/
		GUI.color = new Color(1f, 1f, 1f, mainButtonAlpha);
		if(GUI.Button(new Rect(Screen.width * 0.1f, Screen.height * 0.65f, buttonWidth, buttonHeight), "STANDARD", buttonStyle))
		{
			StartCoroutine("GoMain");
		}

		/*---フルスピードボタン---*/
		if(time > 600f && score > 100000)
		{
			GUI.color = new Color(1, 1, 1, fullButtonAlpha);
			if(GUI.Button(new Rect(Screen.width * 0.5f, Screen.height * 0.65f, buttonWidth, buttonHeight), "FULL SPEED", buttonStyle))
			{
				StartCoroutine("GoFullSpeed");
			}
		}
		else
		{
			// ボタンの上にカーソルがあるとき
			if((Screen.width * 0.5f < Input.mousePosition.x) && (Input.mousePosition.x < Screen.width * 0.5f + buttonWidth))
			{
				if((Screen.height * 0.65f < Screen.height - Input.mousePosition.y) && (Screen.height - Input.mousePosition.y < Screen.height * 0.65f + buttonHeight))
				{
					// The hint balloon sits directly above the button, its bottom edge at the
					// button's top.
					GUI.DrawTexture(new Rect(Screen.width * 0.5f, Screen.height * 0.65f - balloonHeight, balloonWidth, balloonHeight), balloon1);
				}
			}
			// ロックされていることを表示
			GUI.color = new Color(1f, 1f, 1f, 0.3f);
			GUI.Button(new Rect(Screen.width * 0.5f, Screen.height * 0.65f, buttonWidth, buttonHeight), "FULL SPEED", lockedButtonStyle);
		}

		/*---3BOXESボタン---*/
		if(score > 1000000 && combo > 14)
		{
			GUI.color = new Color(1, 1, 1, threeButtonAlpha);
			if(GUI.Button(new Rect(Screen.width * 0.2f, Screen.height * 0.8f, buttonWidth, buttonHeight), "THREE BOXES", buttonStyle))
			{
				StartCoroutine("GoThreeBoxes");
			}
		}
		else
		{
			// ボタンの上にカーソルがあるとき
			if((Screen.width * 0.2f < Input.mousePosition.x) && (Input.mousePosition.x < Screen.width * 0.2f + buttonWidth))
			{
				if((Screen.height * 0.8f < Screen.height - Input.mousePosition.y) && (Screen.height - Input.mousePosition.y < Screen.height * 0.8f + buttonHeight))
				{
					// Resets the colour so the balloon draws fully opaque before the locked button
					// is faded to 0.3.
					GUI.color = Color.white;
					GUI.DrawTexture(new Rect(Screen.width * 0.2f, Screen.height * 0.8f - balloonHeight, balloonWidth, balloonHeight), balloon2);
				}
			}
			// ロックされていることを表示
			GUI.color = new Color(1f, 1f, 1f, 0.3f);
			GUI.Button(new Rect(Screen.width * 0.2f, Screen.height * 0.8f, buttonWidth, buttonHeight), "THREE BOXES", lockedButtonStyle);
		}

		/*---戻るボタン---*/
		GUI.color = new Color(1f, 1f, 1f, backButtonAlpha);
		if(GUI.Button(new Rect(Screen.width * 0.6f, Screen.height * 0.8f, buttonWidth, buttonHeight), "BACK", buttonStyle))
		{
			// This starts the coroutine named Back, not GoBack; GoBack is only the state value it
			// sets.
			StartCoroutine("Back");
		}

		GUI.color = Color.white;
	}

	/*---各ボタンの機能---*/
	// 終了
	IEnumerator Exit()
	{
		if(buttonState != ButtonState.Default)
		{
			yield break;
		}
		buttonState = ButtonState.Exit;
		audio.Play();

		// WaitForSeconds(0) waits about one frame; losing 2 alpha per second, going from 1 to 0.3
		// takes about 0.35 seconds.
		while(exitButtonAlpha > 0.3f)
		{
			yield return new WaitForSeconds(0);
			exitButtonAlpha -= Time.deltaTime * 2;
		}

		soundManager.FadeOutBGM();
		DisplayEffects.SetCredit();
		DisplayEffects.SetFadeInOutTime(0.5f);
		DisplayEffects.FadeOut();

		// Polls every 0.2 seconds until DisplayEffects reports a black screen, then waits 3 more
		// seconds before quitting.
		while(!(DisplayEffects.IsBlack()))
		{
			yield return new WaitForSeconds(0.2f);
		}
		yield return new WaitForSeconds(3.0f);

		Application.Quit();
	}

	// ゲーム開始
	IEnumerator GoMain()
	{
		if(buttonState != ButtonState.Default)
		{
			yield break;
		}
		buttonState = ButtonState.GoMain;
		audio.Play();

		while(mainButtonAlpha > 0.3f)
		{
			yield return new WaitForSeconds(0);
			mainButtonAlpha -= Time.deltaTime * 2;
		}

		soundManager.FadeOutBGM();
		DisplayEffects.SetFadeInOutTime(1.3f);
		DisplayEffects.FadeOut();

		while(!(DisplayEffects.IsBlack()))
		{
			yield return new WaitForSeconds(0.2f);
		}

		// Sets the mode before the load so the main scene can read it through TemporarySaveData.
		TemporarySaveData.SetGameMode(TemporarySaveData.GameMode.Standard);

		Application.LoadLevel("main");

		// These lines still run after the LoadLevel call in the same coroutine step, so the
		// fade-in is requested while the new scene comes in.
		DisplayEffects.FadeIn();
		buttonState = ButtonState.Default;
	}

	// ランキング
	IEnumerator GoRanking()
	{
		if(buttonState != ButtonState.Default)
		{
			yield break;
		}
		buttonState = ButtonState.GoRanking;
		audio.Play();

		while(rankingButtonAlpha > 0.3f)
		{
			yield return new WaitForSeconds(0);
			rankingButtonAlpha -= Time.deltaTime * 2;
		}

		DisplayEffects.SetFadeInOutTime(1.3f);
		DisplayEffects.FadeOut();

		while(!(DisplayEffects.IsBlack()))
		{
			yield return new WaitForSeconds(0.2f);
		}

		// The scene stays loaded while the page opens, so this coroutine fades back in and brings
		// the button alpha back to 1 before it frees the state.
		Application.OpenURL(url);

		DisplayEffects.FadeIn();

		while(rankingButtonAlpha < 1)
		{
			yield return new WaitForSeconds(0);
			rankingButtonAlpha += Time.deltaTime * 2;
		}
		buttonState = ButtonState.Default;
	}

	// 遊び方
	IEnumerator GoHowToPlay()
	{
		if(buttonState != ButtonState.Default)
		{
			yield break;
		}
		buttonState = ButtonState.GoHowToPlay;
		audio.Play();

		while(howtoButtonAlpha > 0.3f)
		{
			yield return new WaitForSeconds(0);
			howtoButtonAlpha -= Time.deltaTime * 2;
		}

		DisplayEffects.SetFadeInOutTime(1.3f);
		DisplayEffects.FadeOut();

		while(!(DisplayEffects.IsBlack()))
		{
			yield return new WaitForSeconds(0.2f);
		}

		Application.LoadLevel("howtoplay");

		DisplayEffects.FadeIn();
		buttonState = ButtonState.Default;
	}

	/*---GAME STARTクリック後のボタン---*/
	// モード設定
	IEnumerator GoSelect()
	{
		if(buttonState != ButtonState.Default)
		{
			yield break;
		}
		buttonState = ButtonState.GoSelect;
		audio.Play();

		while(startButtonAlpha > 0.3f)
		{
			yield return new WaitForSeconds(0);
			startButtonAlpha -= Time.deltaTime * 2;
		}

		// Switching isTitle makes the next OnGUI draw the mode screen, and the back button shown
		// there is reset to full alpha.
		isTitle = false;
		backButtonAlpha = 1;
		buttonState = ButtonState.Default;
	}

	// 戻る
	IEnumerator Back()
	{
		if(buttonState != ButtonState.Default)
		{
			yield break;
		}
		buttonState = ButtonState.GoBack;
		audio.Play();

		while(backButtonAlpha > 0.3f)
		{
			yield return new WaitForSeconds(0);
			backButtonAlpha -= Time.deltaTime * 2;
		}

		// Restores the title screen with the start button at full alpha; the alphas of the other
		// title buttons are left as they were.
		isTitle = true;
		startButtonAlpha = 1;
		buttonState = ButtonState.Default;
	}

	// フルスピード
	IEnumerator GoFullSpeed()
	{
		if(buttonState != ButtonState.Default)
		{
			yield break;
		}
		// The state value only has to be something other than Default to block other presses until
		// this coroutine finishes.
		buttonState = ButtonState.GoMain;
		audio.Play();

		while(fullButtonAlpha > 0.3f)
		{
			yield return new WaitForSeconds(0);
			fullButtonAlpha -= Time.deltaTime * 2;
		}

		soundManager.FadeOutBGM();
		DisplayEffects.SetFadeInOutTime(1.3f);
		DisplayEffects.FadeOut();

		while(!(DisplayEffects.IsBlack()))
		{
			yield return new WaitForSeconds(0.2f);
		}

		TemporarySaveData.SetGameMode(TemporarySaveData.GameMode.FullSpeed);

		Application.LoadLevel("main");

		DisplayEffects.FadeIn();
		buttonState = ButtonState.Default;
	}

	// スリーボックス
	IEnumerator GoThreeBoxes()
	{
		if(buttonState != ButtonState.Default)
		{
			yield break;
		}
		buttonState = ButtonState.GoMain;
		audio.Play();

		while(threeButtonAlpha > 0.3f)
		{
			yield return new WaitForSeconds(0);
			threeButtonAlpha -= Time.deltaTime * 2;
		}

		soundManager.FadeOutBGM();
		DisplayEffects.SetFadeInOutTime(1.3f);
		DisplayEffects.FadeOut();

		while(!(DisplayEffects.IsBlack()))
		{
			yield return new WaitForSeconds(0.2f);
		}

		// Same sequence as GoMain; only the mode handed to TemporarySaveData is different.
		TemporarySaveData.SetGameMode(TemporarySaveData.GameMode.ThreeBoxes);

		Application.LoadLevel("main");

		DisplayEffects.FadeIn();
		buttonState = ButtonState.Default;
	}
}
