/*
 * Plays whole games through the shared harness. Each test restarts the engine with Start, most
 * reach a mode through StartGame, then lay arrows with Steer or Point and advance frames with
 * WaitUntil or typed waits until the score, health, combo or event being checked has changed. The
 * game is read through GameManager's getters, private fields by reflection, the objects alive in
 * the engine and the calls drawn on screen. NextEvent forces the event roulette's outcome by
 * reseeding UnityEngine.Random just before a roll, so the event tests can walk through the events
 * in a fixed order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests : GameTest
{
    [Fact]
    public void StandardStartsWithACountdownAFieldAndThreeQueuedSpheres()
    {
        Start();
        // The same steps as StartGame, done by hand so the mode and the countdown can be checked
        // part way through.
        Type("click GAME START", "wait 0.5", "click STANDARD");
        WaitUntil(() => Engine.Scene == "main", 5);
        Assert.Equal(TemporarySaveData.GameMode.Standard, TemporarySaveData.GetGameMode());
        Type("wait 1.5");
        Assert.Equal("playing", Find<SoundManager>().audio.clip.name);
        Assert.Contains("READY(Clone)", Program.Show());
        Type("wait 2");
        Assert.Contains("GO(Clone)", Program.Show());
        Assert.Equal(25, FindAll<MoveArrow>().Length);
        Assert.Equal(10, FindAll<BoxController>().Length);
        // The three queued spheres sit 11 units apart, at x 66, 77 and 88.
        Assert.Equal(new[] { 66f, 77f, 88f }, FindAll<MoveSphere>().Select(s => s.transform.position.x).OrderBy(x => x));
    }

    [Fact]
    public void ASphereScoresInItsColourAndCostsHealthInAnother()
    {
        Start();
        StartGame();
        Steer(Leading().tag);
        // The score is first seen above 0 but under 100, then reaches 100, so a hit's points count
        // up over several frames rather than landing at once.
        WaitUntil(() => gm.GetScore() > 0, 8);
        Assert.True(gm.GetScore() < 100);
        WaitUntil(() => gm.GetScore() == 100, 1);
        Assert.Equal(5, gm.GetHealth());
        Assert.NotNull(Drawn("label", "1"));
        Assert.Equal(5, gm.GetHealth());
        // The empty-text label's width follows health: 152 at full health of 5, and 121.6 after
        // one miss, which is 152 × 4 / 5.
        Assert.Equal(152f, Engine.Screen.Last(c => c.kind == "label" && c.text == "").rect.width, 3);
        WaitUntil(() => !Engine.Objects.Any(go => go.name == "Burst(Clone)"), 1.1f);
        string second = Leading().tag;
        // Steers to any colour except the next sphere's own, so that sphere is bound to miss.
        Steer(new[] { "magenta", "cyan", "yellow" }.First(c => c != second));
        WaitUntil(() => gm.GetHealth() == 4, 8);
        Type("wait 0.1");
        Assert.Equal(100, gm.GetScore());
        Assert.Equal(121.6f, Engine.Screen.Last(c => c.kind == "label" && c.text == "").rect.width, 3);
        int countdown = Engine.Screen.IndexOf(Drawn("label", "NEXT EVENT")) + 1;
        // The label drawn right after NEXT EVENT shows the event timer rounded up to whole
        // seconds.
        Assert.Equal(Mathf.CeilToInt(gm.GetEventTimer()).ToString(), Engine.Screen[countdown].text);
        WaitUntil(() => !Engine.Objects.Any(go => go.name == "Fail(Clone)"), 1.1f);
    }

    float Yaw(int x, int y) => Cell(x, y).transform.rotation.eulerAngles.y;

    [Fact]
    public void ClicksTurnArrowsPastDirectionsWithNoTile()
    {
        Start();
        StartGame();
        Point(2, 2, Up);
        // The click lands 3.5 units off the cell's centre on both axes, yet still turns that
        // cell's arrow.
        Type("click " + ScreenPoint(Cell(2, 2), 3.5f, 3.5f));
        Assert.Equal("movingArrow", Cell(2, 2).tag);
        Assert.Contains(Engine.Objects, go => go.name == "TurnEffect(Clone)");
        Type("wait 0.5");
        // One left click turns an arrow from Up to Left.
        Assert.Equal(Left, Yaw(2, 2), 1);
        Assert.Equal("arrow", Cell(2, 2).tag);
        Assert.DoesNotContain(Engine.Objects, go => go.name == "TurnEffect(Clone)");
        // The bottom row has nothing below it, so a quarter turn that way is skipped.
        Point(2, 0, Left);
        Type("click " + ScreenPoint(Cell(2, 0), 3.5f, 3.5f), "wait 0.2");
        Assert.Equal(Right, Yaw(2, 0), 1);
        // A right click turns the other way and brings the arrow from Right back to Left.
        Type("rclick " + ScreenPoint(Cell(2, 0), 3.5f, 3.5f), "wait 0.2");
        Assert.Equal(Left, Yaw(2, 0), 1);
        // With left shift held, a left click turns the same way as a right click: from Left back
        // to Up.
        Type("hold leftshift", "click " + ScreenPoint(Cell(2, 2), 3.5f, 3.5f), "release leftshift", "wait 0.2");
        Assert.Equal(Up, Yaw(2, 2), 1);
    }

    [Fact]
    public void ASphereWaitsOnATurningArrowAndEarnsABonus()
    {
        Start();
        StartGame();
        MoveSphere sphere = Leading();
        Steer(sphere.tag);
        // The turn at column 1 is left to the player: a right turn from left is up, a left turn from up is left.
        bool up = Cell(1, 0).transform.rotation.eulerAngles.y > 135;
        Point(1, 0, up ? Left : Up);
        // Waits until the sphere is just short of the arrow cell, at x 11, so that the turn comes
        // while the sphere is arriving.
        WaitUntil(() => sphere.transform.position.x < 11.6f, 8);
        Type((up ? "rclick " : "click ") + ScreenPoint(Cell(1, 0), 3.5f, 3.5f));
        WaitUntil(() => Engine.Objects.Any(go => go.name == "Just(Clone)"), 0.1f);
        Assert.Equal("movingArrow", Cell(1, 0).tag);
        Type("wait 0.05");
        // While the arrow is still turning, the sphere is held on the arrow cell at x 11.
        Assert.Equal(11f, sphere.transform.position.x, 3);
        // Two hundred points, twice the 100 that a plain hit gives in the other tests.
        WaitUntil(() => gm.GetScore() == 200, 4);
    }

    [Fact]
    public void ThreeHitsOfAColourInARowMakeACombo()
    {
        Start(36); // three yellow spheres come first
        StartGame();
        Steer("yellow");
        ComboManager combo = Find<ComboManager>();
        WaitUntil(() => ComboManager.GetCombo() == 2, 15);
        // Below a combo of three, the combo display stays off to the right, beyond x 100; a second
        // after the third hit it has moved to x 61.
        Assert.True(combo.transform.position.x > 100);
        WaitUntil(() => ComboManager.GetCombo() == 3, 6);
        Assert.Contains(Engine.Objects, go => go.name == "BigBurst(Clone)");
        Type("wait 1");
        Assert.Equal(61f, combo.transform.position.x, 2);
        Assert.NotNull(Drawn("label", "3"));
        // Each hit scores 100 × 1.5^combo, rounded up; the third hit is ceil(100 × 3.375) =
        // ceil(337.5) = 338.
        Assert.Equal(100 + 100 + 338, gm.GetScore());
        Assert.DoesNotContain(Engine.Objects, go => go.name == "BigBurst(Clone)");
    }

    [Fact]
    public void ALongComboEndsInARainbowBurst()
    {
        Start();
        StartGame();
        string colour = Leading().tag;
        // Ten hits of the sphere's colour are recorded in advance, so the hit that follows is
        // combo 11 and should score ceil(100 × 1.5^11).
        for (int i = 0; i < 10; i++)
            Find<ComboManager>().CalcCombo(colour, true);
        Steer(colour);
        WaitUntil(() => gm.GetScore() > 0, 8);
        GameObject burst = Engine.Objects.First(go => go.name == "RainbowBurst(Clone)");
        Assert.Equal("star", burst.GetComponent<AudioSource>().lastOneShot.name);
        Type("wait 1.1");
        Assert.DoesNotContain(burst, Engine.Objects);
        WaitUntil(() => gm.GetScore() == Mathf.CeilToInt(100 * Mathf.Pow(1.5f, 11)), 2);
    }

    [Fact]
    public void SpheresThatMeetBothMiss()
    {
        Start();
        StartGame();
        // The first sphere goes back and forth between columns 1 and 2 till the second meets it.
        Steer(Leading().tag);
        Point(1, 0, Right);
        WaitUntil(() => gm.GetHealth() < 5, 12);
        // Health drops by two in one step and two Fail effects appear, one for each sphere in the
        // collision.
        Assert.Equal(3, gm.GetHealth());
        Assert.Equal(2, Engine.Objects.Count(go => go.name == "Fail(Clone)"));
    }

    [Fact]
    public void AtNoHealthTheGameEndsSavesTheRecordsAndShowsTheResult()
    {
        Start();
        StartGame();
        // Nothing is steered, so every sphere misses until health runs out.
        WaitUntil(() => gm.GetHealth() == 0, 120);
        // The game time is read at the moment of game over, before the wait, so it can be compared
        // with the saved record.
        float time = Private(gm, "timeSinceStart");
        Type("wait 1");
        Assert.Contains("GAME OVER(Clone)", Program.Show());
        Assert.All(FindAll<MoveSphere>(), s => Assert.True(Private(s, "isGameOver") > 0));
        WaitUntil(() => Engine.Scene == "result", 8);
        // The game writes its records to the prefs file; reloading reads back what was actually
        // saved.
        PlayerPrefs.Reload();
        Assert.Equal(time, PlayerPrefs.GetFloat("maxTime"));
        Type("wait 0.1");
        Assert.NotNull(Drawn("label", "SCORE  " + PlayerPrefs.GetInt("maxScore")));
        Assert.Equal("result", Find<SoundManager>().audio.clip.name);
    }

    /// <summary>
    /// These records are above both unlock thresholds named in TitleTests, so every mode's button
    /// is open.
    /// </summary>
    const string Unlocked = "maxScore=2000000 maxTime=700 maxCombo=20";

    [Fact]
    public void EachModeStartsFromItsButtonWithItsOwnSpeeds()
    {
        foreach ((string button, float speed, float span) in new[] { ("STANDARD", 0.9f, 5f), ("FULL SPEED", 0.1f, 2.5f), ("THREE BOXES", 0.9f, 5f) })
        {
            // Start resets the engine and the prefs on each pass, so each mode begins fresh.
            Start(records: Unlocked);
            StartGame(button);
            Assert.Equal(speed, gm.GetSpeed());
            Assert.Equal(span, Private(gm, "spawnSpan"));
            Assert.Equal(button == "THREE BOXES" ? 3 : 10, FindAll<BoxController>().Count(b => !b.IsLocked()));
        }
    }

    [Fact]
    public void ThreeBoxesOpensTheNextBoxOfAColourAfterAHit()
    {
        Start(records: Unlocked);
        StartGame("THREE BOXES");
        string colour = Leading().tag;
        // The boxes of the sphere's colour, picked by name; at the start, exactly one of them is
        // tagged with the colour and is therefore open.
        GameObject[] boxes = FindAll<BoxController>().Select(b => b.gameObject).Where(b => b.name.StartsWith(colour)).ToArray();
        GameObject open = boxes.Single(b => b.tag == colour);
        Steer(colour);
        WaitUntil(() => gm.GetScore() > 0, 12);
        // After the hit, the box that scored is locked, and the next box of that colour in the
        // found order becomes the only open one.
        Assert.Equal("lock", open.tag);
        Assert.Equal(colour, boxes[1].tag);
        Assert.Single(boxes, b => b.tag == colour);
    }

    [Fact]
    public void InThreeBoxesTheEndOfABoxLockReopensOnlyTheOpenBoxes()
    {
        Start(records: Unlocked);
        StartGame("THREE BOXES");
        gm.Damage(-100); // no sphere is played home
        NextEvent(GameManager.Events.TopBoxesLock);
        Assert.Equal(0, FindAll<BoxController>().Count(b => !b.IsLocked()));
        NextEvent(GameManager.Events.Default);
        // Lifting the lock reopens only the three boxes that were open before it, one of each
        // colour, not all ten.
        Assert.Equal(new[] { "cyan", "magenta", "yellow" }, FindAll<BoxController>().Where(b => !b.IsLocked()).Select(b => b.tag).OrderBy(t => t));
    }

    /// <summary>Waits for the next roll of the event roulette, which comes out as that event.</summary>
    void NextEvent(GameManager.Events expected)
    {
        // Events map to roulette rolls in 0–6: each event other than Default rolls its enum value
        // minus one, and Default rolls 6.
        int roll = expected == GameManager.Events.Default ? 6 : (int)expected - 1;
        // Stops with the timer one frame away from running out, so the seed set on the next line
        // is in place before the roll is drawn.
        WaitUntil(() => gm.GetEventTimer() - Time.deltaTime <= 0, 30);
        // Tries seeds 0 to 99 until Random.Range(0, 7) gives the wanted roll, then sets that seed
        // again so the game's own roll draws the same number.
        UnityEngine.Random.seed = Enumerable.Range(0, 100).First(s => { UnityEngine.Random.seed = s; return UnityEngine.Random.Range(0, 7) == roll; });
        // Leaves time for the roulette to finish before its result is checked.
        Type("wait 3.2");
        Assert.Equal(expected, gm.GetCurrentEvent());
        Assert.NotNull(Drawn("box", expected == GameManager.Events.Default ? "" : expected.ToString()));
    }

    static string[] Tags(IEnumerable<GameObject> boxes) => boxes.Select(b => b.tag).ToArray();

    [Fact]
    public void EachEventTakesEffectAndIsUndoneByTheNext()
    {
        Start();
        StartGame();
        gm.Damage(-100); // the test plays no sphere home, and must outlast seven events
        int width = gm.GetFieldWidth(), height = gm.GetFieldHeight();
        // Top-row boxes come from columns 1 up; left-column boxes come from rows up to height − 2.
        // The shared corner cell is in neither list.
        GameObject[] top = Enumerable.Range(1, width - 1).Select(i => Cell(i, height - 1)).ToArray();
        GameObject[] left = Enumerable.Range(0, height - 1).Select(j => Cell(0, j)).ToArray();
        string[] topTags = Tags(top), leftTags = Tags(left);
        Vector3[] leftPlaces = left.Select(b => b.transform.position).ToArray();

        NextEvent(GameManager.Events.FastSpawn);
        // FastSpawn halves the span of 5 and takes off 0.04, giving 2.46.
        Assert.Equal(5f / 2 - 0.04f, Private(gm, "spawnSpan"), 4);

        NextEvent(GameManager.Events.FixArrowFive);
        // The next event undoes the halving by doubling and takes off another 0.04: 2.46 × 2 −
        // 0.04 = 4.88.
        Assert.Equal((5f / 2 - 0.04f) * 2 - 0.04f, Private(gm, "spawnSpan"), 4);
        MoveArrow[] fixedArrows = FindAll<MoveArrow>().Where(a => a.renderer.material.name == "arrowFixed").ToArray();
        Assert.Equal(5, fixedArrows.Length);
        float yaw = fixedArrows[0].transform.rotation.eulerAngles.y;
        Type("click " + ScreenPoint(fixedArrows[0].gameObject, 3.5f, 3.5f), "wait 0.2");
        // A fixed arrow ignores clicks, and its angle stays the same.
        Assert.Equal(yaw, fixedArrows[0].transform.rotation.eulerAngles.y);

        NextEvent(GameManager.Events.ShuffleBoxes);
        Assert.All(fixedArrows, a => Assert.Equal("arrow", a.renderer.material.name));
        Assert.NotEqual(leftPlaces, left.Select(b => b.transform.position));
        // Shuffling moves the left boxes but keeps the same set of places, so sorting by z gives
        // the original positions back.
        Assert.Equal(leftPlaces.OrderBy(p => p.z), left.Select(b => b.transform.position).OrderBy(p => p.z));

        NextEvent(GameManager.Events.TopBoxesLock);
        Assert.All(top, b => Assert.Equal("lock", b.tag));
        // Each light on a locked top box is dimmed to alpha 0.2.
        Assert.Equal(Enumerable.Repeat(0.2f, top.Length),
            FindAll<BoxLight>().Where(l => top.Contains(l.transform.parent.gameObject)).Select(l => l.renderer.material.color.a));
        Assert.Equal(leftTags, Tags(left));

        NextEvent(GameManager.Events.LeftBoxesLock);
        Assert.Equal(topTags, Tags(top));
        Assert.All(left, b => Assert.Equal("lock", b.tag));

        NextEvent(GameManager.Events.ShuffleArrows);
        Assert.Equal(leftTags, Tags(left));
        Dictionary<MoveArrow, Vector3> places = FindAll<MoveArrow>().ToDictionary(a => a, a => a.transform.position);
        Assert.Contains(Engine.Objects, go => go.name == "Target(Clone)");
        Type("wait 10");
        Assert.DoesNotContain(Engine.Objects, go => go.name == "Target(Clone)");
        // The Target effect lasts under ten seconds, and by then at least one arrow has moved to a
        // new place.
        Assert.Contains(places, p => !p.Key.transform.position.Equals(p.Value));

        NextEvent(GameManager.Events.Default);
        // Near the floor, the halved span is not raised to the floor and then doubled past where it was.
        typeof(GameManager).GetField("spawnSpan", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(gm, 1.2f);
        NextEvent(GameManager.Events.FastSpawn);
        // 1.2 / 2 − 0.04 = 0.56, and undoing it gives 0.56 × 2 − 0.04 = 1.08, below the 1.2 it
        // started from.
        Assert.Equal(1.2f / 2 - 0.04f, Private(gm, "spawnSpan"), 4);
        NextEvent(GameManager.Events.Default);
        Assert.Equal((1.2f / 2 - 0.04f) * 2 - 0.04f, Private(gm, "spawnSpan"), 4);
    }

    [Fact]
    public void TheTitleCameraSpinsAndTheFieldIsLetterboxedBeforeATumblingBackground()
    {
        Start();
        float spin = Camera.main.transform.rotation.eulerAngles.y;
        Type("wait 1");
        // On the title screen the camera turns 5 degrees about y in one second.
        Assert.Equal(spin + 5, Camera.main.transform.rotation.eulerAngles.y, 1);
        StartGame();
        // The game prints this line while setting up the field view; the test checks for it in the
        // captured output.
        Assert.Contains("base0.75 now0.75", printed);
        Assert.Null(Find<AspectUtility>());
        Assert.NotEqual(0f, Find<MoveCamera>().transform.rotation.eulerAngles.x);
    }
}
