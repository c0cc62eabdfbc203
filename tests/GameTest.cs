using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game as the host does, on a fresh engine: typed commands in; what it printed,
/// showed and holds out.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly List<string> printed = new List<string>();
    readonly string prefs = Path.GetTempFileName();
    protected GameManager gm;

    /// <summary>The title screen after one frame, with these records in PlayerPrefs.</summary>
    protected void Start(int seed = 1, string records = "")
    {
        File.WriteAllText(prefs, records.Replace(' ', '\n'));
        PlayerPrefs.Path = prefs;
        PlayerPrefs.Reload();
        // Its state is static: it outlives a run of the engine, as it outlives a scene.
        DisplayEffects.NoEffect();
        Engine.Output = printed.Add;
        // No score server unless a test starts one: the proxy points at a closed port here.
        HttpClient.DefaultProxy = new WebProxy("http://localhost:" + FreePort());
        Program.Start(seed);
    }

    public virtual void Dispose() => File.Delete(prefs);

    protected static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    protected static void Type(params string[] commands)
    {
        foreach (string command in commands)
            Program.Execute(command);
    }

    protected static GuiCall Drawn(string kind, string text) => Engine.Screen.LastOrDefault(c => c.kind == kind && c.text == text);

    protected static T Find<T>() where T : UnityEngine.Object => (T)UnityEngine.Object.FindObjectOfType(typeof(T));

    protected static T[] FindAll<T>() where T : UnityEngine.Object => (T[])UnityEngine.Object.FindObjectsOfType(typeof(T));

    protected static void WaitUntil(Func<bool> condition, float seconds)
    {
        for (float t = 0; t < seconds && !condition(); t += Engine.FrameTime)
            Engine.Frame();
        Assert.True(condition(), "still waiting after " + seconds + " s");
    }

    /// <summary>From the title to a game in that mode, once its countdown is over.</summary>
    protected void StartGame(string mode = "STANDARD")
    {
        Type("click GAME START", "wait 0.5", "click " + mode);
        WaitUntil(() => Engine.Scene == "main", 5);
        gm = Find<GameManager>();
        Type("wait 3.9");
    }

    protected GameObject Cell(int x, int y) => gm.GetFieldElement(x, y);

    /// <summary>Where a cell is on screen, moved off its centre by (dx, dz) world units.</summary>
    protected static string ScreenPoint(GameObject go, float dx = 0, float dz = 0)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position + new Vector3(dx, 0, dz));
        return p.x + " " + p.y;
    }

    protected const float Left = 90, Right = 270, Up = 180, Down = 0;

    /// <summary>Turns an arrow to send spheres that way.</summary>
    protected void Point(int x, int y, float way) => Cell(x, y).transform.rotation = Quaternion.Euler(0, way, 0);

    /// <summary>Lays the arrows from the entry corner along the bottom row and up column 1 to the
    /// open left box of that colour or, where there is none, up to the open top box.</summary>
    protected void Steer(string colour)
    {
        int width = gm.GetFieldWidth(), height = gm.GetFieldHeight();
        int row = Enumerable.Range(0, height - 1).FirstOrDefault(j => Cell(0, j).tag == colour, -1);
        int column = row >= 0 ? 1 : Enumerable.Range(1, width - 1).First(i => Cell(i, height - 1).tag == colour);
        for (int i = column + 1; i < width; i++)
            Point(i, 0, Left);
        for (int j = 0; j < (row >= 0 ? row : height - 1); j++)
            Point(column, j, Up);
        if (row >= 0)
            Point(1, row, Left);
    }

    /// <summary>The sphere farthest along, on the field.</summary>
    protected static MoveSphere Leading() => FindAll<MoveSphere>().OrderBy(s => s.transform.position.x).First();

    protected static float Private(object target, string field) =>
        Convert.ToSingle(target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(target));
}
