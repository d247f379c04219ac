// The host, standing in for the engine's build settings: the scenes it can load, by name.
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
            // The five maps of MapManager, in id order, loaded by their names (Api.HandleJoin).
            for (byte id = 0; id < MapManager.GetCount(); id++)
            {
                string map = MapManager.GetName(id);
                Engine.RegisterScene(map, MapScene.For(map));
            }
        }
    }
}
