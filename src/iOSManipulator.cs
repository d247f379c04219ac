/*
 * Only holds an Inspector-assigned array of post-processing profiles.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

public class iOSManipulator : MonoBehaviour
{
	public PostProcessingProfile[] profiles;
}
