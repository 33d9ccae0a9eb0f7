/*
 * Waits three seconds after start, calling Adds.instance.BannerTopCenter meanwhile, then loads
 * scene at build index 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour
{
    private void Awake()
    {
    }

    void Start()
    {
        // Invoke looks the method up by name, so renaming OpenMainMenu silently stops the scene
        // change.
        Invoke("OpenMainMenu", 3.0f);
        Adds.instance.BannerTopCenter();
    }

    void OpenMainMenu()
    {
        SceneManager.LoadScene(1);
    }
}
