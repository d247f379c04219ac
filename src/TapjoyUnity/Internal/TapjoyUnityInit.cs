/*
 * Connects the SDK bridge to Unity's scene system once per run. It forwards scene change, load and
 * unload events, and installs delegates that let the bridge query scenes and serialise to JSON.
 * Scenes reach the bridge only as SceneCompat copies made by Wrap.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TapjoyUnity.Internal;
using TapjoyUnity.Internal.UnityCompat;

namespace TapjoyUnity.Internal {
    /// <summary>
    /// MonoBehaviour implementation that initializes the Tapjoy SDK.
    /// </summary>
    public sealed class TapjoyUnityInit : MonoBehaviour {
        /// <summary>
        /// This static flag survives across instances and scene loads. Without it, each new copy of
        /// this component would add another set of scene event handlers.
        /// </summary>
        private static bool initialized = false;
        
        private void Awake() {
            if (!initialized) {
                initialized = true;

                // Install platform API binding
                ApiBindingAndroid.Install();

                SceneManager.activeSceneChanged += (oldScene, newScene) => {
                    UnityDependency.OnActiveSceneChanged(Wrap(oldScene), Wrap(newScene));
                };

                SceneManager.sceneLoaded += (scene, mode) => {
                    UnityDependency.OnSceneLoaded(Wrap(scene), (int)mode);
                };

                SceneManager.sceneUnloaded += (scene) => {
                    UnityDependency.OnSceneUnloaded(Wrap(scene));
                };

                // Update the delegates the Tapjoy bridge utilizes
                UnityDependency.sceneCount = () => { return SceneManager.sceneCount; };
                // These delegates query SceneManager each time they are called, so the bridge
                // always sees the current scene state.
                UnityDependency.GetActiveScene = () => { return Wrap(SceneManager.GetActiveScene()); };
                UnityDependency.GetSceneAt = (index) => { return Wrap(SceneManager.GetSceneAt(index)); };
                UnityDependency.ToJson = JsonUtility.ToJson;
            }
        }

        private static SceneCompat Wrap(Scene scene) {
            // Copies the validity, build index, name and path of a scene into a SceneCompat value.
            return new SceneCompat(scene, scene.IsValid(), scene.buildIndex, scene.name, scene.path);
        }
    }
}
