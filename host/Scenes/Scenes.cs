using UnityEngine;

namespace Host
{
    /// <summary>
    /// The scene builders: the engine would load each scene from a scene file, here each is built in code.
    /// The build index is the order of registration.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            Engine.RegisterScene("Login", LoginScene.Build);
            Engine.RegisterScene("Menu", MenuScene.Build);
        }
    }
}
