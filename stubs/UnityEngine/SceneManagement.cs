// Stand-in for UnityEngine.SceneManagement (the Unity engine): scenes are built by the host's registered builders (Engine.RegisterScene).
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single
    }

    public struct Scene
    {
        private readonly string m_name;

        internal Scene(string _name)
        {
            m_name = _name;
        }

        public string name { get { return m_name; } }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Loads at the end of the frame: every object not kept by DontDestroyOnLoad goes, the scene is built.</summary>
        public static void LoadScene(string _sceneName)
        {
            Engine.RequestScene(_sceneName);
        }

        public static Scene GetActiveScene()
        {
            return new Scene(Engine.ActiveSceneName);
        }

        internal static void RaiseSceneLoaded(Scene _scene)
        {
            if (sceneLoaded == null)
                return;
            foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
            {
                try
                {
                    handler(_scene, LoadSceneMode.Single);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void ClearSceneLoaded()
        {
            sceneLoaded = null;
        }
    }
}
