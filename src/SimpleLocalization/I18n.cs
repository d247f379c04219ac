using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SimpleLocalization {
    public class I18n {
        private static string currentLanguage = null;
        private static Dictionary<string, string> translations = new Dictionary<string, string>();

        /// <summary>
		/// Load translations from specified path
		/// </summary>
		/// <param name="path">Path should look like this: Assets/Resources/[path]. Example: data/localization_english.</param>
		public static void LoadTranslation(string path) { 
            TextAsset translationsFile = Resources.Load<TextAsset>(path);
            currentLanguage = translationsFile.name;

            // Lines are split on newline only, so a trailing carriage return stays in the value.
            string[] lines = translationsFile.text.Split("\n"[0]);
            foreach (string line in lines) {
                // Check if the line is a valid key value pair
                if (!line.Contains("=") || line.StartsWith("#"))
                    continue;

                // Splits at the first '=' only, so values may contain '='.
                string[] components = line.Split(new char[] { '=' }, 2);

                // Allow keys to be updated without restarting game
                if (translations.ContainsKey(components[0]))
                    translations.Remove(components[0]);

                translations.Add(components[0], components[1]);
            }

            Localizer.UpdateLocalizations();
        }

        /// <summary>
        /// Get current language
        /// </summary>
        public static string GetCurrentLanguage() {
            return currentLanguage;
        }

        /// <summary>
        /// Get translation by key. Supports <see href="https://msdn.microsoft.com/en-us/library/system.string.format(v=vs.110).aspx">Composite Formatting</see>
        /// </summary>
        /// <param name="key">Key from translation file</param>
        public static string Get(string key, params object[] vars) {
            // A missing key falls back to the key itself; a literal backslash-n in the value
            // becomes a real line break.
            return string.Format(translations.ContainsKey(key) ? translations[key] : key, vars).Replace("\\n", "\n");
        }
    }
}
