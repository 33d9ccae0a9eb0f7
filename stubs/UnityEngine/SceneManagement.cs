// Stand-in of the Unity engine's scene manager: scenes come from the build list in Engine.scenes.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
        public static void LoadScene(int sceneBuildIndex) => Engine.Load(sceneBuildIndex, null);
        /// <summary>
        /// Matches names only, unlike Unity, which also accepts scene paths.
        /// </summary>
        public static void LoadScene(string sceneName) => Engine.Load(Engine.scenes.FindIndex(s => s.name == sceneName), null);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation operation = new AsyncOperation();
            Engine.Load(Engine.scenes.FindIndex(s => s.name == sceneName), operation);
            return operation;
        }
    }
}
