/*
 * Supplies card art from three sources: two images painted pixel by pixel at load time, image
 * files in a CardArt folder beside the plugin assembly, and art borrowed from vanilla cards.
 * LoadCustomArtFolder fills a shared, case-insensitive name-to-texture table, and
 * TryGetCustomTextureForCard reads that table, building it first if no load has run yet.
 * ApplyCustomAvatarIfPresent shows the chosen texture on a RawImage inside a card's Art container
 * and hides the other art, and UpdateCustomAvatarSelection later only retints that image.
 * EnsureFallbackCardArt works separately: it copies a vanilla card's art reference, chosen through
 * a fixed name map.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ChaosRuPack.Localization;

namespace ChaosRuPack.Visuals
{
    public static class CardArtManager
    {
        /// <summary>
        /// Once set, this flag is never reset, so TryGetCustomTextureForCard triggers at most one
        /// lazy load.
        /// </summary>
        private static bool _loaded;
        /// <summary>
        /// Keys are trimmed file names without their extension, plus the two generated entries.
        /// OrdinalIgnoreCase makes "ultra laser" and "Ultra Laser" the same key.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> _customTextures = new Dictionary<string, Texture2D>(System.StringComparer.OrdinalIgnoreCase);

        // Map card names to vanilla cards that have proper cardArt assigned
        private static readonly Dictionary<string, string[]> FallbackArtMap = new Dictionary<string, string[]>(System.StringComparer.OrdinalIgnoreCase)
        {
            { "Ricochet Surge", new[] { "RICCOCHET", "TRICKSTER" } },
            { "Phase Blink", new[] { "TELEPORT", "Shockwave" } },
            { "Gravity Tether", new[] { "Implode", "SUPERNOVA" } },
            { "Berserker's Gambit", new[] { "TASTE OF BLOOD", "BRAWLER" } },
            { "Kinetic Charger", new[] { "CHASE", "SHIELD CHARGE" } },
            { "Echo Chamber", new[] { "ECHO", "BURST" } },
            { "Backstab Anomaly", new[] { "SNEAKY", "TELEPORT" } },
            { "Super Grow", new[] { "GROW", "BIG BULLET" } },
            { "Super Drill", new[] { "DRILL AMMO" } },
            { "Super Glass Cannon", new[] { "GLASS CANNON" } },
            { "Super Wind Up", new[] { "WIND UP" } },
            { "Ultra Laser", new[] { "SUPERNOVA", "OVERPOWERED" } },
            { "Anti Laser", new[] { "EMP", "SILENCE" } }
        };

        /// <summary>
        /// Clears and rebuilds the table. The generated Ultra Laser and Anti Laser textures are
        /// added first, so a CardArt file with either name replaces them. Only .png, .jpg and .jpeg
        /// files are considered, and files whose bytes LoadImage cannot decode are skipped without
        /// a log entry.
        /// </summary>
        public static void LoadCustomArtFolder()
        {
            // The flag is set before anything can throw, so a failed load is not retried lazily.
            _loaded = true;
            _customTextures.Clear();
            try
            {
                // 1. Generate high quality procedural images for Ultra Laser and Anti Laser by default
                _customTextures["Ultra Laser"] = GenerateUltraLaserAvatar();
                _customTextures["Anti Laser"] = GenerateAntiLaserAvatar();

                // 2. Check and load custom player-provided images in the CardArt folder next to the plugin DLL
                string dllDir = Path.GetDirectoryName(typeof(ChaosRuPackPlugin).Assembly.Location) ?? "";
                string artDir = Path.Combine(dllDir, "CardArt");
                if (Directory.Exists(artDir))
                {
                    var files = Directory.GetFiles(artDir);
                    foreach (string filePath in files)
                    {
                        // Lower-casing makes the extension test case-insensitive, so "ART.PNG"
                        // passes.
                        string ext = Path.GetExtension(filePath).ToLowerInvariant();
                        if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
                        {
                            byte[] rawBytes;
                            // An unreadable file is skipped, so the files after it still load.
                            try
                            {
                                rawBytes = File.ReadAllBytes(filePath);
                            }
                            catch (System.Exception ex)
                            {
                                Debug.LogWarning("[ChaosRuPack] Error reading CardArt file " + filePath + ": " + ex.Message);
                                continue;
                            }
                            // Placeholder size, replaced by LoadImage
                            Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                            // LoadImage resizes the texture to the decoded image and returns false
                            // when the bytes are not an image it supports.
                            if (tex.LoadImage(rawBytes))
                            {
                                tex.wrapMode = TextureWrapMode.Clamp;
                                tex.filterMode = FilterMode.Bilinear;
                                // DontDestroyOnLoad together with HideAndDontSave keeps the
                                // texture alive across scene loads and out of Unity's unloading of
                                // unused assets, because only this static table refers to it.
                                UnityEngine.Object.DontDestroyOnLoad(tex);
                                tex.hideFlags = HideFlags.HideAndDontSave;

                                // Trimming turns a file named " Super Drill .jpg" into the key
                                // "Super Drill".
                                string cardKey = Path.GetFileNameWithoutExtension(filePath).Trim();
                                // The indexer overwrites, so a later file with the same key,
                                // ignoring case, replaces an earlier one. Which file comes later
                                // follows the order returned by Directory.GetFiles.
                                _customTextures[cardKey] = tex;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A failure outside the per-file reads, such as listing the folder, ends the load.
                Debug.LogWarning("[ChaosRuPack] Error initializing CardArt: " + ex.Message);
            }
        }
        /// <summary>
        /// Paints a 256x256 image by computing each pixel on its own. A radial background is drawn
        /// first, and then layers are blended over it in a fixed order: ring, three points with
        /// lines to the center, horizontal beam, central disc and muzzle arc. Later layers cover
        /// earlier ones where they overlap.
        /// </summary>
        private static Texture2D GenerateUltraLaserAvatar()
        {
            int width = 256;
            int height = 256;
            Texture2D tex = new Texture2D(width, height, TextureFormat.ARGB32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;

            Color[] pixels = new Color[width * height];
            // The center is left of the middle, so the beam drawn to its right spans most of the
            // width.
            Vector2 center = new Vector2(76, 128);
            Vector2[] star = new[]
            {
                new Vector2(36f, 182f),
                new Vector2(28f, 128f),
                new Vector2(36f, 74f)
            };

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Vector2 p = new Vector2(x, y);
                    float dist = Vector2.Distance(p, center);
                    // bgFactor falls linearly from 1 at the center to 0 at 190 px. For example, a
                    // pixel 95 px away gets 0.5 and is blended 0.35 of the way toward the lighter
                    // blue.
                    float bgFactor = Mathf.Clamp01(1.0f - dist / 190f);
                    Color bgColor = Color.Lerp(new Color(0.04f, 0.06f, 0.12f, 1f), new Color(0.08f, 0.18f, 0.34f, 1f), bgFactor * 0.7f);

                    // ringDist is the distance from the circle of radius 38 around the center.
                    // Within 4.5 px of it the ring colour fades in linearly, reaching a weight of
                    // 0.85 on the circle itself.
                    float ringDist = Mathf.Abs(dist - 38f);
                    if (ringDist < 4.5f)
                    {
                        float ringAlpha = 1f - ringDist / 4.5f;
                        bgColor = Color.Lerp(bgColor, new Color(0.25f, 0.9f, 1.0f, 1f), ringAlpha * 0.85f);
                    }

                    for (int s = 0; s < star.Length; s++)
                    {
                        float dShard = Vector2.Distance(p, star[s]);
                        if (dShard < 16f)
                        {
                            float core = 1f - (dShard / 16f);
                            Color shardCol = dShard < 7f ? new Color(1f, 0.98f, 0.8f, 1f) : new Color(1f, 0.75f, 0.2f, 1f);
                            // Pow with 0.7 lifts mid values to soften the glow edge. For example,
                            // a core of 0.5 gives a weight of about 0.62.
                            bgColor = Color.Lerp(bgColor, shardCol, Mathf.Pow(core, 0.7f));
                        }

                        float dSeg = DistanceToSegment(p, star[s], center);
                        if (dSeg < 5f)
                        {
                            float gloss = 1f - (dSeg / 5f);
                            bgColor = Color.Lerp(bgColor, new Color(0.35f, 0.95f, 1.0f, 1f), gloss * 0.65f);
                        }
                    }

                    // The beam covers pixels from 4 px left of the center to the right edge. Three
                    // nested bands with half-heights 42, 24 and 11 are blended in turn, each
                    // brighter than the last, so a pixel 6 px off the axis receives all three.
                    if (x >= center.x - 4)
                    {
                        float diry = Mathf.Abs(y - center.y);
                        if (diry < 42f)
                        {
                            float glow = 1f - (diry / 42f);
                            bgColor = Color.Lerp(bgColor, new Color(0.15f, 0.65f, 1.0f, 1f), glow * 0.75f);
                        }
                        if (diry < 24f)
                        {
                            float glow = 1f - (diry / 24f);
                            bgColor = Color.Lerp(bgColor, new Color(0.45f, 0.98f, 1.0f, 1f), glow * 0.92f);
                        }
                        if (diry < 11f)
                        {
                            float core = 1f - (diry / 11f);
                            bgColor = Color.Lerp(bgColor, new Color(1f, 1f, 0.94f, 1f), Mathf.Pow(core, 0.5f));
                        }
                    }

                    // The central disc has radius 28 and is pure white inside 13 px.
                    if (dist < 28f)
                    {
                        float core = 1f - (dist / 28f);
                        Color cannonCol = dist < 13f ? Color.white : new Color(0.4f, 0.95f, 1.0f, 1f);
                        bgColor = Color.Lerp(bgColor, cannonCol, Mathf.Pow(core, 0.6f));
                    }

                    // The muzzle circle has radius 46 around (236,128), so it reaches from x 190
                    // to 282 and only its left arc falls inside the image.
                    float muzzleDist = Mathf.Abs(Vector2.Distance(p, new Vector2(236f, 128f)) - 46f);
                    if (muzzleDist < 5.5f)
                    {
                        bgColor = Color.Lerp(bgColor, new Color(1f, 0.85f, 0.3f, 1f), (1f - muzzleDist / 5.5f) * 0.9f);
                    }

                    // Rows are stored one after another, and Unity's SetPixels reads row 0 as the
                    // bottom of the texture, so y grows upward.
                    pixels[y * width + x] = bgColor;
                }
            }

            tex.SetPixels(pixels);
            // Apply uploads the pixel array to the GPU. Without this call the texture would not
            // show the painted pixels.
            tex.Apply();
            UnityEngine.Object.DontDestroyOnLoad(tex);
            tex.hideFlags = HideFlags.HideAndDontSave;
            return tex;
        }

        /// <summary>
        /// Uses the same per-pixel method around the exact middle. It draws a dark radial
        /// background, a horizontal glow only outside x 96 to 160, a ring of radius 68, and last an
        /// X of two diagonals spanning 68 to 188, which sits on top of everything else.
        /// </summary>
        private static Texture2D GenerateAntiLaserAvatar()
        {
            int width = 256;
            int height = 256;
            Texture2D tex = new Texture2D(width, height, TextureFormat.ARGB32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;

            Color[] pixels = new Color[width * height];
            Vector2 center = new Vector2(128, 128);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Vector2 p = new Vector2(x, y);
                    float dist = Vector2.Distance(p, center);
                    Color bgColor = Color.Lerp(new Color(0.06f, 0.04f, 0.1f, 1f), new Color(0.22f, 0.06f, 0.16f, 1f), Mathf.Clamp01(1.0f - dist / 180f));

                    // Skipping x 96 to 160 leaves a gap in the glow inside the ring, where the
                    // cross is drawn.
                    if (x < 96 || x > 160)
                    {
                        float diry = Mathf.Abs(y - 128);
                        if (diry < 16f)
                        {
                            float glow = 1f - (diry / 16f);
                            bgColor = Color.Lerp(bgColor, new Color(0.25f, 0.75f, 0.95f, 1f), glow * 0.55f);
                        }
                    }

                    float ringDist = Mathf.Abs(dist - 68f);
                    if (ringDist < 6f)
                    {
                        bgColor = Color.Lerp(bgColor, new Color(0.25f, 0.85f, 1.0f, 1f), (1f - ringDist / 6f) * 0.95f);
                    }

                    float d1 = DistanceToSegment(p, new Vector2(68f, 68f), new Vector2(188f, 188f));
                    float d2 = DistanceToSegment(p, new Vector2(68f, 188f), new Vector2(188f, 68f));
                    // Taking the smaller of the two distances treats both strokes as one shape, so
                    // their crossing point is blended once, not twice.
                    float distCross = Mathf.Min(d1, d2);

                    if (distCross < 14f)
                    {
                        float alpha = 1f - (distCross / 14f);
                        // The colour is near-white within 5.5 px of a stroke and red out to 14 px.
                        // Pow with 0.6 keeps the edge strong: at 10 px away alpha is about 0.29
                        // and the blend weight is about 0.47.
                        Color crossCol = distCross < 5.5f ? new Color(1f, 0.95f, 0.85f, 1f) : new Color(1f, 0.25f, 0.35f, 1f);
                        bgColor = Color.Lerp(bgColor, crossCol, Mathf.Pow(alpha, 0.6f));
                    }

                    pixels[y * width + x] = bgColor;
                }
            }

            tex.SetPixels(pixels);
            tex.Apply();
            UnityEngine.Object.DontDestroyOnLoad(tex);
            tex.hideFlags = HideFlags.HideAndDontSave;
            return tex;
        }

        /// <summary>
        /// Projects p onto line ab and clamps the parameter t to the range 0 to 1, so points past
        /// either end measure to that end. For example, with a=(0,0) and b=(20,0), p=(10,5) gives
        /// t=0.5 and a distance of 5, and p=(30,0) gives t clamped to 1 and a distance of 10.
        /// </summary>
        private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 pa = p - a;
            Vector2 ba = b - a;
            float lenSq = ba.sqrMagnitude;
            // A segment of near-zero length has no direction, so the distance to a is used, which
            // also avoids dividing by zero.
            if (lenSq < 0.0001f) return Vector2.Distance(p, a);
            float t = Mathf.Clamp01(Vector2.Dot(pa, ba) / lenSq);
            return Vector2.Distance(p, a + ba * t);
        }

        /// <summary>
        /// Searches vanilla cards in CardChoice for the given fallback names and returns the first available card art.
        /// </summary>
        public static GameObject GetVanillaCardArt(params string[] vanillaCardNames)
        {
            // Candidates are tried in the given order, and the whole card list is scanned for each
            // one, so an earlier name wins even if a later name's card appears first in the list.
            // A matching card without art is ignored, and the search moves on to the next name.
            if (CardChoice.instance == null || CardChoice.instance.cards == null || vanillaCardNames == null)
                return null;

            for (int idx = 0; idx < vanillaCardNames.Length; idx++)
            {
                // The ?. operator turns a null entry in the params array into null, which the next
                // line skips.
                string targetName = vanillaCardNames[idx]?.Trim();
                if (string.IsNullOrEmpty(targetName)) continue;

                for (int i = 0; i < CardChoice.instance.cards.Length; i++)
                {
                    CardInfo card = CardChoice.instance.cards[i];
                    if (card != null && card.cardArt != null)
                    {
                        string currentName = card.cardName?.Trim();
                        if (string.Equals(currentName, targetName, System.StringComparison.OrdinalIgnoreCase))
                        {
                            // The vanilla card's own cardArt reference is returned, not a copy.
                            return card.cardArt;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Assigns vanilla card art to CardInfo's cardArt if it is missing.
        /// </summary>
        public static void EnsureFallbackCardArt(CardInfo cardInfo)
        {
            // Existing art is never replaced, so this only fills in cards that have no art. Names
            // are matched to FallbackArtMap keys after trimming and ignoring case.
            if (cardInfo == null || cardInfo.cardArt != null) return;

            string cardName = cardInfo.cardName?.Trim();
            if (!string.IsNullOrEmpty(cardName) && FallbackArtMap.TryGetValue(cardName, out string[] candidates))
            {
                // If no candidate is found, cardArt stays null, so a later call can try again, for
                // example once CardChoice has its card list.
                cardInfo.cardArt = GetVanillaCardArt(candidates);
            }
        }

        /// <summary>
        /// Looks up a custom PNG/JPG avatar by CardInfo name (trimmed). Supports "all" or "default" for uniform use.
        /// </summary>
        public static Texture2D TryGetCustomTextureForCard(CardInfo cardInfo)
        {
            // If no load has run yet, the table is built here on demand.
            if (!_loaded) LoadCustomArtFolder();
            // The count test also catches a load that threw before adding anything.
            if (cardInfo == null || _customTextures.Count == 0) return null;

            string name = cardInfo.cardName?.Trim() ?? "";
            // The translation is computed even when the exact name will match, but it is only used
            // as the second key tried.
            string translatedName = RussianCardTranslator.TranslateCardName(name)?.Trim() ?? "";

            // 1. Precise card name (e.g. "Ricochet Surge.png")
            if (!string.IsNullOrEmpty(name) && _customTextures.TryGetValue(name, out Texture2D tex))
                return tex;

            // 2. Localized card title (e.g. "Рикошет.png")
            if (!string.IsNullOrEmpty(translatedName) && _customTextures.TryGetValue(translatedName, out Texture2D locTex))
                return locTex;

            // 3. Universal key "all" or "default"
            if (_customTextures.TryGetValue("all", out Texture2D allTex)) return allTex;
            // "all" wins over "default" when both files exist. Either one applies to every card
            // without its own image, because nothing in this method limits the lookup to this
            // mod's cards.
            if (_customTextures.TryGetValue("default", out Texture2D defTex)) return defTex;

            return null;
        }

        /// <summary>
        /// Replaces the card's art area with the custom avatar image, hiding the other art sprites.
        /// </summary>
        public static void ApplyCustomAvatarIfPresent(CardVisuals visuals)
        {
            if (visuals == null) return;

            // The CardInfo can sit on the visuals object or on an ancestor. If none is found, the
            // lookup returns null and the method stops.
            CardInfo cardInfo = visuals.GetComponentInParent<CardInfo>();
            Texture2D customTex = TryGetCustomTextureForCard(cardInfo);
            if (customTex == null) return;

            // The hierarchy path is fixed, so a card whose prefab lacks it is left unchanged.
            Transform artTransform = visuals.transform.Find("Canvas/Front/Background/Art");
            if (artTransform == null) return;

            // Disable all child sprites inside Art container EXCEPT our injected custom image
            for (int c = 0; c < artTransform.childCount; c++)
            {
                Transform child = artTransform.GetChild(c);
                // Skipping the avatar by name means repeated calls on the same card reuse one
                // avatar instead of hiding it.
                if (child.name != "ChaosRuPack_CustomAvatar")
                {
                    child.gameObject.SetActive(false);
                }
            }

            // An existing avatar is reused, so it keeps the size and position set on the first
            // call, and only its texture and tint are refreshed.
            Transform avatarTransform = artTransform.Find("ChaosRuPack_CustomAvatar");
            RawImage rawImage = null;

            if (avatarTransform != null)
            {
                rawImage = avatarTransform.gameObject.GetComponent<RawImage>();
            }
            else
            {
                GameObject avatarGo = new GameObject("ChaosRuPack_CustomAvatar",
                    typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage));
                
                avatarGo.transform.SetParent(artTransform, false);
                // Place as the first child of the Art container (index 0)
                avatarGo.transform.SetAsFirstSibling();

                RectTransform rectT = avatarGo.GetComponent<RectTransform>();
                
                RectTransform artRectT = artTransform.GetComponent<RectTransform>();
                // When the Art rect is larger than 10 px each way, full anchors with a zero
                // sizeDelta stretch the image to fill it. Otherwise a fixed size is used, because
                // stretching to a collapsed rect would give an image of almost no size.
                if (artRectT != null && artRectT.rect.width > 10f && artRectT.rect.height > 10f)
                {
                    rectT.anchorMin = Vector2.zero;
                    rectT.anchorMax = Vector2.one;
                    rectT.pivot = new Vector2(0.5f, 0.5f);
                    rectT.anchoredPosition = Vector2.zero;
                    rectT.sizeDelta = Vector2.zero;
                    rectT.localScale = Vector3.one;
                }
                else
                {
                    // Fallback: fixed size centered on card front (500x450)
                    rectT.anchorMin = new Vector2(0.5f, 0.5f);
                    rectT.anchorMax = new Vector2(0.5f, 0.5f);
                    rectT.pivot = new Vector2(0.5f, 0.5f);
                    rectT.anchoredPosition = Vector2.zero;
                    rectT.localScale = Vector3.one;

                    float targetW = 500f;
                    float targetH = 450f;
                    Transform bgTransform = visuals.transform.Find("Canvas/Front/Background");
                    if (bgTransform != null)
                    {
                        RectTransform cardBgRect = bgTransform.GetComponent<RectTransform>();
                        if (cardBgRect != null && cardBgRect.rect.width > 20f)
                        {
                            // The size comes from the card background. For example, a 400x600
                            // background gives a 380x312 image.
                            targetW = cardBgRect.rect.width * 0.95f; 
                            targetH = cardBgRect.rect.height * 0.52f; 
                        }
                    }
                    rectT.sizeDelta = new Vector2(targetW, targetH);
                }

                rawImage = avatarGo.GetComponent<RawImage>();
            }

            if (rawImage != null)
            {
                rawImage.texture = customTex;
                // This tint must match the one in UpdateCustomAvatarSelection: full white when
                // selected, and dimmed grey at 0.9 alpha otherwise. If the two differ, a card
                // would change shade between the calls.
                rawImage.color = visuals.isSelected ? Color.white : new Color(0.45f, 0.45f, 0.45f, 0.9f);
            }
        }

        /// <summary>
        /// Refreshes custom avatar tint based on selection status.
        /// </summary>
        public static void UpdateCustomAvatarSelection(CardVisuals visuals)
        {
            if (visuals == null) return;

            // Only an avatar created by ApplyCustomAvatarIfPresent at this exact path is touched,
            // so calling this on any card without an avatar does nothing.
            Transform avatarTransform = visuals.transform.Find("Canvas/Front/Background/Art/ChaosRuPack_CustomAvatar");
            if (avatarTransform != null)
            {
                RawImage rawImage = avatarTransform.GetComponent<RawImage>();
                if (rawImage != null)
                {
                    rawImage.color = visuals.isSelected ? Color.white : new Color(0.45f, 0.45f, 0.45f, 0.9f);
                }
            }
        }
    }
}
