/*
 * Stand-in for TextMeshPro (TMPro): text components that keep their text and layout settings, and
 * a font asset that knows which characters it holds. Only the members the plug-in uses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, Left, Center }

    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }

    public class TMP_FontAsset : ScriptableObject
    {
        public readonly HashSet<char> characters = new HashSet<char>();

        public Material material { get; set; }

        /// <summary>
        /// Both flags are ignored; TextMeshPro can also search fallback fonts and add characters to
        /// a dynamic atlas.
        /// </summary>
        public bool HasCharacter(char character, bool searchFallbacks = false, bool tryAddCharacter = false)
        {
            return characters.Contains(character);
        }
    }

    public class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; }
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public Vector4 margin { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextOverflowModes overflowMode { get; set; }

        public void SetText(string sourceText, bool syncTextInputBox) { text = sourceText; }
        /// <summary>
        /// Here string.Format; TextMeshPro reads its own placeholders, such as {0:2} for two
        /// decimals.
        /// </summary>
        public void SetText(string sourceText, float arg0) { text = string.Format(sourceText, arg0); }
        public void SetText(string sourceText, float arg0, float arg1) { text = string.Format(sourceText, arg0, arg1); }
        public void SetText(string sourceText, float arg0, float arg1, float arg2) { text = string.Format(sourceText, arg0, arg1, arg2); }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public TMP_Text textComponent { get; set; }
        public string text { get; set; }
        public int stringPosition { get; set; }

        public void SetTextWithoutNotify(string input) { text = input; }
    }
}
