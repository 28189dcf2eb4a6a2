// Stand-in for the Unity engine's UnityEngine.SceneManagement (the engine is not available here).
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
    }

    // Scenes are the builders registered with Engine.RegisterScene; a load happens at the end of the frame.
    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(Engine.ActiveScene);
        public static void LoadScene(string sceneName) => Engine.PendingScene = sceneName;

        internal static void RaiseLoaded(Scene scene)
        {
            var handlers = sceneLoaded;
            if (handlers == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> h in handlers.GetInvocationList())
            {
                try { h(scene, LoadSceneMode.Single); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
