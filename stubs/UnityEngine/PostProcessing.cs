// Stand-in for Unity's post-processing stack (v1): the camera behaviour, its profile and the helper
// that MaterialFactory (in src) uses. Data-only: no effect is drawn.
namespace UnityEngine.PostProcessing
{
    /// <summary>The set of effect settings a camera's post-processing uses.</summary>
    public class PostProcessingProfile : ScriptableObject
    {
    }

    /// <summary>Sits on a camera and applies its profile.</summary>
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public static class GraphicsUtils
    {
        public static void Destroy(Object obj)
        {
            if (obj != null)
                Object.Destroy(obj);
        }
    }
}
