/*
 * Image effect that hands effectAmount to the shader as _EffectAmount each frame and then renders
 * the camera image through that material into the destination.
 */
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/Color Adjustments/Grayscale Mod")]
public class Grayscale : ImageEffectBase
{
    [Range(0.0f, 1.0f)]
    public float effectAmount = 1.0f;

    // Called by camera to apply image effect
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        material.SetFloat("_EffectAmount", effectAmount);
        Graphics.Blit(source, destination, material);
    }
}
