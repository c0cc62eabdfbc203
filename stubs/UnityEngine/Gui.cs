// Stand-in for the Unity engine's immediate-mode GUI, screen and input. Each GUI call is kept as
// the frame's screen (Engine.Screen); a button is pressed by the frame's left click, and the
// text field holds what the host typed.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, MiddleCenter, LowerLeft, LowerCenter }

    public enum KeyCode { LeftShift, Mouse0, Mouse1 }

    public class Font : Object { }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
        public TextAnchor alignment;
        public RectOffset border = new RectOffset(0, 0, 0, 0);
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public Vector2 contentOffset;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            font = other.font;
            fontSize = other.fontSize;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            alignment = other.alignment;
            border = other.border;
            padding = other.padding;
            contentOffset = other.contentOffset;
        }

        /// <summary>Each character is 0.6 of the font size wide; a line is 1.2 of it high.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            int size = fontSize > 0 ? fontSize : 12;
            return new Vector2(content.text.Length * size * 0.6f + padding.left + padding.right,
                size * 1.2f + padding.top + padding.bottom);
        }
    }

    public class GUIContent
    {
        public string text = string.Empty;
        public Texture image;

        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
    }

    public class GUISkin
    {
        public GUIStyle textField = new GUIStyle { fontSize = 12 };
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static int depth;
        public static GUISkin skin = new GUISkin();
        internal static readonly Stack<Vector2> groups = new Stack<Vector2>();

        /// <summary>Moves a rect by the open groups, into screen coordinates (y down).</summary>
        static Rect Place(Rect r)
        {
            foreach (Vector2 offset in groups)
            {
                r.x += offset.x;
                r.y += offset.y;
            }
            return r;
        }

        static Rect Draw(string kind, Rect r, string text)
        {
            Rect placed = Place(r);
            Engine.drawing.Add(new GuiCall { kind = kind, rect = placed, text = text, alpha = color.a });
            return placed;
        }

        public static void Label(Rect position, string text, GUIStyle style) => Draw("label", position, text);

        public static void Box(Rect position, GUIContent content, GUIStyle style) =>
            Draw("box", position, content.image != null ? content.image.name : content.text);

        public static void DrawTexture(Rect position, Texture image) => Draw("texture", position, image.name);

        /// <summary>True when this frame's left click falls in the button.</summary>
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Rect placed = Draw("button", position, text);
            return Engine.guiClick.HasValue && placed.Contains(Engine.guiClick.Value);
        }

        /// <summary>The text typed by the host, cut to maxLength, else the text given.</summary>
        public static string TextField(Rect position, string text, int maxLength)
        {
            if (Engine.typed != null)
            {
                text = Engine.typed.Length > maxLength ? Engine.typed.Substring(0, maxLength) : Engine.typed;
                Engine.typed = null;
            }
            Draw("textfield", position, text);
            return text;
        }

        public static void BeginGroup(Rect position) => groups.Push(new Vector2(position.x, position.y));

        public static void EndGroup() => groups.Pop();
    }

    /// <summary>A picture laid over the screen, tinted by its colour.</summary>
    public class GUITexture : Behaviour
    {
        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    }

    public static class Resources
    {
        /// <summary>What the host registered under that path, or null.</summary>
        public static Object Load(string path) => Engine.resources.TryGetValue(path, out Object asset) ? asset : null;
    }

    public static class Screen
    {
        public static int width => 800;
        public static int height => 600;
    }

    public static class Input
    {
        /// <summary>In pixels from the bottom-left corner of the screen.</summary>
        public static Vector3 mousePosition => Engine.mouse;

        public static bool GetKey(KeyCode key) => GetKey(key.ToString());
        public static bool GetKey(string name) => Engine.held.Contains(Engine.KeyName(name));

        /// <summary>True in the frame the key is let go.</summary>
        public static bool GetKeyUp(KeyCode key) => GetKeyUp(key.ToString());
        public static bool GetKeyUp(string name) => Engine.released.Contains(Engine.KeyName(name));
    }
}
