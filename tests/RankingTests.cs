/*
 * Checks the online ranking against a score server process that each test starts itself.
 * StartServer launches it on a free port, waits for its first line of output and points the
 * default HTTP proxy at it, so the game's requests and the test's own Post calls both reach it.
 * Submit fills the ranking directly, and Rank reads the HUD's rank. Dispose stops the process
 * before the base class deletes the prefs file.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using UnityEngine;
using Xunit;

/// <summary>The online ranking, through the score server stand-in reached by the proxy setting.</summary>
public class RankingTests : GameTest
{
    Process server;

    void StartServer()
    {
        int port = FreePort();
        server = Process.Start(new ProcessStartInfo("dotnet", $"ScoreServer.dll {port}")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
        });
        // Blocks until the server writes its first line, so that no request is sent before it is
        // listening.
        server.StandardOutput.ReadLine();
        // Replaces the proxy that Start pointed at a closed port.
        HttpClient.DefaultProxy = new WebProxy("http://localhost:" + port);
    }

    public override void Dispose()
    {
        server?.Kill();
        base.Dispose();
    }

    static string Post(string page, params (string, string)[] fields)
    {
        using HttpClient client = new HttpClient();
        // The host name is never resolved directly; the default proxy routes the request to the
        // local server.
        HttpResponseMessage answer = client.PostAsync("http://scores.example/direction_arrows/secretScriptdir/" + page,
            new FormUrlEncodedContent(fields.ToDictionary(f => f.Item1, f => f.Item2))).Result;
        return answer.Content.ReadAsStringAsync().Result;
    }

    static void Submit(string name, int score) =>
        Post("submit.php", ("name", name), ("score", score.ToString()), ("time", "60"), ("combo", "0"), ("mode", "standard"));

    /// <summary>
    /// The rank is the text of the label drawn right after the RANK label.
    /// </summary>
    static string Rank() => Engine.Screen[Engine.Screen.IndexOf(Drawn("label", "RANK")) + 1].text;

    [Fact]
    public void TheRankInTheHudFollowsTheScore()
    {
        Start();
        StartServer();
        Submit("high", 150);
        Submit("low", 50);
        StartGame();
        // Before any points are scored the HUD shows no rank.
        Assert.Equal("--", Rank());
        Steer(Leading().tag);
        WaitUntil(() => gm.GetScore() == 100, 8);
        // Between the two submitted scores of 150 and 50, a score of 100 ranks second.
        WaitUntil(() => Rank() == "2", 2);
        Steer(Leading().tag);
        WaitUntil(() => gm.GetScore() == 200, 8);
        WaitUntil(() => Rank() == "1", 2);
    }

    [Fact]
    public void OnAnEmptyRankingTheHudRankIsFirst()
    {
        Start();
        StartServer();
        StartGame();
        // With no entries on the server, the player ranks first even with a score of 0.
        WaitUntil(() => Rank() == "1", 2);
    }

    /// <summary>The result screen of a game that scored 1234.</summary>
    void Result()
    {
        Start();
        // Loads the result scene directly; the score is set after one frame, once the scene's
        // objects exist.
        Application.LoadLevel("result");
        Type("wait 0.1");
        Find<TemporarySaveData>().SetScore(1234);
    }

    [Fact]
    public void SubmitSendsTheEntryOnceAndShowsItsRank()
    {
        Result();
        StartServer();
        Submit("best", 5000);
        // The name is cut to its first ten characters, and the second SUBMIT click sends nothing
        // more.
        Type("type alexandrinas", "click SUBMIT", "click SUBMIT", "wait 1");
        Assert.NotNull(Drawn("textfield", "alexandrin"));
        Assert.NotNull(Drawn("label", "2"));
        Assert.Null(Drawn("button", "SUBMIT"));
        string ranking = Post("getscore.php", ("mode", "standard"));
        // Splitting on the quoted name leaves one piece after it, so the ranking holds exactly one
        // entry for it.
        Assert.Single(ranking.Split("\"alexandrin\"").Skip(1));
        Assert.Contains("\"name\":\"alexandrin\",\"score\":1234", ranking);
    }

    [Fact]
    public void AnEmptyNameIsNotSent()
    {
        Result();
        StartServer();
        // Typing nothing leaves the name empty; the button stays, and the server's ranking stays
        // empty.
        Type("type", "click SUBMIT", "wait 1");
        Assert.NotNull(Drawn("button", "SUBMIT"));
        Assert.Equal("[]", Post("getscore.php", ("mode", "standard")));
    }

    [Fact]
    public void WithNoServerSubmitShowsError()
    {
        // No server is started, so the request meets the closed port that Start set and fails.
        Result();
        Type("click SUBMIT", "wait 1");
        Assert.NotNull(Drawn("label", "ERROR"));
    }
}
