// Stand-in for TextMeshPro (TMPro): text components, font assets and their fallback tables.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

    public class TMP_FontAsset : UnityEngine.Object
    {
        public float normalStyle { get; set; }
        public float boldStyle { get; set; }
        public List<TMP_FontAsset> fallbackFontAssetTable { get; set; }

        /// <summary>
        /// Only copies the font's name, with no atlas or material, where TextMeshPro builds a
        /// dynamic font asset from the font.
        /// </summary>
        public static TMP_FontAsset CreateFontAsset(Font font) => new TMP_FontAsset { name = font.name };
    }

    public static class TMP_Settings
    {
        public static List<TMP_FontAsset> fallbackFontAssets { get; } = new List<TMP_FontAsset>();
    }

    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public FontStyles fontStyle { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_SubMeshUI : MonoBehaviour { }

    public class TMP_InputField : MonoBehaviour
    {
        public TMP_Text textComponent { get; set; }
    }
}
