// Stand-in for Unity's standard assets image effects: the base class of camera image effects.
// Data-only: the camera draws nothing, so the effect only keeps its shader and material.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ImageEffectBase : MonoBehaviour
    {
        /// <summary>The shader the effect draws with, set in the scene.</summary>
        public Shader shader;

        private Material m_Material;

        /// <summary>Turns the effect off when it has no shader to draw with.</summary>
        protected virtual void Start()
        {
            if (!shader)
                enabled = false;
        }

        /// <summary>The effect's own material on its shader, made on first use.</summary>
        protected Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(shader);
                    m_Material.hideFlags = HideFlags.HideAndDontSave;
                }
                return m_Material;
            }
        }

        protected virtual void OnDisable()
        {
            if (m_Material)
                DestroyImmediate(m_Material);
        }
    }
}
