/*
 * Caches one Material per shader name. Each material is built from Shader.Find on the first
 * request and reused afterward. Dispose destroys every cached material and empties the cache, so
 * later Get calls build fresh ones.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing
{
    public sealed class MaterialFactory : IDisposable
    {
        Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        public Material Get(string shaderName)
        {
            Material material;

            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);

                // An unknown shader name throws here instead of caching a null.
                if (shader == null)
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));

                // The name keeps only the text after the last '/', so "Hidden/Post FX/Bloom"
                // becomes "PostFX - Bloom". With no '/', LastIndexOf returns -1 and the whole name
                // is used.
                material = new Material(shader)
                {
                    name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                    hideFlags = HideFlags.DontSave
                };

                m_Materials.Add(shaderName, material);
            }

            return material;
        }

        public void Dispose()
        {
            using (var enumerator = m_Materials.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var material = enumerator.Current.Value;
                    GraphicsUtils.Destroy(material);
                }
            }

            m_Materials.Clear();
        }
    }
}
