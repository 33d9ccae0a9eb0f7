/*
 * xUnit tests that play the game through typed lines, as a user of the host's console would. The
 * constructor sends console output into a buffer, wipes saved PlayerPrefs and calls
 * EnginePlayer.Start, so every test begins on the Splash scene with nothing saved. A test may then
 * seed PlayerPrefs with progress, sends lines through Do, which feeds EnginePlayer.Do and returns
 * EnginePlayer.Screen, and checks the screen text, the saved prefs or the captured output. The
 * helpers chain the waits a player must sit through: the splash, the loading panel between menu
 * panels, and the start of a level.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in holds static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game from empty PlayerPrefs and plays it on typed lines, through the start's scenes.
public class GameTests
{
    /// <summary>
    /// Collects everything the game writes to the console, such as the ad and URL lines that never
    /// reach the screen.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        // Set before Start, so lines written during the first frame are caught too.
        Console.SetOut(output);
        // Deletes the file as well, so coins, levels and settings never carry over from earlier
        // runs; it comes before Start so the scenes read empty prefs.
        PlayerPrefs.DeleteAll();
        EnginePlayer.Start();
    }

    static string Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            EnginePlayer.Do(line);
        }
        return EnginePlayer.Screen();
    }

    /// <summary>
    /// Matches a whole listed line, so "Buy" does not match "Buy (off)".
    /// </summary>
    static bool Shows(string screen, string line) => screen.Contains("\n  " + line + "\n");

    /// <summary>
    /// The splash is still up at 2.9 s and gone at 3.1 s, so 3.1 s lands in the menu.
    /// </summary>
    static string Menu() => Do("wait 3.1");

    /// <summary>
    /// 2.6 s after Play the store is up and the loading panel gone.
    /// </summary>
    static string Store() => Do("wait 3.1", "tap Play", "wait 2.6");

    /// <summary>
    /// Goes menu, store, level selection, then Level1, leaving 4 s for GamePlay to load and the
    /// level to start.
    /// </summary>
    static string PlayLevel1() => Do("wait 3.1", "tap Play", "wait 2.6", "tap StoreNext", "wait 2.6", "tap Level1", "wait 4");

    /// <summary>
    /// Skips the menus: saving LevelNumber and loading GamePlay by name is enough to start a given
    /// level.
    /// </summary>
    static void Level(int levelNumber)
    {
        PlayerPrefs.SetInt("LevelNumber", levelNumber);
        SceneManager.LoadScene("GamePlay");
        Do("wait 4");
    }

    [Fact]
    public void SplashAsksForTheBannerThenOpensTheMenuAfterThreeSeconds()
    {
        // At 2.9 s plus Start's first frame the splash is still up, and the banner request has
        // already been printed.
        Assert.StartsWith("== Splash", Do("wait 2.9"));
        Assert.Contains("top banner", output.ToString());
        Assert.StartsWith("== MainMenu", Do("wait 0.2"));
    }

    [Fact]
    public void MenuOpensWithBothSoundsOnWhenTheKeysAreMissing()
    {
        string screen = Menu();
        Assert.Contains("AudioListener on, AudioSource on", screen);
        Assert.True(Shows(screen, "mainMenu") && Shows(screen, "Sound [soundOn]") && Shows(screen, "Music [MusicOn]"));
    }

    [Fact]
    public void MenuOpensWithTheSavedSettings()
    {
        PlayerPrefs.SetInt("Music", 0);
        PlayerPrefs.SetInt("Sound", 0);
        string screen = Menu();
        Assert.Contains("AudioListener off, AudioSource off", screen);
        Assert.True(Shows(screen, "Sound [soundOff]") && Shows(screen, "Music [MusicOff]"));
    }

    [Fact]
    public void AMissingSoundKeyStartsBothOn()
    {
        PlayerPrefs.SetInt("Music", 0);
        Assert.Contains("AudioListener on, AudioSource on", Menu());
    }

    [Theory]
    [InlineData("Sound", "AudioListener on, AudioSource off", "soundOff", "soundOn")]
    [InlineData("Music", "AudioListener off, AudioSource on", "MusicOff", "MusicOn")]
    public void ToggleFlipsAndSavesTheSetting(string button, string audio, string off, string on)
    {
        Menu();
        string screen = Do("tap " + button);
        Assert.Equal(0, PlayerPrefs.GetInt(button));
        Assert.Contains(audio, screen);
        Assert.True(Shows(screen, button + " [" + off + "]"));
        Assert.True(Shows(Do("tap " + button), button + " [" + on + "]"));
        Assert.Equal(1, PlayerPrefs.GetInt(button));
    }

    [Fact]
    public void PlayCountsTheLoadingUpThenShowsTheStoreAtSkinZero()
    {
        PlayerPrefs.SetInt("Coins", 100);
        Menu();
        // The percentage shows 0 on the tap itself, before any frame has run.
        Assert.True(Shows(Do("tap Play"), "loadingText \"0 %\""));
        Assert.DoesNotContain("\"0 %\"", Do("wait 1"));
        string screen = Do("wait 1.6");
        Assert.False(Shows(screen, "loadingPanel") || Shows(screen, "mainMenu"));
        Assert.True(Shows(screen, "priceText \"0\"") && Shows(screen, "coinsText \"100$\"") && Shows(screen, "Buy (off)"));
        // Skin 0 is on both materials, and storeObj sits at its default position.
        Assert.Contains("storeObj at (0, 0, 0), skin archer_1:skin0_1/skin0_1 archer_2:skin0_2/skin0_2", screen);
    }

    [Fact]
    public void PreviewWrapsBothWaysAndTheStoreFollows()
    {
        Store();
        // From skin 0, PrevSkin wraps round to skin 3 at 1000, and NextSkin from there wraps back
        // to 0.
        string screen = Do("tap PrevSkin");
        Assert.True(Shows(screen, "priceText \"1000\"") && Shows(screen, "Buy"));
        Assert.Contains("skin archer_1:skin3_1/skin3_1 archer_2:skin3_2/skin3_2", screen);
        screen = Do("tap NextSkin");
        Assert.True(Shows(screen, "priceText \"0\"") && Shows(screen, "Buy (off)"));
        Assert.Contains("skin archer_1:skin0_1/skin0_1 archer_2:skin0_2/skin0_2", screen);
    }

    [Fact]
    public void BuyTakesThePriceWhenTheCoinsAreEnoughAndElseBuysNothing()
    {
        PlayerPrefs.SetInt("Coins", 300);
        Store();
        // 300 - 250 leaves 50 coins; the next skin costs 500, so the second Buy changes nothing.
        string screen = Do("tap NextSkin", "tap Buy");
        Assert.Equal(1, PlayerPrefs.GetInt("StoreObj1"));
        Assert.True(Shows(screen, "coinsText \"50$\"") && Shows(screen, "Buy (off)"));
        Do("tap NextSkin", "tap Buy");
        Assert.Equal(0, PlayerPrefs.GetInt("StoreObj2"));
        Assert.Equal(50, PlayerPrefs.GetInt("Coins"));
    }

    [Fact]
    public void StoreBackLoadsThenShowsTheMainMenu()
    {
        Store();
        Assert.True(Shows(Do("tap StoreBack"), "loadingPanel"));
        string screen = Do("wait 2.6");
        Assert.True(Shows(screen, "mainMenu"));
        Assert.False(Shows(screen, "storePanel") || Shows(screen, "loadingPanel"));
    }

    [Fact]
    public void StoreNextSavesTheOwnedSkinAndUnlocksTheLevelsUpToClearLevel()
    {
        PlayerPrefs.SetInt("StoreObj1", 1);
        PlayerPrefs.SetInt("ClearLevel", 2);
        Store();
        Assert.True(Shows(Do("tap NextSkin", "tap StoreNext"), "loadingPanel"));
        string screen = Do("wait 2.6");
        Assert.Equal(1, PlayerPrefs.GetInt("StoreObjSelected"));
        // ClearLevel 2 opens levels up to 3: Level3 has no lock, while Level4 is off and keeps its
        // lock.
        Assert.True(Shows(screen, "levelSelectionPanel") && Shows(screen, "Level3") && Shows(screen, "Level4 (off)") && Shows(screen, "Lock4"));
        Assert.False(Shows(screen, "Lock3") || Shows(screen, "storePanel"));
    }

    [Fact]
    public void StoreNextWithASkinNotOwnedChoosesSkinZero()
    {
        PlayerPrefs.SetInt("StoreObjSelected", 3);
        Store();
        // Skin 1 is not owned in empty prefs, so the saved choice of 3 is replaced by 0.
        Do("tap NextSkin", "tap StoreNext");
        Assert.Equal(0, PlayerPrefs.GetInt("StoreObjSelected"));
    }

    [Fact]
    public void LevelSelectionBackLoadsThenShowsTheStore()
    {
        Store();
        Do("tap StoreNext", "wait 2.6");
        Assert.True(Shows(Do("tap LevelBack"), "loadingPanel"));
        string screen = Do("wait 2.6");
        Assert.True(Shows(screen, "storePanel"));
        Assert.False(Shows(screen, "levelSelectionPanel"));
    }

    [Fact]
    public void LevelButtonSavesTheLevelAndOpensGamePlay()
    {
        PlayerPrefs.SetInt("ClearLevel", 1);
        Store();
        Do("tap StoreNext", "wait 2.6");
        Assert.True(Shows(Do("tap Level2"), "loadingPanel"));
        Assert.Equal(2, PlayerPrefs.GetInt("LevelNumber"));
        // Level 2's prefab stands at (2, 0, 10), and 0.1 s is enough for GamePlay to load.
        Assert.Contains("Player at (2, 0, 10)", Do("wait 0.1"));
    }

    [Fact]
    public void LinkOpensTheAddress()
    {
        Menu();
        Do("tap Link");
        Assert.Contains("open URL https://example.com/", output.ToString());
    }

    [Fact]
    public void ExitAsksThenQuits()
    {
        Menu();
        Assert.True(Shows(Do("tap Exit"), "exitPanel"));
        Assert.False(Shows(Do("tap No"), "exitPanel"));
        Do("tap Exit", "tap Yes");
        Assert.True(Application.hasQuit);
    }

    [Fact]
    public void LevelStartsWithTheSettingsAndTheChosenSkinThenTypesTheMission()
    {
        PlayerPrefs.SetInt("Coins", 250);
        // Sound off in the menu, skin 1 bought with exactly its 250 coins and chosen, then Level1.
        Do("wait 3.1", "tap Sound", "tap Play", "wait 2.6", "tap NextSkin", "tap Buy", "tap StoreNext", "wait 2.6", "tap Level1");
        string screen = Do("wait 0.5");
        Assert.Contains("== GamePlay, timeScale 1, AudioListener on, AudioSource off", screen);
        Assert.Contains("Player at (1, 0, 10), skin archer_1:skin1_1/skin1_1 archer_2:skin1_2/skin1_2", screen);
        Assert.Contains("missionPanel (typing sound x", screen);
        Assert.Contains("messageTextBox \"K", screen);
        // Half a second in, the mission text is only partly typed.
        Assert.DoesNotContain("Kill 1 enemies", screen);
        Assert.True(Shows(Do("wait 2.4"), "messageTextBox \"Kill 1 enemies\""));
        Assert.False(Shows(Do("wait 1.5"), "missionPanel"));
    }

    [Fact]
    public void WinningAddsCoinsRaisesClearLevelAndFreezesTime()
    {
        PlayLevel1();
        string screen = Do("kill", "wait 0.1");
        Assert.True(Shows(screen, "wonPanel"));
        Assert.Contains("timeScale 0", screen);
        // Prefs started empty, so all 250 coins come from this win.
        Assert.Equal(250, PlayerPrefs.GetInt("Coins"));
        Assert.Equal(1, PlayerPrefs.GetInt("ClearLevel"));
    }

    [Fact]
    public void ClearLevelNeverGoesDownAndStopsBelowLevel20()
    {
        PlayerPrefs.SetInt("ClearLevel", 5);
        Level(3);
        // Winning level 3 leaves the higher ClearLevel 5 alone.
        Do("kill", "wait 0.1");
        Assert.Equal(5, PlayerPrefs.GetInt("ClearLevel"));
        PlayerPrefs.SetInt("ClearLevel", 19);
        Level(20);
        // Level 20 needs 1 + 20 / 10 = 3 kills, and winning it leaves ClearLevel at 19.
        Assert.True(Shows(Do("kill", "kill", "kill", "wait 0.1"), "wonPanel"));
        Assert.Equal(19, PlayerPrefs.GetInt("ClearLevel"));
    }

    [Fact]
    public void DyingShowsTheLosePanelAndFreezesTime()
    {
        PlayLevel1();
        string screen = Do("die", "wait 0.1");
        Assert.True(Shows(screen, "losePanel"));
        Assert.Contains("timeScale 0", screen);
    }

    [Fact]
    public void PauseFreezesTimeAndResumeGoesOn()
    {
        PlayLevel1();
        string screen = Do("tap Pause");
        Assert.True(Shows(screen, "pausedPanel"));
        Assert.Contains("timeScale 0", screen);
        screen = Do("tap Resume");
        Assert.False(Shows(screen, "pausedPanel"));
        Assert.Contains("timeScale 1", screen);
        // Time runs again after Resume, so the win is still detected.
        Assert.True(Shows(Do("kill", "wait 0.1"), "wonPanel"));
    }

    [Fact]
    public void NextStartsAndPlaysTheNextLevel()
    {
        PlayLevel1();
        // The win sets timeScale to 0, yet Next still reacts, since taps run their listeners
        // without a frame.
        Do("kill", "wait 0.1", "tap Next");
        string screen = Do("wait 4");
        Assert.False(Shows(screen, "missionPanel") || Shows(screen, "wonPanel"));
        Assert.Contains("Player at (2, 0, 10)", screen);
        Assert.True(Shows(Do("kill", "wait 0.1"), "wonPanel"));
        Assert.Equal(2, PlayerPrefs.GetInt("ClearLevel"));
    }

    [Fact]
    public void NextFromLevel30OpensTheMainMenu()
    {
        Level(30);
        // Level 30 needs 1 + 30 / 10 = 4 kills.
        Do("kill", "kill", "kill", "kill", "wait 0.1", "tap Next");
        Assert.True(Shows(Do("wait 0.1"), "mainMenu"));
    }

    [Fact]
    public void RetryStartsTheSameLevelAgainAndPlays()
    {
        PlayLevel1();
        Do("die", "wait 0.1", "tap Retry");
        string screen = Do("wait 4");
        Assert.False(Shows(screen, "missionPanel") || Shows(screen, "losePanel"));
        Assert.Contains("Player at (1, 0, 10)", screen);
        Assert.True(Shows(Do("kill", "wait 0.1"), "wonPanel"));
    }

    [Fact]
    public void ExitFromALevelOpensTheMainMenu()
    {
        PlayLevel1();
        Assert.True(Shows(Do("tap Pause", "tap Exit"), "exitPanel"));
        string screen = Do("tap Yes", "wait 0.1");
        // Leaving from a paused level opens the menu with timeScale back at 1.
        Assert.StartsWith("== MainMenu, timeScale 1", screen);
        Assert.True(Shows(screen, "mainMenu"));
    }
}
