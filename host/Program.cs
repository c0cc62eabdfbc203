// Plays the engine's part: loads the title scene and runs frames from typed commands, one a line
// on standard input, until the input ends or the game quits. See README.md for the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int seedAt = Array.IndexOf(args, "--seed");
        Start(seedAt >= 0 ? int.Parse(args[seedAt + 1]) : (int?)null);
        string line;
        while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
            Execute(line);
        return 0;
    }

    /// <summary>A fresh engine with the scenes registered, in the title scene after one frame.</summary>
    public static void Start(int? seed)
    {
        Engine.Reset();
        if (seed.HasValue)
            UnityEngine.Random.seed = seed.Value;
        Scenes.Register();
        Engine.LoadScene("title");
        Engine.Frame();
    }

    /// <summary>Carries out one typed command. Each but wait and show runs a frame with its input,
    /// then one more, so that the screen shows what the input did.</summary>
    public static void Execute(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
        switch (words[0])
        {
            case "":
                return;
            case "wait":
                for (int frames = (int)Math.Round(Number(rest) / Engine.FrameTime); frames > 0 && !Engine.HasQuit; frames--)
                    Engine.Frame();
                return;
            case "click" when !IsPoint(rest):
                GuiCall button = Engine.Screen.LastOrDefault(call => call.kind == "button" && call.text == rest);
                if (button == null)
                {
                    Engine.Output("no button " + rest);
                    return;
                }
                Engine.MoveMouse(button.rect.x + button.rect.width / 2, UnityEngine.Screen.height - button.rect.y - button.rect.height / 2);
                Engine.Click(false);
                break;
            case "click":
            case "rclick":
            case "move":
                string[] xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Engine.MoveMouse(Number(xy[0]), Number(xy[1]));
                if (words[0] != "move")
                    Engine.Click(words[0] == "rclick");
                break;
            case "key":
                Engine.Hold(rest);
                Engine.Frame();
                Engine.Release(rest);
                break;
            case "hold":
                Engine.Hold(rest);
                break;
            case "release":
                Engine.Release(rest);
                break;
            case "type":
                Engine.Type(rest);
                break;
            case "show":
                Engine.Output(Show());
                return;
            default:
                Engine.Output("unknown command: " + line);
                return;
        }
        Engine.Frame();
        Engine.Frame();
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static bool IsPoint(string text)
    {
        string[] xy = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _)
            && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _);
    }

    /// <summary>The last frame's GUI calls, GUITextures, objects with a Renderer or Collider, and AudioSources.</summary>
    public static string Show()
    {
        List<string> lines = new List<string> { "scene " + Engine.Scene };
        lines.AddRange(Engine.Screen.Select(call => "  gui " + call));
        Camera camera = Camera.main;
        foreach (GameObject go in Engine.Objects)
        {
            GUITexture overlay = go.GetComponent<GUITexture>();
            if (overlay != null)
                lines.Add($"  guitexture {go.name} alpha {overlay.color.a:0.##} scale {go.transform.localScale}");
            Renderer renderer = go.GetComponent<Renderer>();
            if (renderer != null || go.GetComponent<Collider>() != null)
            {
                Vector3 screen = camera != null ? camera.WorldToScreenPoint(go.transform.position) : go.transform.position;
                string look = renderer == null ? string.Empty
                    : $" {renderer.material.name} alpha {renderer.material.color.a:0.##}" + (renderer.enabled ? string.Empty : " hidden");
                lines.Add($"  object {go.name} tag {go.tag} at ({screen.x:0}, {screen.y:0}) y {go.transform.rotation.eulerAngles.y:0} scale {go.transform.localScale}{look}");
            }
            AudioSource audio = go.GetComponent<AudioSource>();
            if (audio != null && audio.clip != null && (audio.isPlaying || audio.mute))
                lines.Add($"  audio {go.name} {audio.clip.name} playing {audio.isPlaying} volume {audio.volume:0.##} mute {audio.mute}");
        }
        return string.Join(Environment.NewLine, lines);
    }
}
