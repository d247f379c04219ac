// Stand-in for the Unity engine: UnityEngine.UI components (plain data holders, nothing is drawn), plus
// Sprite, Texture and Texture2D. State lives in plain fields so a prefab clone copies it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Takes the size from a PNG or JPEG header (pixels are not decoded); false for other data.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                // IHDR is the first chunk: width and height big-endian at bytes 16 and 20.
                tex.width = ReadInt(data, 16, 4);
                tex.height = ReadInt(data, 20, 4);
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    byte marker = data[i + 1];
                    // Start-of-frame markers C0..CF, except DHT (C4), JPG (C8) and DAC (CC).
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        tex.height = ReadInt(data, i + 5, 2);
                        tex.width = ReadInt(data, i + 7, 2);
                                return true;
                    }
                    i += 2 + ReadInt(data, i + 2, 2);
                }
            }
            return false;
        }

        private static int ReadInt(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }
    }

    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;

        private Sprite()
        {
        }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot argument is ignored and not stored, unlike Unity, where the sprite keeps
            // it as its pivot.
            return new Sprite { m_Texture = texture, m_Rect = rect };
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        private static Material s_DefaultGraphicMaterial;

        protected Material m_Material;
        private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        /// <summary>
        /// The assigned material, else the shared default UI material.
        /// </summary>
        public virtual Material material
        {
            get
            {
                if (m_Material != null)
                {
                    return m_Material;
                }
                if (s_DefaultGraphicMaterial == null)
                {
                    s_DefaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
                }
                return s_DefaultGraphicMaterial;
            }
            set { m_Material = value; }
        }
    }

    public class Text : Graphic
    {
        protected string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }

    public class Image : Graphic
    {
        private Sprite m_Sprite;
        private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class Selectable : MonoBehaviour
    {
        private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_MinValue;
        private float m_MaxValue = 1f;
        private float m_Value;
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; Set(m_Value); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; Set(m_Value); }
        }

        /// <summary>
        /// Clamped to minValue..maxValue; onValueChanged runs when the stored value changes.
        /// </summary>
        public virtual float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        private void Set(float input)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            m_OnValueChanged.Invoke(newValue);
        }
    }

    public class InputField : Selectable
    {
        protected string m_Text = string.Empty;

        public string text
        {
            get { return m_Text; }
            // Stored as given here, with no character limit, content-type check or onValueChanged
            // call, all of which Unity's setter applies.
            set { m_Text = value ?? string.Empty; }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        private Text m_CaptionText;
        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;

        public Text captionText
        {
            get { return m_CaptionText; }
            set { m_CaptionText = value; }
        }

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; }
        }

        public int value
        {
            get { return m_Value; }
            // Stored as given here, while Unity clamps it to the option indices, refreshes the
            // caption and raises onValueChanged.
            set { m_Value = value; }
        }
    }

    public class CanvasScaler : MonoBehaviour
    {
        private Vector2 m_ReferenceResolution = new Vector2(800, 600);

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set { m_ReferenceResolution = value; }
        }
    }
}
