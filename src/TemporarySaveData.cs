/*
 * Carries one game's score, best combo and time across scene loads for the result screen. The game
 * mode is static, so callers can read it without an instance.
 */
using UnityEngine;

public class TemporarySaveData : MonoBehaviour {
    public enum GameMode {Standard, FullSpeed, ThreeBoxes};
    private int score = 0;
    private int maxCombo = 0;
    private float time = 0.0f;
    private static GameMode gameMode = GameMode.Standard;

    private void Awake () {
        DontDestroyOnLoad(gameObject);
        // Every new instance resets the mode, so SetGameMode must be called after this object
        // wakes.
        gameMode = GameMode.Standard;
    }

    public void SetScore (int s) {
        score = s;
    }

    public void SetMaxCombo (int m) {
        maxCombo = m;
    }

    public void SetTime (float t) {
        time = t;
    }

    public int GetScore () {
        return score;
    }

    public int GetMaxCombo () {
        return maxCombo;
    }

    public float GetTime () {
        return time;
    }

    public static GameMode GetGameMode () {
        return gameMode;
    }

    public static void SetGameMode (GameMode gm) {
        gameMode = gm;
    }
}
