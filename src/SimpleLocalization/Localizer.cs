/*
 * Replaces @key markers in UI texts and dropdown options with translations from I18n. Each
 * Localizer keeps the original texts of its registered components, so it can translate them again
 * at any time. Enabled instances sit in a static list, which lets I18n.LoadTranslation refresh all
 * of them through UpdateLocalizations. Components are held weakly, and the entries of destroyed
 * ones are dropped on the next update.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace SimpleLocalization {
    public class Localizer : MonoBehaviour {
        private static readonly Regex KEY_REGEX = new Regex("(?<!\\\\)@(?'key'[^\\(\\[\\s@]+)(?:\\((?'parameters'[^\\)]+)\\))?(?:\\[(?'func'[uUlL])\\])?");
        /// <summary>
        /// Accepts a number with an optional fraction and an f suffix, or true or false. Parameters
        /// that don't match are dropped without an error.
        /// </summary>
        private static readonly Regex PARAM_REGEX = new Regex("^(?:(?'num'\\d*(?:.\\d+)?)(?'ext'f|F)?|(?'bool'true|false))$");

        private static List<Localizer> localizerInstances = new List<Localizer>();

        /// <summary>
        /// Components assigned in the inspector; Awake registers them and then clears the list.
        /// </summary>
        public List<TextReference> buildReferences = new List<TextReference>();
        private List<TextContainer> textContainers = new List<TextContainer>();

        public class TextContainer {

            public enum Type {
                TEXT,
                DROPDOWN
            }

            public Type type;
            public WeakReference textRef;
            /// <summary>
            /// Originals are kept because translation overwrites the component text, and a new
            /// language must start again from the @ markers.
            /// </summary>
            public List<string> unlocalizedTexts;
        }

        [Serializable]
        public class TextReference {
            public Text text;
            public Dropdown dropdown;
        }

        public static void UpdateLocalizations() {
            foreach (Localizer localizer in localizerInstances)
                localizer.UpdateTranslations();
        }

        /// <summary>
        /// Awake runs before OnEnable, so this instance isn't yet in the static list and translates
        /// itself directly.
        /// </summary>
        private void Awake() {
            for (int i = 0; i < buildReferences.Count; i++)
                AddText(buildReferences[i]);
            buildReferences.Clear();

            UpdateTranslations();
        }

        private void OnEnable() {
            localizerInstances.Add(this);
        }

        private void OnDisable() {
            localizerInstances.Remove(this);
        }

        public void AddText(TextReference reference) {
            // A Text is registered only if it contains @. A dropdown is registered whenever it has
            // options.
            if (reference.text != null && reference.text.text.Contains("@")) {
                TextContainer container = new TextContainer();
                container.type = TextContainer.Type.TEXT;
                container.textRef = new WeakReference(reference.text);
                container.unlocalizedTexts = new List<string>();
                container.unlocalizedTexts.Add(reference.text.text);
                textContainers.Add(container);
            }

            if (reference.dropdown != null && reference.dropdown.options.Count > 0) {
                TextContainer container = new TextContainer();
                container.type = TextContainer.Type.DROPDOWN;
                container.textRef = new WeakReference(reference.dropdown);
                container.unlocalizedTexts = new List<string>();
                foreach (Dropdown.OptionData option in reference.dropdown.options)
                    container.unlocalizedTexts.Add(option.text);
                textContainers.Add(container);
            }
        }

        internal void UpdateTranslations() {

            for (int i = 0; i < textContainers.Count; i++) {

                TextContainer container = textContainers[i];

                // Remove container if the component has been destroyed
                if (!container.textRef.IsAlive || (container.textRef.Target as UnityEngine.Object) == null) {
                    // Decrementing i after RemoveAt makes the loop visit the element that moved
                    // into this slot.
                    textContainers.RemoveAt(i--);
                    continue;
                }

                switch (container.type) {

                    case TextContainer.Type.TEXT:
                        var text = container.textRef.Target as Text;
                        text.text = LocalizeText(container.unlocalizedTexts[0]);
                        break;

                    case TextContainer.Type.DROPDOWN:
                        var dropdown = container.textRef.Target as Dropdown;

                        // Options are paired with their stored originals by index.
                        for (int j = 0; j < dropdown.options.Count; j++)
                            dropdown.options[j].text = LocalizeText(container.unlocalizedTexts[j]);

                        // Update current value
                        if (dropdown.captionText != null)
                            dropdown.captionText.text = dropdown.options[dropdown.value].text;
                        break;
                }
            }
        }

        internal string LocalizeText(string text) {
            return KEY_REGEX.Replace(text, match => {
                // Get parameters from key
                string param = match.Groups["parameters"].Value;
                List<System.Object> parameters = new List<System.Object>();
                if (param.Length > 0) {
                    // Parameters are split on commas. For example, 3 becomes an int, 1.5 a double,
                    // 1.5f a float and true a bool.
                    foreach (string p in param.Split(",".ToCharArray())) {
                        Match paramMatch = PARAM_REGEX.Match(p);
                        if (paramMatch.Success) {
                            String num = paramMatch.Groups["num"].Value;
                            String @bool = paramMatch.Groups["bool"].Value;
                            if (num.Length > 0) {
                                if (num.Contains(".")) {
                                    if (paramMatch.Groups["ext"].Value.Length > 0) {
                                        parameters.Add(float.Parse(num));
                                    } else {
                                        parameters.Add(double.Parse(num));
                                    }
                                } else {
                                    parameters.Add(int.Parse(num));
                                }
                            } else if (@bool.Length > 0) {
                                parameters.Add(bool.Parse(@bool));
                            }
                        }
                    }
                }

                try {
                    // I18n.Get returns the key itself when it has no translation, and then formats
                    // it with the parameters.
                    string localized = I18n.Get(match.Groups["key"].Value, parameters.ToArray());

                    // Modify behaviour if func is set
                    string func = match.Groups["func"].Value.ToLower();
                    if (func.Equals("l")) {
                        localized = localized.ToLower();
                    } else if (func.Equals("u")) {
                        localized = localized.ToUpper();
                    }
                    return localized;
                } catch (FormatException) {
                    Debug.LogError("Supplied arguments do not match the definition");
                    return "FormatException";
                }
            });
        }
    }
}
