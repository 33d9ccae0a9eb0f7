// The start: does the engine player's part and no more. It fills the build list with the three scenes,
// made in code with the objects that their scripts' fields name, runs frames, and turns typed lines
// into taps. Art is a blank placeholder that has only a name.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Four textures per material, named with the index first (skin0_1, skin1_1, skin2_1, skin3_1, and
/// likewise with _2), so one skin number indexes both arrays and the four entries of storePrices
/// set in MainMenu.
/// </summary>
public static class EnginePlayer
{
    // Assets, so both scenes share them.
    static readonly Material material_1 = new Material { name = "archer_1" }, material_2 = new Material { name = "archer_2" };
    static readonly Texture[] textures_1 = Art<Texture>("skin{0}_1", 4), textures_2 = Art<Texture>("skin{0}_2", 4);
    /// <summary>
    /// Holds the current scene's main script; each scene's build action sets it, Do looks for the
    /// GameManagerScript on it, and Screen leaves it out of the listing but reports its
    /// AudioSource.
    /// </summary>
    static GameObject scriptObj;

    public static void Main()
    {
        // Start already runs one frame, so the first screen printed shows the Splash scene rather
        // than nothing.
        Start();
        Console.Write(Screen());
        string line;
        // The loop ends at the end of input or once hasQuit is set, which Application.Quit does.
        while (!Application.hasQuit && (line = Console.ReadLine()) != null)
        {
            Do(line);
            Console.Write(Screen());
        }
    }

    public static void Start()
    {
        Engine.Reset();
        Engine.scenes.Clear();
        // The order of these Adds is the build index, so LoadScene(0) below picks Splash; the
        // lambda also records the Splash object as scriptObj.
        Engine.scenes.Add(("Splash", () => scriptObj = Add<Splash>("Splash", null).gameObject));
        Engine.scenes.Add(("MainMenu", MainMenu));
        Engine.scenes.Add(("GamePlay", GamePlay));
        SceneManager.LoadScene(0);
        // A requested scene is built at the start of the next Engine.Frame, so this frame is what
        // creates Splash and runs its scripts' Start.
        Engine.Frame();
    }

    static void MainMenu()
    {
        // Screen reads the enabled state of this AudioListener through Camera.main and leaves
        // camera objects out of its listing.
        Obj("Main Camera", null).AddComponent<Camera>().gameObject.AddComponent<AudioListener>();
        Controller_MainMenu menu = Add<Controller_MainMenu>("Menu", null);
        scriptObj = menu.gameObject;
        scriptObj.AddComponent<AudioSource>();
        menu.mainMenu = Obj("mainMenu", null);
        Btn("Play", menu.mainMenu, menu.OnPlayBtn);
        menu.soundBtn = Btn("Sound", menu.mainMenu, menu.OnSoundBtn);
        // The Image lets Screen print the button with its sprite name in brackets, as in "Sound
        // [soundOn]".
        menu.soundBtn.gameObject.AddComponent<Image>();
        menu.musicBtn = Btn("Music", menu.mainMenu, menu.OnMusicBtn);
        menu.musicBtn.gameObject.AddComponent<Image>();
        Btn("Link", menu.mainMenu, () => menu.OnOpenLink("https://example.com/"));
        // The lambda reads menu.exitPanel only when tapped, so the panel may be assigned on the
        // next line; the same holds for the Exit buttons in GamePlay.
        Btn("Exit", menu.mainMenu, () => menu.exitPanel.SetActive(true));
        menu.exitPanel = Obj("exitPanel", null, false);
        Btn("Yes", menu.exitPanel, menu.OnYesExit);
        Btn("No", menu.exitPanel, () => menu.exitPanel.SetActive(false));
        menu.loadingPanel = Obj("loadingPanel", null, false);
        menu.loadingText = Add<Text>("loadingText", menu.loadingPanel);
        menu.storePanel = Obj("storePanel", null, false);
        menu.priceText = Add<Text>("priceText", menu.storePanel);
        menu.coinsText = Add<Text>("coinsText", menu.storePanel);
        Btn("PrevSkin", menu.storePanel, () => menu.OnPreviewBtn(-1));
        Btn("NextSkin", menu.storePanel, () => menu.OnPreviewBtn(1));
        menu.buyBtn = Btn("Buy", menu.storePanel, menu.OnStoreBuyBtn);
        Btn("StoreBack", menu.storePanel, menu.OnStoreBackBtn);
        Btn("StoreNext", menu.storePanel, menu.OnStoreNextBtn);
        menu.storeObj = Obj("storeObj", null, false);
        menu.levelSelectionPanel = Obj("levelSelectionPanel", null, false);
        menu.levelBtns = new Button[20];
        menu.levelLocks = new GameObject[20];
        for (int i = 0; i < 20; i++)
        {
            // Each lambda needs its own copy; capturing the loop variable i would give every
            // button the value i has once the loop ends.
            int levelNumber = i + 1;
            menu.levelBtns[i] = Btn("Level" + levelNumber, menu.levelSelectionPanel, () => menu.OnLevelBtnClick(levelNumber));
            // All twenty buttons start off, each with its lock as a child, so a lock is listed
            // only while its button's panel is active; the tests expect buttons up to ClearLevel +
            // 1 to be switched on.
            menu.levelBtns[i].interactable = false;
            menu.levelLocks[i] = Obj("Lock" + levelNumber, menu.levelBtns[i].gameObject);
        }
        Btn("LevelBack", menu.levelSelectionPanel, menu.OnLevelSelectBackBtn);
        menu.soundOn = new Sprite { name = "soundOn" };
        menu.soundOff = new Sprite { name = "soundOff" };
        menu.MusicOn = new Sprite { name = "MusicOn" };
        menu.MusicOff = new Sprite { name = "MusicOff" };
        menu.storeMaterial_1 = material_1;
        menu.storeMaterial_2 = material_2;
        menu.storeTextures_1 = textures_1;
        menu.storeTextures_2 = textures_2;
        menu.storePrices = new[] { 0, 250, 500, 1000 };
    }

    static void GamePlay()
    {
        Obj("Main Camera", null).AddComponent<Camera>().gameObject.AddComponent<AudioListener>();
        GameManagerScript game = Add<GameManagerScript>("GameManager", null);
        scriptObj = game.gameObject;
        scriptObj.AddComponent<AudioSource>();
        // Prefabs are assets: they sit under a hidden holder, and Instantiate brings a copy into the scene.
        GameObject prefabs = Obj("levels", null, false);
        // Level n sits at index n - 1, since Enumerable.Range(1, 30) yields 1 through 30; all
        // thirty sit under the inactive holder, so none is live.
        game.levels = Enumerable.Range(1, 30).Select(n => Level(n, prefabs)).ToArray();
        Btn("Pause", null, game.OnPauseBtn);
        game.pausedPanel = Obj("pausedPanel", null, false);
        Btn("Resume", game.pausedPanel, game.OnResumeBtn);
        Btn("Exit", game.pausedPanel, () => game.exitPanel.SetActive(true));
        game.wonPanel = Obj("wonPanel", null, false);
        Btn("Next", game.wonPanel, game.OnNextBtn);
        Btn("Exit", game.wonPanel, () => game.exitPanel.SetActive(true));
        game.losePanel = Obj("losePanel", null, false);
        Btn("Retry", game.losePanel, game.OnRetryBtn);
        Btn("Exit", game.losePanel, () => game.exitPanel.SetActive(true));
        game.exitPanel = Obj("exitPanel", null, false);
        Btn("Yes", game.exitPanel, game.OnYesExit);
        Btn("No", game.exitPanel, () => game.exitPanel.SetActive(false));
        game.playerPosition = Obj("Player", null, false).transform;
        game.missionPanel = Obj("missionPanel", null, false);
        game.messageTextBox = Add<Text>("messageTextBox", game.missionPanel);
        // The typing AudioSource is on missionPanel, so Screen's one-shot count appears on that
        // line and vanishes with the panel.
        game.typerAudioSource = game.missionPanel.AddComponent<AudioSource>();
        game.typerSound = new AudioClip { name = "typing" };
        game.storeMaterial_1 = material_1;
        game.storeMaterial_2 = material_2;
        game.storeTextures_1 = textures_1;
        game.storeTextures_2 = textures_2;
    }

    static GameObject Level(int levelNumber, GameObject prefabs)
    {
        LevelDescription level = Add<LevelDescription>("Level" + levelNumber, prefabs);
        // Integer division: levels 1 to 9 need 1 kill, 10 to 19 need 2, 20 to 29 need 3, and level
        // 30 needs 4.
        level.totalEnemiesToKill = 1 + levelNumber / 10;
        level.missionText = "Kill " + level.totalEnemiesToKill + " enemies";
        // The prefab's own transform is the spawn point.
        level.transform.position = new Vector3(levelNumber, 0, 10);
        return level.gameObject;
    }

    static GameObject Obj(string name, GameObject parent, bool active = true)
    {
        GameObject obj = new GameObject(name);
        obj.transform.parent = parent?.transform;
        obj.SetActive(active);
        return obj;
    }

    /// <summary>
    /// The object is created active before the component is added, so a MonoBehaviour's Awake runs
    /// inside AddComponent unless the parent is inactive.
    /// </summary>
    static T Add<T>(string name, GameObject parent) where T : Component, new() => Obj(name, parent).AddComponent<T>();

    static Button Btn(string name, GameObject parent, Action onClick)
    {
        Button button = Add<Button>(name, parent);
        button.onClick.AddListener(onClick);
        return button;
    }

    static T[] Art<T>(string format, int count) where T : UnityEngine.Object, new() =>
        Enumerable.Range(0, count).Select(i => new T { name = string.Format(format, i) }).ToArray();

    const string Usage = "lines: wait S, tap NAME, kill, die (kill and die in a level)";

    // kill and die stand for the archer's and the enemies' scripts.
    public static void Do(string line)
    {
        // At most two parts, so a name after tap keeps any spaces; a blank line gives no words,
        // FirstOrDefault gives null and the default case prints Usage.
        string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Null outside GamePlay, and then kill and die fail their when guards and fall to the
        // Usage line.
        GameManagerScript game = scriptObj.GetComponent<GameManagerScript>();
        try
        {
            switch (words.FirstOrDefault())
            {
                case "wait":
                    // Run turns seconds into whole frames of 1/60 s by rounding, so wait 3.1 runs
                    // 186 frames; a missing number throws IndexOutOfRangeException and a bad one
                    // FormatException, both caught below.
                    Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "tap":
                    // Several objects share a name (three Exit buttons in GamePlay), so the first
                    // one active in the hierarchy with an interactable Button is the one tapped.
                    Button button = Engine.objects.Where(o => o.name == words[1] && o.activeInHierarchy)
                        .Select(o => o.GetComponent<Button>()).FirstOrDefault(b => b != null && b.interactable);
                    if (button == null)
                    {
                        Console.WriteLine("can't tap " + words[1]);
                    }
                    else
                    {
                        // Listeners run at once, inside this line, with no frame in between; any
                        // scene load they ask for waits for the next wait line.
                        button.onClick.Invoke();
                    }
                    break;
                case "kill" when game != null:
                    game.killedEnemies++;
                    break;
                case "die" when game != null:
                    game.isDied = true;
                    break;
                default:
                    Console.WriteLine(Usage);
                    break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            Console.WriteLine(Usage);
        }
    }

    public static string Screen()
    {
        StringBuilder screen = new StringBuilder("== " + SceneManager.GetActiveScene().name + ", timeScale " + Time.timeScale);
        // Splash has no camera, so its header shows only the scene and timeScale.
        if (Camera.main)
        {
            screen.Append(", AudioListener " + OnOff(Camera.main.GetComponent<AudioListener>()) + ", AudioSource " + OnOff(scriptObj.GetComponent<AudioSource>()));
        }
        screen.Append('\n');
        foreach (GameObject obj in Engine.objects.Where(o => o.activeInHierarchy && o != scriptObj && !o.GetComponent<Camera>()))
        {
            screen.Append("  " + obj.name);
            if (obj.GetComponent<Text>() is Text text)
            {
                screen.Append(" \"" + text.text + "\"");
            }
            if (obj.GetComponent<Image>() is Image image)
            {
                screen.Append(" [" + image.sprite?.name + "]");
            }
            if (obj.GetComponent<Button>() is Button button && !button.interactable)
            {
                screen.Append(" (off)");
            }
            if (obj.GetComponent<AudioSource>() is AudioSource audio && audio.oneShots > 0)
            {
                screen.Append(" (typing sound x" + audio.oneShots + ")");
            }
            if (obj.name == "storeObj" || obj.name == "Player")
            {
                screen.Append(" at " + obj.transform.position + ", skin " + Skin(material_1) + " " + Skin(material_2));
            }
            screen.Append('\n');
        }
        return screen.ToString();
    }

    static string OnOff(Behaviour behaviour) => behaviour.enabled ? "on" : "off";

    /// <summary>
    /// For example "archer_1:skin1_1/skin1_1" when both maps hold texture 1; a map that is not set
    /// leaves its part blank.
    /// </summary>
    static string Skin(Material material) => material.name + ":" + material.GetTexture("_MainTex")?.name + "/" + material.GetTexture("_EmissionMap")?.name;
}
