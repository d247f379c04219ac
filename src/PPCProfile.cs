/*
 * While enabled, this component publishes its assigned post-processing profile through the static
 * field; disabling it sets the field back to null.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

public class PPCProfile : MonoBehaviour
{

    public static PostProcessingProfile profile;
    public PostProcessingProfile customProfile;

    private void OnEnable()
    {
        profile = customProfile;
    }
    private void OnDisable()
    {
        profile = null;
    }
}
