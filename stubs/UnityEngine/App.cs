// Stand-in for the Unity engine's application services: scene loading, quitting, opening URLs,
// PlayerPrefs kept in a plain text file, Debug's log, and WWW as a real HTTP POST.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Application
    {
        public static bool runInBackground { get; set; }

        /// <summary>Loads the scene at the end of the frame.</summary>
        public static void LoadLevel(string name) => Engine.pendingLevel = name;

        public static void Quit()
        {
            Engine.Output("[quit]");
            Engine.HasQuit = true;
        }

        public static void OpenURL(string url) => Engine.Output("[open " + url + "]");
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Output(message?.ToString());

        public static void LogError(object message) => Engine.Output("[error] " + message);
    }

    /// <summary>Keys and values, one "key=value" a line, in the file at Path; read at the first use.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        /// <summary>The file, by default playerprefs.txt in the working folder.</summary>
        public static string Path { get; set; } = "playerprefs.txt";

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null)
                    return values;
                values = new Dictionary<string, string>();
                if (File.Exists(Path))
                    foreach (string line in File.ReadAllLines(Path))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0)
                            values[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                return values;
            }
        }

        /// <summary>Forgets what was read, so that the file is read again at the next use.</summary>
        public static void Reload() => values = null;

        public static int GetInt(string key) =>
            Values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0;

        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);

        public static float GetFloat(string key) =>
            Values.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f;

        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", CultureInfo.InvariantCulture);

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in Values)
                lines.Add(pair.Key + "=" + pair.Value);
            File.WriteAllLines(Path, lines);
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>A form POSTed through HttpClient, which follows the http_proxy setting. A coroutine
    /// that yields it resumes when the answer is in.</summary>
    public class WWW
    {
        readonly Task task;

        public string text { get; private set; } = string.Empty;
        public string error { get; private set; }
        public bool isDone => task.IsCompleted;

        public WWW(string url, WWWForm form)
        {
            task = Send(url, form);
            Engine.requests.Add(this);
        }

        async Task Send(string url, WWWForm form)
        {
            try
            {
                using HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        internal void Wait() => task.Wait(TimeSpan.FromSeconds(15));
    }
}
