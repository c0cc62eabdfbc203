/*
 * Drives the title, how-to-play and result screens through typed clicks, key presses and mouse
 * moves, checking which buttons and textures are drawn, their alpha, the current scene, the music
 * and what was printed. Locked modes are read through their button alpha, 0.3 when locked and 1
 * when open, and are unlocked either by records written to PlayerPrefs before Start or by clicks
 * on the logo.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TitleTests : GameTest
{
    [Fact]
    public void TitleShowsTheLogoAndItsFourButtons()
    {
        Start();
        Assert.NotNull(Drawn("texture", "logo"));
        foreach (string text in new[] { "GAME START", "HOW TO PLAY", "RANKING", "EXIT" })
            Assert.Equal(1f, Drawn("button", text).alpha);
    }

    [Fact]
    public void GameStartShowsTheModesAndBackReturns()
    {
        Start();
        Type("click GAME START", "wait 0.5");
        // Once the mode buttons are showing, the title's own buttons are no longer drawn.
        Assert.Null(Drawn("button", "GAME START"));
        foreach (string text in new[] { "STANDARD", "FULL SPEED", "THREE BOXES", "BACK" })
            Assert.NotNull(Drawn("button", text));
        Type("click BACK", "wait 0.5");
        Assert.NotNull(Drawn("button", "GAME START"));
        Assert.Null(Drawn("button", "BACK"));
    }

    [Fact]
    public void LockedModesAreDimShowTheirBalloonAndDoNothing()
    {
        Start();
        Type("click GAME START", "wait 0.5");
        Assert.Equal(0.3f, Drawn("button", "FULL SPEED").alpha, 3);
        Assert.Equal(0.3f, Drawn("button", "THREE BOXES").alpha, 3);
        Assert.Null(Drawn("texture", "balloonFullSpeed"));
        // Hovering over the dim FULL SPEED button brings up its balloon.
        Type("move 450 200");
        Assert.NotNull(Drawn("texture", "balloonFullSpeed"));
        Type("click FULL SPEED", "click THREE BOXES", "wait 3");
        // Clicks on locked modes start nothing, so after three seconds the title is still the
        // scene.
        Assert.Equal("title", Engine.Scene);
    }

    [Fact]
    public void RecordsInPlayerPrefsOpenFullSpeedButNotThreeBoxes()
    {
        // THREE BOXES needs a score over 1000000 as well as a combo over 14.
        Start(records: "maxScore=200000 maxTime=601 maxCombo=15");
        Type("click GAME START", "wait 0.5");
        // The score of 200000 falls short of THREE BOXES but opens FULL SPEED, together with the
        // other records given.
        Assert.Equal(1f, Drawn("button", "FULL SPEED").alpha);
        Assert.Equal(0.3f, Drawn("button", "THREE BOXES").alpha, 3);
        Type("click FULL SPEED", "wait 3");
        Assert.Equal("main", Engine.Scene);
        Assert.Equal(TemporarySaveData.GameMode.FullSpeed, TemporarySaveData.GetGameMode());
    }

    [Fact]
    public void TheTenthClickOnTheLogoOpensBothModes()
    {
        Start();
        Type("click GAME START", "wait 0.5");
        for (int i = 0; i < 9; i++)
            Type("click 400 400");
        Assert.Equal(0.3f, Drawn("button", "FULL SPEED").alpha, 3);
        Type("click 400 400");
        Assert.Equal(1f, Drawn("button", "FULL SPEED").alpha);
        Assert.Equal(1f, Drawn("button", "THREE BOXES").alpha);
    }

    [Fact]
    public void HowToPlayTurnsItsThreePagesAndGoesBackToTitle()
    {
        Start();
        Type("click HOW TO PLAY", "wait 2");
        Assert.Equal("howtoplay", Engine.Scene);
        Assert.NotNull(Drawn("texture", "howto1"));
        // On the first page PREV is dim, and clicking it stays on page one.
        Assert.Equal(0.3f, Drawn("button", "PREV").alpha, 3);
        Type("click PREV");
        Assert.NotNull(Drawn("texture", "howto1"));
        // The third NEXT tries to go past the last page and has no effect.
        Type("click NEXT", "click NEXT", "click NEXT");
        Assert.NotNull(Drawn("texture", "howto3"));
        Assert.Equal(0.3f, Drawn("button", "NEXT").alpha, 3);
        Type("click PREV");
        Assert.NotNull(Drawn("texture", "howto2"));
        Type("click GO TITLE", "wait 2");
        Assert.Equal("title", Engine.Scene);
    }

    [Fact]
    public void RankingOpensItsPageAndTheButtonsWorkAgain()
    {
        Start();
        Type("click RANKING", "wait 3");
        Assert.Contains("[open http://ranking.example/direction_arrows/index.php]", printed);
        // After the ranking page opens, the RANKING button is back at full alpha and the other
        // buttons respond again.
        Assert.Equal(1f, Drawn("button", "RANKING").alpha);
        Type("click HOW TO PLAY", "wait 2");
        Assert.Equal("howtoplay", Engine.Scene);
    }

    [Fact]
    public void ExitFadesTheMusicShowsTheCreditsAndQuits()
    {
        Start();
        Type("click EXIT", "wait 2");
        Assert.NotNull(Drawn("texture", "credit"));
        // After two seconds the music has faded to silence and the credits are showing, but the
        // game quits only a few seconds later.
        Assert.Equal(0f, Find<SoundManager>().audio.volume);
        Assert.False(Engine.HasQuit);
        Type("wait 3");
        Assert.True(Engine.HasQuit);
        Assert.Equal("[quit]", printed.Last());
    }

    [Fact]
    public void TheTitleTrackPlaysAndMMutesIt()
    {
        Start();
        AudioSource music = Find<SoundManager>().audio;
        Assert.Equal("title", music.clip.name);
        Assert.True(music.isPlaying);
        // The M key toggles mute on the music source.
        Type("key m");
        Assert.True(music.mute);
        Type("key m");
        Assert.False(music.mute);
    }

    [Fact]
    public void GoTitleFromTheResultStartsTheTitleAfreshWithOnlyItsTrack()
    {
        Start();
        Application.LoadLevel("result");
        Type("wait 0.1");
        Assert.Equal("result", Find<SoundManager>().audio.clip.name);
        Type("click GO TITLE", "wait 2");
        Assert.Equal("title", Engine.Scene);
        // Going back to the title leaves a single TemporarySaveData and a single DisplayEffects,
        // and only the title track is playing.
        Assert.Single(FindAll<TemporarySaveData>());
        Assert.Single(FindAll<DisplayEffects>());
        Assert.NotNull(Drawn("button", "GAME START"));
        Assert.Equal(new[] { "title" }, FindAll<AudioSource>().Where(a => a.isPlaying).Select(a => a.clip.name));
    }
}
