// Stand-in for the game's score server. It listens on the port given on its command line and
// takes the game's requests through the http_proxy setting, so the URLs in the scripts stay as
// they are: getscore.php answers the ranking of the posted mode as JSON, best score first;
// submit.php stores an entry, in memory only, and answers with its rank as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

public static class ScoreServer
{
    record Entry(string name, int score, float time, int combo, string mode);

    static readonly List<Entry> entries = new List<Entry>();

    public static void Main(string[] args)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add($"http://*:{int.Parse(args[0])}/");
        listener.Start();
        Console.WriteLine($"score server on port {args[0]}");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string answer = Answer(context.Request.Url.AbsolutePath, ReadForm(context.Request));
            if (answer == null)
                context.Response.StatusCode = 404;
            byte[] body = Encoding.UTF8.GetBytes(answer ?? "not found");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    static Dictionary<string, string> ReadForm(HttpListenerRequest request)
    {
        string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        Dictionary<string, string> form = new Dictionary<string, string>();
        foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] kv = pair.Split('=', 2);
            form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
        }
        return form;
    }

    static string Field(Dictionary<string, string> form, string name) => form.TryGetValue(name, out string value) ? value : string.Empty;

    /// <summary>The rank of a score in a mode: one more than the number of better scores.</summary>
    static int Rank(string mode, int score) => 1 + entries.Count(e => e.mode == mode && e.score > score);

    static string Answer(string path, Dictionary<string, string> form)
    {
        string mode = Field(form, "mode");
        Console.WriteLine($"{path} {string.Join(" ", form.Select(f => f.Key + "=" + f.Value))}");
        if (path.EndsWith("/getscore.php"))
        {
            var ranking = entries.Where(e => e.mode == mode).OrderByDescending(e => e.score)
                .Select(e => new { e.name, e.score, e.time, rank = Rank(mode, e.score) });
            return JsonSerializer.Serialize(ranking, new JsonSerializerOptions { IncludeFields = true });
        }
        if (path.EndsWith("/submit.php"))
        {
            int.TryParse(Field(form, "score"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int score);
            int.TryParse(Field(form, "combo"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int combo);
            float.TryParse(Field(form, "time"), NumberStyles.Float, CultureInfo.InvariantCulture, out float time);
            entries.Add(new Entry(Field(form, "name"), score, time, combo, mode));
            return Rank(mode, score).ToString(CultureInfo.InvariantCulture);
        }
        return null;
    }
}
