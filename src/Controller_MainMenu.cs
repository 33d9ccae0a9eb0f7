/*
 * Runs a Unity main menu that takes the player from the menu to a skin store, then to level
 * selection, and finally loads the GamePlay scene. Sound, music, coins, owned items, the chosen
 * item, the cleared level and the chosen level are all stored as PlayerPrefs ints, which these
 * methods read and write. Each screen change first tries to show an ad, then turns on the loading
 * panel and starts LoadingText. After 2.5 seconds a coroutine swaps the panels and stops the
 * loading text. The store index currentStoreObjNumber is shared by the preview, buy and next
 * buttons, and OnPlayBtn resets it to 0 before the store opens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Controller_MainMenu : MonoBehaviour
{
    [Header("Sound/Music Sprites And Buttons")]
    public Sprite soundOff;
    public Sprite soundOn;
    public Sprite MusicOff;
    public Sprite MusicOn;
    public Button soundBtn;
    public Button musicBtn;

    [Header("Mainmenu Objects")]
    public GameObject mainMenu;
    public GameObject exitPanel;

    [Header("Loading Panel")]
    public GameObject loadingPanel;
    public Text loadingText;

    [Header("Player Store")]
    public GameObject storePanel;
    public GameObject storeObj;
    public Material storeMaterial_1;
    public Texture[] storeTextures_1;
    public Material storeMaterial_2;
    public Texture[] storeTextures_2;
    public Text priceText;
    public Text coinsText;
    public Button buyBtn;
    public int[] storePrices; // list of players prices
    /// <summary>
    /// This index is used for storeTextures_1, storeTextures_2 and storePrices, and OnPreviewBtn
    /// keeps it within storeTextures_1's bounds.
    /// </summary>
    private int currentStoreObjNumber;

    [Header("Level Selection")]
    public GameObject levelSelectionPanel;
    public Button[] levelBtns;
    public GameObject[] levelLocks;
    void Start()
    {
        Adds.instance.BannerTopCenter();
        // WaitForSeconds counts scaled time, so the panel coroutines would never finish if
        // timeScale were still 0 here.
        Time.timeScale = 1;
        mainMenu.SetActive(true);

        SetSoundMusicBtnSprites();
    }

    void Update()
    {
        Application.targetFrameRate = 60;
    }
    private void SetSoundMusicBtnSprites()
    {
        // On first run both toggles default to on. If only one key exists, both are reset to 1.
        if (!PlayerPrefs.HasKey("Music") || !PlayerPrefs.HasKey("Sound"))
        {
            PlayerPrefs.SetInt("Music", 1);
            PlayerPrefs.SetInt("Sound", 1);
        }
        if (PlayerPrefs.GetInt("Music") == 1)
        {
            musicBtn.GetComponent<Image>().sprite = MusicOn;
            // Music on or off is applied by enabling or disabling the main camera's AudioListener.
            Camera.main.GetComponent<AudioListener>().enabled = true;
        }
        else
        {
            musicBtn.GetComponent<Image>().sprite = MusicOff;
            Camera.main.GetComponent<AudioListener>().enabled = false;
        }

        if (PlayerPrefs.GetInt("Sound") == 1)
        {
            soundBtn.GetComponent<Image>().sprite = soundOn;
            // Sound on or off is applied to this object's own AudioSource.
            GetComponent<AudioSource>().enabled = true;
        }
        else
        {
            soundBtn.GetComponent<Image>().sprite = soundOff;
            GetComponent<AudioSource>().enabled = false;
        }
    }
    public void OnSoundBtn()
    {
        // Subtracting from 1 flips 1 to 0 and 0 to 1. Start has already stored both keys, so the
        // value is always one of these.
        PlayerPrefs.SetInt("Sound", 1 - PlayerPrefs.GetInt("Sound"));

        SetSoundMusicBtnSprites();
    }
    public void OnMusicBtn()
    {
        PlayerPrefs.SetInt("Music", 1 - PlayerPrefs.GetInt("Music"));

        SetSoundMusicBtnSprites();
    }
    public void OnPlayBtn()
    {
        //------------ show ad
        try
        {
            // Ads are tried in this order: rewarded video, then the AdMob interstitial, then the
            // default Unity ad. At most one is shown.
            if (UnityAdsHelper.IsReady("rewardedVideo"))
            {
                UnityAdsHelper.ShowAd("rewardedVideo");
            }
            else
            {
                if (AdmobScript.interstitial.IsLoaded())
                {
                    AdmobScript.instance.showInterstitial();
                }
                else if (UnityAdsHelper.IsReady())
                {
                    UnityAdsHelper.ShowAd();
                }
            }
        }
        catch (System.Exception e)
        {
            // Any exception from the ad calls is printed and swallowed, so the screen change below
            // still runs.
            print(string.Empty + e);
        }
        loadingPanel.SetActive(true);
        // The store always opens on item 0, which StoreDefaultFunction then marks as owned.
        currentStoreObjNumber = 0;
        coinsText.text = string.Empty + PlayerPrefs.GetInt("Coins") + "$";
        StoreDefaultFunction();
        // These coroutines are started by name so StorePanelEnableDisable can later stop them by
        // name.
        StartCoroutine("LoadingText");
        StartCoroutine("StorePanelEnableDisable", true);
    }
    IEnumerator StorePanelEnableDisable(bool enable)
    {
        // The delay lets the fake percentage run. LoadingText is stopped here even if it has not
        // yet passed 90.
        yield return new WaitForSeconds(2.5f);
        storePanel.SetActive(enable);
        storeObj.SetActive(enable);
        mainMenu.SetActive(!enable);

        loadingPanel.SetActive(false);
        StopCoroutine("LoadingText");
        StopCoroutine("StorePanelEnableDisable");
    }
    public void OnOpenLink(string url)
    {
        Application.OpenURL(url);
    }
    public void OnYesExit()
    {
        Application.Quit();
    }
    IEnumerator LoadingText()
    {
        int loadingPercentage = 0;
        loadingText.text = string.Empty + loadingPercentage + " %";

        // Each step adds 1 to 9, because the int overload of Random.Range excludes its max. The
        // loop ends once the value passes 90, so the last shown value is 91 to 99. For example, 88
        // plus 5 gives 93 and the loop exits.
        while (loadingPercentage <= 90)
        {
            yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));
            loadingPercentage += Random.Range(1, 10);
            loadingText.text = string.Empty + loadingPercentage + " %";
        }
    }
    void StoreDefaultFunction()
    {
        if (currentStoreObjNumber == 0)
        {
            // Item 0 is written as owned on every call at index 0, so it is always free.
            PlayerPrefs.SetInt("StoreObj" + currentStoreObjNumber, 1);
        }
        // A stored 0 means the item is not owned, so buying is allowed. A stored 1 means it is
        // owned.
        if (PlayerPrefs.GetInt("StoreObj" + currentStoreObjNumber) == 0)
        {
            buyBtn.interactable = true;
        }
        else
        {
            buyBtn.interactable = false;
        }
        // storePrices and storeTextures_2 must be at least as long as storeTextures_1,
        // because the wrap in OnPreviewBtn uses that length.
        priceText.text = string.Empty + storePrices[currentStoreObjNumber];
        // Both the main and emission textures are set so the previewed model shows the selected
        // skin on both channels.
        storeMaterial_1.SetTexture("_MainTex", storeTextures_1[currentStoreObjNumber]);
        storeMaterial_1.SetTexture("_EmissionMap", storeTextures_1[currentStoreObjNumber]);
        storeMaterial_2.SetTexture("_MainTex", storeTextures_2[currentStoreObjNumber]);
        storeMaterial_2.SetTexture("_EmissionMap", storeTextures_2[currentStoreObjNumber]);
    }
    public void OnStoreBackBtn()
    {
        //------------ show ad
        try
        {
            if (AdmobScript.interstitial.IsLoaded())
            {
                AdmobScript.instance.showInterstitial();
            }
            else if (UnityAdsHelper.IsReady())
            {
                UnityAdsHelper.ShowAd();
            }
            else if (UnityAdsHelper.IsReady("rewardedVideo"))
            {
                UnityAdsHelper.ShowAd("rewardedVideo");
            }
        }
        catch (System.Exception e) 
        {
            print(string.Empty + e);
        }
        storeObj.SetActive(false);
        loadingPanel.SetActive(true);
        StartCoroutine("LoadingText");
        // The model is hidden immediately. With false, the coroutine later hides the store panel
        // and shows the main menu.
        StartCoroutine("StorePanelEnableDisable", false);
    }
    public void OnPreviewBtn(int step)
    {
        currentStoreObjNumber += step;

        // With step 1 or -1, the index wraps around. For example, with 4 textures, index 3 plus 1
        // becomes 0, and index 0 minus 1 becomes 3.
        if (currentStoreObjNumber >= storeTextures_1.Length)
        {
            currentStoreObjNumber = 0;
        }
        else if (currentStoreObjNumber < 0)
        {
            currentStoreObjNumber = storeTextures_1.Length - 1;
        }
        StoreDefaultFunction();
    }
    public void OnStoreNextBtn()
    {
        //------------ show ad
        try
        {
            if (AdmobScript.interstitial.IsLoaded())
            {
                AdmobScript.instance.showInterstitial();
            }
            else if (UnityAdsHelper.IsReady())
            {
                UnityAdsHelper.ShowAd();
            }
            else if (UnityAdsHelper.IsReady("rewardedVideo"))
            {
                UnityAdsHelper.ShowAd("rewardedVideo");
            }
        }
        catch (System.Exception e) 
        {
            print(string.Empty + e);
        }
        // If the previewed item is not owned, the selection falls back to item 0.
        if (PlayerPrefs.GetInt("StoreObj" + currentStoreObjNumber) == 1)
        {
            PlayerPrefs.SetInt("StoreObjSelected", currentStoreObjNumber);
        }
        else
        {
            PlayerPrefs.SetInt("StoreObjSelected", 0);
        }
        storeObj.SetActive(false);
        loadingPanel.SetActive(true);

        // Levels are unlocked before the 2.5 second delay, so the panel is ready when it appears.
        LevelSelectBtnSetting();

        StartCoroutine("LoadingText");
        StartCoroutine("LevelSelectionPanelEnableDisable", true);
    }
    IEnumerator LevelSelectionPanelEnableDisable(bool enable)
    {
        yield return new WaitForSeconds(2.5f);
        levelSelectionPanel.SetActive(enable);
        storeObj.SetActive(!enable);
        storePanel.SetActive(!enable);

        loadingPanel.SetActive(false);
        StopCoroutine("LoadingText");
        StopCoroutine("LevelSelectionPanelEnableDisable");
    }
    public void OnStoreBuyBtn()
    {
        // The button is disabled even when coins are short. It only turns back on when
        // StoreDefaultFunction runs for an unowned item. For example, with 500 coins and a price
        // of 300, the item becomes owned and 200 coins remain.
        buyBtn.interactable = false;
        if (PlayerPrefs.GetInt("Coins") >= storePrices[currentStoreObjNumber])
        {
            PlayerPrefs.SetInt("StoreObj" + currentStoreObjNumber, 1);
            PlayerPrefs.SetInt("Coins", PlayerPrefs.GetInt("Coins") - storePrices[currentStoreObjNumber]);
            coinsText.text = string.Empty + PlayerPrefs.GetInt("Coins") + "$";
        }
    }
    void LevelSelectBtnSetting()
    {
        // Buttons 0 through ClearLevel inclusive are unlocked, so ClearLevel 2 opens three levels.
        // Both arrays must be longer than ClearLevel. Locks are only removed here, never re-added.
        for (int i = 0; i <= PlayerPrefs.GetInt("ClearLevel"); i++)
        {
            levelBtns[i].interactable = true;
            levelLocks[i].SetActive(false);
        }
    }
    public void OnLevelBtnClick(int levelNumber)
    {
        //------------ show ad
        try
        {
            if (UnityAdsHelper.IsReady("rewardedVideo"))
            {
                UnityAdsHelper.ShowAd("rewardedVideo");
            }
            else
            {
                if (AdmobScript.interstitial.IsLoaded())
                {
                    AdmobScript.instance.showInterstitial();
                }
                else if (UnityAdsHelper.IsReady())
                {
                    UnityAdsHelper.ShowAd();
                }
            }
        }
        catch (System.Exception e) 
        {
            print(string.Empty + e);
        }
        // The choice is saved in PlayerPrefs so it survives the scene load below.
        PlayerPrefs.SetInt("LevelNumber", levelNumber);
        loadingPanel.SetActive(true);
        StartCoroutine("LoadingText");

        // This coroutine is started directly, so nothing stops it. The loading panel stays up
        // until the new scene replaces this one.
        StartCoroutine(OpenGamePlay());
    }
    IEnumerator OpenGamePlay()
    {
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync("GamePlay");
        // The coroutine yields one frame at a time until the async load reports done.
        while (!asyncLoad.isDone)
        {
            yield return null;
        }
    }
    public void OnLevelSelectBackBtn()
    {
        //------------ show ad
        try
        {
            if (AdmobScript.interstitial.IsLoaded())
            {
                AdmobScript.instance.showInterstitial();
            }
            else if (UnityAdsHelper.IsReady())
            {
                UnityAdsHelper.ShowAd();
            }
            else if (UnityAdsHelper.IsReady("rewardedVideo"))
            {
                UnityAdsHelper.ShowAd("rewardedVideo");
            }
        }
        catch (System.Exception e) 
        {
            print(string.Empty + e);
        }
        StartCoroutine("LoadingText");
        loadingPanel.SetActive(true);
        // With false, the level panel is hidden and the store panel and model are shown again.
        StartCoroutine("LevelSelectionPanelEnableDisable", false);
    }
}
