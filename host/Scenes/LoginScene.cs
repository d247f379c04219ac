// The host, standing in for the engine's scene file: the "Login" scene (the splash) built in code.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The splash: a canvas with the Login script, its progress slider and status label.
    /// </summary>
    public static class LoginScene
    {
        public static void Build()
        {
            GameObject canvas = Ui.Object("Canvas", null);
            canvas.AddComponent<CanvasScaler>();
            Ui.Image("Background", canvas.transform);
            Ui.Image("Logo", canvas.transform);

            Login login = canvas.AddComponent<Login>();
            login.canvas = (RectTransform)canvas.transform;
            login.sProgress = Ui.Slider("Progress", canvas.transform, 0f, 1f);
            login.tvLabel = Ui.Text("Label", canvas.transform);
        }
    }
}
