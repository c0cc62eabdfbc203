// The four scenes, as the engine would load them, built from what the scripts look up, with
// blank placeholder art: textures, clips and materials that have a name and a size, nothing more.
using UnityEngine;

public static class Scenes
{
    const int SphereLayer = 8;

    /// <summary>Registers the scenes and the fonts with the engine.</summary>
    public static void Register()
    {
        Engine.RegisterResource("Fonts/v dub", new Font { name = "v dub" });
        Engine.RegisterResource("Fonts/astron boy video", new Font { name = "astron boy video" });
        Engine.RegisterScene("title", Title);
        Engine.RegisterScene("howtoplay", HowToPlay);
        Engine.RegisterScene("main", MainScene);
        Engine.RegisterScene("result", Result);
    }

    static Texture2D Texture(string name, int width, int height) => new Texture2D(width, height) { name = name };

    static AudioClip Clip(string name, float length) => new AudioClip(name, length);

    static Material Paint(string name, float r, float g, float b) => new Material(name, new Color(r, g, b));

    static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();

    static GameObject MainCamera(Vector3 position, Quaternion rotation)
    {
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = position;
        camera.transform.rotation = rotation;
        Add<Camera>(camera);
        return camera;
    }

    static void Title()
    {
        GameObject camera = MainCamera(new Vector3(0, 1, -10), Quaternion.identity);
        Add<AudioSource>(camera).clip = Clip("button", 0.3f);
        TitleScript title = Add<TitleScript>(camera);
        title.logo = Texture("logo", 1024, 256);
        title.button = Texture("button", 256, 64);
        title.lockedButton = Texture("lockedButton", 256, 64);
        title.balloon1 = Texture("balloonFullSpeed", 256, 128);
        title.balloon2 = Texture("balloonThreeBoxes", 256, 128);

        title.soundPrefab = Engine.Asset("SoundManager");
        Add<AudioSource>(title.soundPrefab);
        SoundManager sound = Add<SoundManager>(title.soundPrefab);
        sound.title = Clip("title", 120);
        sound.playing = Clip("playing", 120);
        sound.result = Clip("result", 120);

        title.effecterPrefab = Engine.Asset("DisplayEffects");
        DisplayEffects effects = Add<DisplayEffects>(title.effecterPrefab);
        effects.blackTexture = Texture("black", 16, 16);
        effects.creditTexture = Texture("credit", 1024, 768);

        // Made before a mode is chosen, as TemporarySaveData.Awake resets the mode.
        Add<TemporarySaveData>(new GameObject("TemporarySaveData"));
    }

    static void HowToPlay()
    {
        GameObject camera = MainCamera(new Vector3(0, 1, -10), Quaternion.identity);
        Add<AudioSource>(camera);
        HowToPlayScript howTo = Add<HowToPlayScript>(camera);
        howTo.howto = new[] { Texture("howto1", 1024, 768), Texture("howto2", 1024, 768), Texture("howto3", 1024, 768) };
        howTo.button = Texture("button", 256, 64);
        howTo.buttonClip = Clip("button", 0.3f);
    }

    static void Result()
    {
        GameObject camera = MainCamera(new Vector3(0, 1, -10), Quaternion.identity);
        Add<AudioSource>(camera);
        ResultScript result = Add<ResultScript>(camera);
        result.button = Texture("button", 256, 64);
        result.buttonClip = Clip("button", 0.3f);
    }

    /// <summary>A tile-sized prefab with a renderer and, if solid, a collider.</summary>
    static GameObject Piece(string name, string tag, Material material, bool solid)
    {
        GameObject piece = Engine.Asset(name);
        piece.tag = tag;
        piece.transform.localScale = new Vector3(10, 1, 10);
        Add<Renderer>(piece).material = material;
        if (solid)
            Add<Collider>(piece);
        return piece;
    }

    static GameObject Effect(string name, float r, float g, float b) => Piece(name, "Untagged", Paint(name, r, g, b), false);

    static GameObject Overlay(string name, Vector3 scale)
    {
        GameObject overlay = Engine.Asset(name);
        overlay.transform.localScale = scale;
        Add<GUITexture>(overlay);
        return overlay;
    }

    static readonly (string tag, float r, float g, float b)[] Colours = { ("magenta", 1, 0, 1), ("cyan", 0, 1, 1), ("yellow", 1, 1, 0) };

    static void MainScene()
    {
        // Top-down over the 6 x 6 field of 11-unit cells and the three columns right of it.
        GameObject camera = MainCamera(new Vector3(44, 100, 28), Quaternion.Euler(90, 0, 0));
        camera.GetComponent<Camera>().orthographicSize = 38;
        Add<AspectUtility>(camera);

        GameObject background = new GameObject("Background");
        background.transform.position = new Vector3(44, -50, 28);
        background.transform.localScale = new Vector3(200, 1, 200);
        Add<Renderer>(background).material = Paint("stars", 0, 0, 0.1f);
        Add<MoveCamera>(background);

        GameObject manager = new GameObject("GameManager");
        Add<AudioSource>(manager);
        GameManager gm = Add<GameManager>(manager);
        gm.margin = 1;
        gm.rouletteClip = Clip("roulette", 0.05f);

        GameObject turnEffect = Effect("TurnEffect", 1, 1, 1);
        Add<ArrowEffect>(turnEffect);
        gm.turnArrowEffectPrefab = turnEffect;

        // Rotated 180 degrees, an arrow sends spheres towards +z; the random quarter turns of the
        // edge rows then never point off the field.
        gm.arrowPrefab = Piece("Arrow", "arrow", Paint("arrow", 1, 1, 1), true);
        gm.arrowPrefab.transform.rotation = Quaternion.Euler(0, 180, 0);
        Add<AudioSource>(gm.arrowPrefab).clip = Clip("turn", 0.2f);
        MoveArrow arrow = Add<MoveArrow>(gm.arrowPrefab);
        arrow.normalMaterial = Paint("arrow", 1, 1, 1);
        arrow.fixedMaterial = Paint("arrowFixed", 0.3f, 0.3f, 0.3f);
        arrow.turnMaterial = Paint("arrowTurn", 1, 0.5f, 0);
        arrow.effectPrefab = turnEffect;

        GameObject destroy = Effect("Burst", 1, 1, 1), destroyBig = Effect("BigBurst", 1, 1, 1), fail = Effect("Fail", 1, 0, 0);
        GameObject just = Effect("Just", 1, 1, 1), rainbow = Effect("RainbowBurst", 1, 1, 1);
        Add<AudioSource>(rainbow);
        Add<RainbowEffect>(rainbow).starClip = Clip("star", 1);

        gm.boxPrefabs = new GameObject[Colours.Length];
        gm.spherePrefabs = new GameObject[Colours.Length];
        for (int i = 0; i < Colours.Length; i++)
        {
            (string tag, float r, float g, float b) = Colours[i];
            GameObject box = Piece(tag + "Box", tag, Paint(tag + "Box", r, g, b), true);
            BoxController controller = Add<BoxController>(box);
            controller.normalMaterial = Paint(tag + "Box", r, g, b);
            controller.lockedMaterial = Paint("lockedBox", 0.3f, 0.3f, 0.3f);
            GameObject light = Engine.Asset(tag + "Light");
            light.transform.localScale = new Vector3(8, 0.1f, 8);
            Add<Renderer>(light).material = Paint(tag + "Light", r, g, b);
            Add<BoxLight>(light);
            light.transform.parent = box.transform;
            gm.boxPrefabs[i] = box;

            GameObject sphere = Piece(tag + "Sphere", tag, Paint(tag + "Sphere", r, g, b), true);
            sphere.layer = SphereLayer;
            sphere.transform.position = new Vector3(0, 3, 0);
            sphere.transform.localScale = new Vector3(4, 4, 4);
            Add<Rigidbody>(sphere);
            MoveSphere move = Add<MoveSphere>(sphere);
            move.destroyPrefab = destroy;
            move.destroyBigPrefab = destroyBig;
            move.destroyRainbowPrefab = rainbow;
            move.failPrefab = fail;
            move.justPrefab = just;
            gm.spherePrefabs[i] = sphere;
        }
        gm.nextBoxPrefab = Piece("NextBox", "wait", Paint("nextBox", 0.5f, 0.5f, 0.5f), true);

        gm.readyPrefab = Overlay("READY", new Vector3(0.5f, 0.2f, 1));
        gm.goPrefab = Overlay("GO", new Vector3(0.3f, 0.2f, 1));
        gm.gameOverPrefab = Overlay("GAME OVER", new Vector3(0.6f, 0.2f, 1));
        gm.targetEffectPrefab = Effect("Target", 1, 0, 0);
        Add<TargetEffect>(gm.targetEffectPrefab);

        GameObject hud = new GameObject("GUIManager");
        Add<AudioSource>(hud);
        GUIManager gui = Add<GUIManager>(hud);
        gui.hpBox = Texture("hpBox", 64, 16);
        gui.hpBar = Texture("hpBar", 64, 16);
        gui.eventBox = Texture("eventBox", 64, 64);
        gui.topBoxesLockTex = Texture("TopBoxesLock", 128, 128);
        gui.leftBoxesLockTex = Texture("LeftBoxesLock", 128, 128);
        gui.fixArrowsTex = Texture("FixArrowFive", 128, 128);
        gui.fastSpawnTex = Texture("FastSpawn", 128, 128);
        gui.shuffleArrowsTex = Texture("ShuffleArrows", 128, 128);
        gui.shuffleBoxesTex = Texture("ShuffleBoxes", 128, 128);
        gui.decideClip = Clip("decide", 0.5f);

        Add<ComboManager>(new GameObject("ComboManager"));
    }
}
