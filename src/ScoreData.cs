/*
 * Serializable record of one leaderboard entry with its rank.
 */
using UnityEngine;

[System.Serializable]
public class ScoreData {
    public string name;
    public int score;
    public float time;
    public int rank;
}
