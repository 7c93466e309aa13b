/*
 * Builds one shared TextMeshPro font asset from a system font so that Cyrillic text can render,
 * then applies it to labels in one of two ways. GetOrCreateFallbackFont makes the asset lazily on
 * first use, caches it and adds it to TMP's global fallback list. Plain labels get the asset added
 * to their own font's fallback table, each font asset only once. Labels with a Mask component or a
 * GeneralParticleSystem child get the asset as their primary font instead, and their submeshes are
 * hidden. Both paths clear the Bold style bit first.
 */
using System;
using System.IO;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ChaosRuPack.Localization
{
    public static class CyrillicFontManager
    {
        /// <summary>
        /// Cached result; it stays null if creation failed or produced nothing.
        /// </summary>
        private static TMP_FontAsset? _cyrillicFallbackFont;
        /// <summary>
        /// Set once an attempt has started, so a failed attempt is never retried.
        /// </summary>
        private static bool _initialized;

        public static TMP_FontAsset? GetOrCreateFallbackFont()
        {
            if (_cyrillicFallbackFont != null)
            {
                return _cyrillicFallbackFont;
            }

            // A previous attempt already ran and produced no asset, so null is returned at once.
            if (_initialized)
            {
                return null;
            }

            // Set before the try block, so an exception also counts as the one attempt.
            _initialized = true;

            try
            {
                // Dynamically resolve fonts using environment paths and absolute path fallbacks
                string fontsDir = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
                // The first path that exists wins, so the folder the OS reports is tried before
                // the hard-coded Windows paths.
                string[] fontPaths = new string[]
                {
                    Path.Combine(fontsDir, "seguisb.ttf"), // Semibold (bold fallback)
                    Path.Combine(fontsDir, "segoeui.ttf"), // Regular (normal fallback)
                    Path.Combine(fontsDir, "arial.ttf"),   // Classic Windows
                    Path.Combine(fontsDir, "tahoma.ttf"),
                    @"C:\Windows\Fonts\seguisb.ttf",
                    @"C:\Windows\Fonts\segoeui.ttf",
                    @"C:\Windows\Fonts\arial.ttf",
                    @"C:\Windows\Fonts\tahoma.ttf"
                };

                Font? baseFont = null;

                foreach (string path in fontPaths)
                {
                    if (File.Exists(path))
                    {
                        baseFont = new Font(path);
                        if (baseFont != null)
                            break;
                    }
                }

                if (baseFont == null)
                {
                    // Reached only when no listed file exists; asks the OS for these families by
                    // name at size 64.
                    baseFont = Font.CreateDynamicFontFromOSFont(new string[] { "Segoe UI", "Arial", "Tahoma" }, 64);
                }

                if (baseFont != null)
                {
                    // Keeps the source font alive across scene loads and hidden from the
                    // hierarchy, since the font asset built from it depends on it.
                    UnityEngine.Object.DontDestroyOnLoad(baseFont);
                    baseFont.hideFlags = HideFlags.HideAndDontSave;

                    // Creates a dynamic asset whose atlas gets glyphs from the source font as text
                    // asks for them.
                    _cyrillicFallbackFont = TMP_FontAsset.CreateFontAsset(baseFont);
                    if (_cyrillicFallbackFont != null)
                    {
                        _cyrillicFallbackFont.name = "ChaosRuPack_CyrillicRegular";
                        // Normal style: thin, minimal padding
                        _cyrillicFallbackFont.normalStyle = 0f;
                        // Bold style: heavier stroke
                        _cyrillicFallbackFont.boldStyle = 0.25f;

                        UnityEngine.Object.DontDestroyOnLoad(_cyrillicFallbackFont);
                        _cyrillicFallbackFont.hideFlags = HideFlags.HideAndDontSave;

                        // Registering globally lets any TMP text whose own fallback chain lacks a
                        // glyph reach this asset; this step is skipped if the global list is null.
                        if (TMP_Settings.fallbackFontAssets != null && !TMP_Settings.fallbackFontAssets.Contains(_cyrillicFallbackFont))
                        {
                            TMP_Settings.fallbackFontAssets.Add(_cyrillicFallbackFont);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only logs, and the flag is already set, so later calls return whatever the field
                // holds, possibly null.
                UnityEngine.Debug.LogWarning("[ChaosRuPack] Failed to initialize Cyrillic fallback font: " + ex.Message);
            }

            return _cyrillicFallbackFont;
        }

        /// <summary>
        /// Instance IDs of font assets whose fallback table has already been edited, so a font
        /// shared by many labels is changed only once.
        /// </summary>
        private static readonly HashSet<int> _patchedFontIds = new HashSet<int>();

        /// <summary>
        /// Replaces the label's primary font with the fallback asset rather than extending its
        /// fallback table.
        /// </summary>
        public static void EnsureCyrillicOnMaskText(TMP_Text? textComponent)
        {
            if (textComponent == null) return;

            // Clears only the Bold bit and keeps any other style flags.
            textComponent.fontStyle &= ~FontStyles.Bold;

            var fallbackFont = GetOrCreateFallbackFont();
            // If no asset exists, the font is left as it is, but the submeshes below are still
            // hidden.
            if (fallbackFont != null && textComponent.font != fallbackFont)
            {
                textComponent.font = fallbackFont;
            }

            DisableSubMeshesUnderMask(textComponent.gameObject);
        }

        /// <summary>
        /// Turns off every TMP_SubMeshUI below the object, inactive ones included, by disabling
        /// both the component and its GameObject; a submesh on the object itself is skipped.
        /// </summary>
        public static void DisableSubMeshesUnderMask(GameObject? maskObj)
        {
            if (maskObj == null) return;
            var childSubMeshes = maskObj.GetComponentsInChildren<TMP_SubMeshUI>(true);
            for (int i = 0; i < childSubMeshes.Length; i++)
            {
                if (childSubMeshes[i] != null && childSubMeshes[i].gameObject != maskObj)
                {
                    childSubMeshes[i].enabled = false;
                    childSubMeshes[i].gameObject.SetActive(false);
                }
            }
        }

        public static void EnsureCyrillicOnText(TMP_Text? textComponent)
        {
            if (textComponent == null) return;

            var mask = textComponent.GetComponent<Mask>();
            // Masked or particle labels take the font-swap path and skip the fallback-table edit
            // below.
            if (mask != null || textComponent.GetComponentInChildren<GeneralParticleSystem>(true) != null)
            {
                EnsureCyrillicOnMaskText(textComponent);
                return;
            }

            textComponent.fontStyle &= ~FontStyles.Bold;

            var fallbackFont = GetOrCreateFallbackFont();
            if (fallbackFont == null) return;

            // Add to the primary font's fallback table instead of replacing the primary font
            TMP_FontAsset currentFont = textComponent.font;
            // A label that already uses the fallback asset directly needs no table entry.
            if (currentFont != null && currentFont != fallbackFont)
            {
                int id = currentFont.GetInstanceID();
                if (!_patchedFontIds.Contains(id))
                {
                    // A font with no table gets an empty list, so the insert below can run.
                    if (currentFont.fallbackFontAssetTable == null)
                    {
                        currentFont.fallbackFontAssetTable = new List<TMP_FontAsset>();
                    }
                    // Insert at the beginning so it takes precedence for Cyrillic characters
                    if (!currentFont.fallbackFontAssetTable.Contains(fallbackFont))
                    {
                        currentFont.fallbackFontAssetTable.Insert(0, fallbackFont);
                    }
                    // The ID is recorded even when the asset was already in the table, so that
                    // table is never checked again.
                    _patchedFontIds.Add(id);
                }
            }
        }

        /// <summary>
        /// Walks every TMP_Text under the root, inactive ones included, and sends each one to the
        /// masked or plain path.
        /// </summary>
        public static void EnsureCyrillicInHierarchy(GameObject? root)
        {
            if (root == null) return;

            var allText = root.GetComponentsInChildren<TMP_Text>(true);

            foreach (var textComponent in allText)
            {
                if (textComponent == null) continue;

                var mask = textComponent.GetComponent<Mask>();
                // Masked or particle labels get the fallback font itself, as their submeshes that
                // would show fallback glyphs are hidden.
                if (mask != null || textComponent.GetComponentInChildren<GeneralParticleSystem>(true) != null)
                {
                    EnsureCyrillicOnMaskText(textComponent);
                    continue;
                }

                EnsureCyrillicOnText(textComponent);
            }
        }
    }
}
