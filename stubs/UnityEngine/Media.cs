// Stand-in for the Unity engine's sound and rendering: what an AudioSource, a Renderer and a
// Material hold, kept as state for the host's screen. Nothing is heard or drawn.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Seconds.</summary>
        public float length { get; }

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioSource : Behaviour
    {
        double playedAt = double.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }

        /// <summary>The clip of the last PlayOneShot.</summary>
        public AudioClip lastOneShot { get; private set; }

        /// <summary>A looping clip plays until another is played; any other for its length.</summary>
        public bool isPlaying => clip != null && (loop ? playedAt > double.NegativeInfinity : Engine.Now - playedAt < clip.length);

        public void Play() => playedAt = Engine.Now;

        public void PlayOneShot(AudioClip clip) => lastOneShot = clip;

        internal override Component CopyTo(GameObject go)
        {
            AudioSource copy = (AudioSource)base.CopyTo(go);
            copy.playedAt = double.NegativeInfinity;
            return copy;
        }
    }

    public class Material : Object
    {
        public Color color { get; set; }

        public Material(string name, Color color)
        {
            this.name = name;
            this.color = color;
        }

        public Material(Material source) : this(source.name, source.color) { }
    }

    public class Renderer : Component
    {
        Material current;
        bool own;

        /// <summary>Reading it gives this renderer its own copy, so that changing its colour changes no other.</summary>
        public Material material
        {
            get
            {
                if (!own && current != null)
                {
                    current = new Material(current);
                    own = true;
                }
                return current;
            }
            set
            {
                current = value;
                own = false;
            }
        }

        public bool enabled { get; set; } = true;

        internal override Component CopyTo(GameObject go)
        {
            Renderer copy = (Renderer)base.CopyTo(go);
            copy.own = false;
            return copy;
        }
    }
}
