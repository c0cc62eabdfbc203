// Replacement for the iTween tween library: MoveTo and RotateTo, linear over game time. A tween
// is a component on the moved object; it sends "oncomplete" to the object when it ends, and a
// new tween of the same kind on the object replaces the running one.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    enum Kind { Move, Rotate }

    Kind kind;
    bool running;
    float duration, delay, elapsed;
    Vector3 from, to;
    string oncomplete;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
            hash[args[i]] = args[i + 1];
        return hash;
    }

    /// <summary>Moves the object to "position" over "time" seconds, after "delay".</summary>
    public static void MoveTo(GameObject target, Hashtable args) =>
        Launch(target, Kind.Move, args, target.transform.position, (Vector3)args["position"]);

    /// <summary>Turns the object about y to the angle "y" (degrees) over "time" seconds.</summary>
    public static void RotateTo(GameObject target, Hashtable args)
    {
        Vector3 angles = target.transform.rotation.eulerAngles;
        Launch(target, Kind.Rotate, args, angles, new Vector3(angles.x, System.Convert.ToSingle(args["y"]), angles.z));
    }

    static void Launch(GameObject target, Kind kind, Hashtable args, Vector3 from, Vector3 to)
    {
        iTween tween = null;
        foreach (iTween t in target.GetComponents(typeof(iTween)))
            if (t.kind == kind)
                tween = t;
        if (tween == null)
            tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.from = from;
        tween.to = to;
        tween.duration = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
        tween.delay = args.ContainsKey("delay") ? System.Convert.ToSingle(args["delay"]) : 0f;
        tween.oncomplete = args["oncomplete"] as string;
        tween.elapsed = 0;
        tween.running = true;
    }

    void Update()
    {
        if (!running)
            return;
        elapsed += Time.deltaTime;
        if (elapsed < delay)
            return;
        float t = duration > 0 ? (elapsed - delay) / duration : 1f;
        Vector3 now = Vector3.Lerp(from, to, t);
        if (kind == Kind.Move)
            transform.position = now;
        else
            transform.rotation = Quaternion.Euler(now.x, now.y, now.z);
        if (t < 1f)
            return;
        running = false;
        if (oncomplete != null)
            gameObject.SendMessage(oncomplete);
    }
}
