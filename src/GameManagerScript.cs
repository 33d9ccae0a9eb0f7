/*
 * Runs one gameplay level. On start it reads the chosen level and store skin from PlayerPrefs,
 * spawns that level's prefab, places the player at the prefab's transform and types the mission
 * text letter by letter. FixedUpdate watches killedEnemies and isDied, which this class only
 * resets. It then either records progress, adds coins and shows the won panel, or shows the lose
 * panel, and both freeze time. The button handlers try to show an ad first, then resume, reload
 * this scene or load MainMenu, and LevelNumber in PlayerPrefs carries the level across reloads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

public class GameManagerScript : MonoBehaviour
{
    [Header("Levels")]
    public GameObject[] levels;
    /// <summary>
    /// The LevelDescription on the spawned level instance, which supplies the spawn pose, the kill
    /// target and the mission text.
    /// </summary>
    private LevelDescription levelDesObj;

    [Header("Panels")]
    public GameObject losePanel;
    public GameObject wonPanel;
    public GameObject pausedPanel;
    public GameObject exitPanel;

    [Header("Store Palyer Detail")]
    public Material storeMaterial_1;
    public Texture[] storeTextures_1;
    public Material storeMaterial_2;
    public Texture[] storeTextures_2;
    /// <summary>
    /// Indexes both texture arrays, so each array needs an entry at this index.
    /// </summary>
    int currentStoreObjNumber;

    [Header("Player Detail")]
    public Transform playerPosition;

    [Header("TypeWriter Detail")]
    public GameObject missionPanel;
    public AudioClip typerSound;
    /// <summary>
    /// Seconds between typed characters. With the extra one-frame yield, a 40-character mission
    /// takes a little over 4 s before the 1.5 s hold.
    /// </summary>
    float letterPause = 0.1f;
    string typerMessage = string.Empty;
    public AudioSource typerAudioSource;
    public Text messageTextBox;

    [HideInInspector]
    public bool isDied;

    [HideInInspector]
    public int killedEnemies;
    /// <summary>
    /// currentLevelNumber is one-based, so level 1 spawns levels[0].
    /// </summary>
    int currentLevelNumber, totalEnemyToKill;
    /// <summary>
    /// Blocks the win branch from running again after it fires; pausing also clears it.
    /// </summary>
    bool IsGamePlaying = true;

    void Start()
    {
        // Won and lost panels leave timeScale at 0, and Next and Retry reload this scene.
        Time.timeScale = 1;
        SetMusicAndSound();

        killedEnemies = 0;
        // GetInt returns 0 for a missing key, and index -1 would throw, so LevelNumber must hold 1
        // to levels.Length before this scene loads.
        currentLevelNumber = PlayerPrefs.GetInt("LevelNumber");
        GameObject mapObj = Instantiate(levels[currentLevelNumber - 1]);

        levelDesObj = mapObj.GetComponent<LevelDescription>();
        playerPosition.position = levelDesObj.transform.position;
        playerPosition.rotation = levelDesObj.transform.rotation;

        // The player is activated only after being moved, so it first appears at the level's spawn
        // pose.
        playerPosition.gameObject.SetActive(true);


        totalEnemyToKill = levelDesObj.totalEnemiesToKill;

        currentStoreObjNumber = PlayerPrefs.GetInt("StoreObjSelected");
        // The same texture goes into the base and emission slots, and the change applies to every
        // renderer sharing these materials.
        storeMaterial_1.SetTexture("_MainTex", storeTextures_1[currentStoreObjNumber]);
        storeMaterial_1.SetTexture("_EmissionMap", storeTextures_1[currentStoreObjNumber]);

        storeMaterial_2.SetTexture("_MainTex", storeTextures_2[currentStoreObjNumber]);
        storeMaterial_2.SetTexture("_EmissionMap", storeTextures_2[currentStoreObjNumber]);

        missionPanel.SetActive(true);
        typerMessage = levelDesObj.missionText;
        // Cleared because TypeText appends to whatever text is already in the box.
        messageTextBox.text = string.Empty;
        StartCoroutine(TypeText());

    }

    void Update()
    {
        Application.targetFrameRate = 60;
    }

    void FixedUpdate()
    {
        // The win needs an exact match of kills to target. FixedUpdate does not run while
        // timeScale is 0, so both checks stop once a panel freezes time.
        if (killedEnemies == totalEnemyToKill && !wonPanel.gameObject.activeSelf && IsGamePlaying)
        {
            IsGamePlaying = false;

            // ClearLevel is only raised. With ClearLevel 3, winning level 5 stores 5, replaying
            // level 2 keeps 3, and levels 20 and above are never stored.
            if (PlayerPrefs.GetInt("ClearLevel") <= currentLevelNumber && currentLevelNumber < 20)
            {
                PlayerPrefs.SetInt("ClearLevel", currentLevelNumber);
            }
            // 250 coins are added on every win, replays included.
            PlayerPrefs.SetInt("Coins", PlayerPrefs.GetInt("Coins") + 250);
            EnableWonLosePanel(wonPanel);
        }

        // Only the lose panel's active state keeps this from repeating, since IsGamePlaying is not
        // checked here.
        if (isDied && !losePanel.gameObject.activeSelf)
        {
            IsGamePlaying = false;
            EnableWonLosePanel(losePanel);
        }
    }

    IEnumerator TypeText()
    {
        foreach (char letter in typerMessage.ToCharArray())
        {
            messageTextBox.text += letter;
            if (typerSound)
            {
                typerAudioSource.PlayOneShot(typerSound);
            }
            // Waits one frame before the scaled-time pause starts.
            yield return 0;
            yield return new WaitForSeconds(letterPause);
        }

        yield return new WaitForSeconds(1.5f);
        missionPanel.SetActive(false);

        // A death flagged while the mission text is typing is discarded here.
        isDied = false;

        IsGamePlaying = true;
        Time.timeScale = 1;
    }

    /// <summary>
    /// The panel is shown before the ad attempt, so a thrown exception is only printed and never
    /// hides the panel. Ads are tried in this order: rewarded, interstitial, then the default
    /// placement.
    /// </summary>
    void EnableWonLosePanel(GameObject panel)
    {
        Time.timeScale = 0;
        panel.gameObject.SetActive(true);
        try
        {
            if (UnityAdsHelper.IsReady("rewardedVideo"))
                UnityAdsHelper.ShowAd("rewardedVideo");

            else if (AdmobScript.interstitial.IsLoaded())
                AdmobScript.instance.showInterstitial();

            else if (UnityAdsHelper.IsReady())
                UnityAdsHelper.ShowAd();

        }
        catch (Exception ex)
        {
            print(string.Empty + ex);
        }
    }

    /// <summary>
    /// Any value other than 1, including a missing key, disables the output. Music toggles the main
    /// camera's AudioListener, which silences everything heard, and Sound toggles this object's
    /// AudioSource.
    /// </summary>
    void SetMusicAndSound()
    {
        if (PlayerPrefs.GetInt("Music") == 1)
        {
            Camera.main.GetComponent<AudioListener>().enabled = true;
        }
        else
        {
            Camera.main.GetComponent<AudioListener>().enabled = false;
        }
        if (PlayerPrefs.GetInt("Sound") == 1)
        {
            GetComponent<AudioSource>().enabled = true;
        }
        else
        {
            GetComponent<AudioSource>().enabled = false;
        }
    }

    public void OnPauseBtn()
    {
        IsGamePlaying = false;
        // Clearing IsGamePlaying also suspends win detection until OnResumeBtn sets it again.
        Time.timeScale = 0;
        pausedPanel.SetActive(true);
        try
        {
            if (UnityAdsHelper.IsReady("rewardedVideo"))
                UnityAdsHelper.ShowAd("rewardedVideo");

            else if (AdmobScript.interstitial.IsLoaded())
                AdmobScript.instance.showInterstitial();

            else if (UnityAdsHelper.IsReady())
                UnityAdsHelper.ShowAd();

        }
        catch (Exception ex)
        {
            print(string.Empty + ex);
        }
    }

    public void OnNextBtn()
    {
        // The post-panel buttons try the interstitial first and the rewarded video last.
        try
        {
            if (AdmobScript.interstitial.IsLoaded())
                AdmobScript.instance.showInterstitial();

            else if (UnityAdsHelper.IsReady())
                UnityAdsHelper.ShowAd();

            else if (UnityAdsHelper.IsReady("rewardedVideo"))
                UnityAdsHelper.ShowAd("rewardedVideo");
        }
        catch (Exception ex)
        {
            print(string.Empty + ex);
        }

        // Reads the stored LevelNumber: 30 or more returns to MainMenu, otherwise level 7 writes 8
        // and the reload makes Start spawn it.
        if (PlayerPrefs.GetInt("LevelNumber") >= 30)
        {
            SceneManager.LoadScene("MainMenu");
        }
        else
        {
            PlayerPrefs.SetInt("LevelNumber", currentLevelNumber + 1);
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }

    public void OnRetryBtn()
    {
        try
        {
            if (AdmobScript.interstitial.IsLoaded())
                AdmobScript.instance.showInterstitial();

            else if (UnityAdsHelper.IsReady())
                UnityAdsHelper.ShowAd();

            else if (UnityAdsHelper.IsReady("rewardedVideo"))
                UnityAdsHelper.ShowAd("rewardedVideo");

        }
        catch (Exception ex)
        {
            print(string.Empty + ex);
        }
        // LevelNumber is unchanged, so the reload respawns the same level with all fields reset.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void OnResumeBtn()
    {
        try
        {
            if (AdmobScript.interstitial.IsLoaded())
                AdmobScript.instance.showInterstitial();

            else if (UnityAdsHelper.IsReady())
                UnityAdsHelper.ShowAd();

            else if (UnityAdsHelper.IsReady("rewardedVideo"))
                UnityAdsHelper.ShowAd("rewardedVideo");
        }
        catch (Exception ex)
        {
            print(string.Empty + ex);
        }
        pausedPanel.SetActive(false);
        Time.timeScale = 1;
        IsGamePlaying = true;
    }

    public void OnYesExit()
    {
        try
        {
            if (AdmobScript.interstitial.IsLoaded())
                AdmobScript.instance.showInterstitial();

            else if (UnityAdsHelper.IsReady())
                UnityAdsHelper.ShowAd();

            else if (UnityAdsHelper.IsReady("rewardedVideo"))
                UnityAdsHelper.ShowAd("rewardedVideo");
        }
        catch (Exception ex)
        {
            print(string.Empty + ex);
        }
        SceneManager.LoadScene("MainMenu");
    }
}
