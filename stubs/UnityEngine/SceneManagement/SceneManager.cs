// Stand-in for the Unity engine: SceneManager and Scene; loading a scene destroys the objects not kept by DontDestroyOnLoad.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene s_Active = new Scene { name = "Main", buildIndex = 0 };

        // Stand-in only: the start rebuilds the objects of the loaded scene here.
        public static Action<Scene> SceneLoaded;

        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(int sceneBuildIndex)
        {
            s_Active = new Scene { name = sceneBuildIndex == 0 ? "Main" : "Scene" + sceneBuildIndex, buildIndex = sceneBuildIndex };
            foreach (GameObject go in EngineLoop.s_Roots.Where(r => !r.m_DontDestroy).ToArray()) Object.Destroy(go);
            SceneLoaded?.Invoke(s_Active);
        }
    }
}
