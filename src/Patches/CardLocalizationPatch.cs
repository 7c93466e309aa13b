/*
 * Harmony patches that replace English card, stat and UI strings with Russian ones from
 * RussianCardTranslator and make the affected TextMeshPro components able to draw Cyrillic. Card
 * drawing works in two steps. The DrawCard prefix records each text component's sizing, switches
 * fonts and translates the name, description and stats before the game renders them. The postfix
 * then rescales those texts from the recorded sizes, based on translated length. Because the sizes
 * are keyed by instance ID in a static dictionary, every redraw scales from the first usable size
 * seen and never compounds. Menus, the escape menu, character select and screen messages are
 * translated when they open, and UILocalizationBehaviour repeats a sweep of all active text.
 */
using ChaosRuPack.Localization;
using System.Collections.Generic;
using System;
using UnboundLib;
using HarmonyLib;
using TMPro;
using UnityEngine;
using ChaosRuPack.Visuals;
using UnityEngine.UI;

namespace ChaosRuPack.Patches
{
    [HarmonyPatch]
    public static class CardLocalizationPatch
    {
        /// <summary>
        /// Snapshot of a text component's sizing before any scaling; a FontSize at or below 1 is
        /// treated everywhere as not yet captured.
        /// </summary>
        private struct VanillaTextState
        {
            public float FontSize;
            public float FontSizeMin;
            public float FontSizeMax;
            public bool AutoSize;
        }

        /// <summary>
        /// Keyed by GetInstanceID; entries are only added or overwritten, never removed.
        /// </summary>
        private static readonly Dictionary<int, VanillaTextState> BaseTextStates = new Dictionary<int, VanillaTextState>();
        /// <summary>
        /// The first stat text with a usable size seen in any DrawCard prefix; it is set once and
        /// never reset, and serves as the fallback for grid texts that have no snapshot of their
        /// own.
        /// </summary>
        private static VanillaTextState _statTemplateState;
        private static bool _hasStatTemplateState;

        /// <summary>
        /// Returns the stored snapshot for t, recording a new one when none exists or the stored
        /// one has FontSize &lt;= 1. A usable fallback wins over t's live values, so a component
        /// first reached after drawing takes the template's sizes and not whatever it currently
        /// shows.
        /// </summary>
        private static VanillaTextState GetOrRecordTextState(TMP_Text t, VanillaTextState? fallback = null)
        {
            if (t == null)
            {
                // Nothing is recorded for a null text; the caller gets the fallback or a default
                // state with FontSize 0, which ApplyScaledTextState ignores.
                return fallback ?? default(VanillaTextState);
            }

            int id = t.GetInstanceID();
            if (!BaseTextStates.TryGetValue(id, out VanillaTextState state) || state.FontSize <= 1f)
            {
                if (fallback != null && fallback.Value.FontSize > 1f)
                {
                    state = fallback.Value;
                }
                else
                {
                    state = new VanillaTextState
                    {
                        FontSize = t.fontSize,
                        FontSizeMin = t.fontSizeMin,
                        FontSizeMax = t.fontSizeMax,
                        AutoSize = t.enableAutoSizing
                    };
                }
                BaseTextStates[id] = state;
            }
            return state;
        }

        /// <summary>
        /// Sizes are always computed from the recorded base and never from the current size, so
        /// calling this again on every redraw gives the same result. With auto-sizing, max = base
        /// max * scale and min = the smaller of base min * minScale and new max * minScale; e.g.
        /// base max 40, min 20, scale 0.96, minScale 0.65 gives max 38.4 and min = min(13, 24.96) =
        /// 13.
        /// </summary>
        private static void ApplyScaledTextState(TMP_Text t, VanillaTextState state, float scale, float minScale)
        {
            if (t == null || state.FontSize <= 1f)
            {
                return;
            }

            t.enableAutoSizing = state.AutoSize;
            if (state.AutoSize)
            {
                t.fontSizeMax = state.FontSizeMax * scale;
                t.fontSizeMin = Mathf.Min(state.FontSizeMin * minScale, t.fontSizeMax * minScale);
            }
            else
            {
                t.fontSize = state.FontSize * scale;
            }
        }

        /// <summary>
        /// Passes each non-empty short stat amount the game builds through the simple-amount
        /// translator.
        /// </summary>
        [HarmonyPatch(typeof(CardInfoStat), "GetSimpleAmount")]
        [HarmonyPostfix]
        public static void GetSimpleAmount_Postfix(ref string __result)
        {
            if (!string.IsNullOrEmpty(__result))
            {
                __result = RussianCardTranslator.TranslateSimpleAmountString(__result);
            }
        }

        /// <summary>
        /// Runs before the game renders a card. Sizing for the name, effect and every stat text
        /// (inactive ones included) is captured before the font swap, so snapshots hold the sizes
        /// as they were before any change by this class. The by-ref name, description and stats are
        /// then replaced so the original method draws Russian text.
        /// </summary>
        [HarmonyPatch(typeof(CardInfoDisplayer), "DrawCard")]
        [HarmonyPrefix]
        public static void DrawCard_Prefix(CardInfoDisplayer __instance, ref CardInfoStat[] stats, ref string cardName, ref string description)
        {
            if (__instance != null)
            {
                GetOrRecordTextState(__instance.nameText);
                GetOrRecordTextState(__instance.effectText);
                if (__instance.statObject != null)
                {
                    TMP_Text[] statTexts = __instance.statObject.GetComponentsInChildren<TMP_Text>(true);
                    foreach (var t in statTexts)
                    {
                        VanillaTextState state = GetOrRecordTextState(t);
                        // Only the first usable stat text across all cards becomes the template.
                        if (!_hasStatTemplateState && state.FontSize > 1f)
                        {
                            _statTemplateState = state;
                            _hasStatTemplateState = true;
                        }
                    }
                }

                CyrillicFontManager.EnsureCyrillicOnText(__instance.nameText);
                CyrillicFontManager.EnsureCyrillicOnText(__instance.effectText);
                if (__instance.statObject != null)
                {
                    CyrillicFontManager.EnsureCyrillicInHierarchy(__instance.statObject);
                }
            }

            if (!string.IsNullOrEmpty(cardName))
            {
                cardName = RussianCardTranslator.TranslateCardName(cardName);
            }
            if (!string.IsNullOrEmpty(description))
            {
                description = RussianCardTranslator.TranslateDescription(description);
            }

            if (stats != null && stats.Length > 0)
            {
                // Fresh CardInfoStat objects are built instead of editing the originals, so the
                // caller's array and stat objects keep their English text; null entries stay null
                // in the copy, and simepleAmount is carried over unchanged.
                CardInfoStat[] translatedStats = new CardInfoStat[stats.Length];
                for (int i = 0; i < stats.Length; i++)
                {
                    CardInfoStat s = stats[i];
                    if (s != null)
                    {
                        translatedStats[i] = new CardInfoStat
                        {
                            positive = s.positive,
                            simepleAmount = s.simepleAmount,
                            amount = RussianCardTranslator.TranslateStatAmount(s.amount),
                            stat = RussianCardTranslator.TranslateStatName(s.stat)
                        };
                    }
                }
                stats = translatedStats;
            }
        }

        /// <summary>
        /// Runs after the card is drawn: forces Cyrillic on the whole card hierarchy, then shrinks
        /// the name, effect and grid texts from their recorded sizes according to the length of the
        /// text now shown.
        /// </summary>
        [HarmonyPatch(typeof(CardInfoDisplayer), "DrawCard")]
        [HarmonyPostfix]
        public static void DrawCard_Postfix(CardInfoDisplayer __instance)
        {
            if (__instance == null)
            {
                return;
            }

            CyrillicFontManager.EnsureCyrillicInHierarchy(__instance.gameObject);

            if (__instance.nameText != null)
            {
                VanillaTextState nameState = GetOrRecordTextState(__instance.nameText);
                __instance.nameText.enableWordWrapping = true;
                int nameLen = __instance.nameText.text != null ? __instance.nameText.text.Length : 0;
                // Names up to 11 characters get 0.96; longer ones get 11.5/length clamped to
                // 0.65–0.96. For example, 14 characters gives 0.821, and 20 characters gives
                // 0.575, which clamps to 0.65.
                float nameScale = nameLen <= 11 ? 0.96f : Mathf.Clamp(11.5f / nameLen, 0.65f, 0.96f);
                ApplyScaledTextState(__instance.nameText, nameState, nameScale, 0.65f);
            }

            if (__instance.effectText != null)
            {
                VanillaTextState effectState = GetOrRecordTextState(__instance.effectText);
                __instance.effectText.enableWordWrapping = true;
                int effLen = __instance.effectText.text != null ? __instance.effectText.text.Length : 0;
                // Length counts the raw text string, including any rich-text tags: up to 65
                // characters gives 0.92, and anything longer gives 0.82.
                float effectScale = effLen <= 65 ? 0.92f : 0.82f;
                ApplyScaledTextState(__instance.effectText, effectState, effectScale, 0.7f);
            }

            if (__instance.grid != null)
            {
                VanillaTextState? statFallback = _hasStatTemplateState ? _statTemplateState : (VanillaTextState?)null;
                TMP_Text[] gridTexts = __instance.grid.GetComponentsInChildren<TMP_Text>(true);
                foreach (var t in gridTexts)
                {
                    // The name and effect texts may sit under the grid, so they are skipped here
                    // to avoid scaling them a second time with stat factors.
                    if (t == null || t == __instance.nameText || t == __instance.effectText)
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(t.text))
                    {
                        // Translated in place before measuring, so the scale below uses the
                        // translated length.
                        t.text = RussianCardTranslator.TranslateSimpleAmountString(t.text);
                    }

                    VanillaTextState state = GetOrRecordTextState(t, statFallback);
                    int textLen = t.text != null ? t.text.Length : 0;
                    // Up to 14 characters gives 0.9, otherwise 0.78; with auto-sizing the minimum
                    // falls to 0.68 of the base.
                    float scale = textLen <= 14 ? 0.9f : 0.78f;

                    ApplyScaledTextState(t, state, scale, 0.68f);
                }
            }
        }

        /// <summary>
        /// Treats the bar's last child as the slot for the card just added and sets its label to
        /// the first two letters of the Russian name, the first upper-cased and the second
        /// lower-cased. Translated names shorter than two characters leave the label as the game
        /// set it.
        /// </summary>
        [HarmonyPatch(typeof(CardBar), "AddCard")]
        [HarmonyPostfix]
        public static void CardBar_AddCard_Postfix(CardBar __instance, CardInfo card)
        {
            if (__instance == null || card == null)
            {
                return;
            }

            CyrillicFontManager.EnsureCyrillicInHierarchy(__instance.gameObject);

            string ruName = RussianCardTranslator.TranslateCardName(card.cardName);
            if (string.IsNullOrEmpty(ruName) || ruName.Length < 2)
            {
                return;
            }

            int childCount = __instance.transform.childCount;
            if (childCount <= 0)
            {
                return;
            }

            Transform slot = __instance.transform.GetChild(childCount - 1);
            TMP_Text title = slot.GetComponentInChildren<TMP_Text>(true);
            if (title != null)
            {
                CyrillicFontManager.EnsureCyrillicOnText(title);
                title.text = char.ToUpper(ruName[0]) + char.ToLower(ruName[1]).ToString();
            }
        }

        /// <summary>
        /// Font preparation on jointGameText happens before the translated string reaches the
        /// original method.
        /// </summary>
        [HarmonyPatch(typeof(UIHandler), "ShowJoinGameText")]
        [HarmonyPrefix]
        public static void ShowJoinGameText_Prefix(UIHandler __instance, ref string text)
        {
            if (__instance != null && __instance.jointGameText != null)
            {
                CyrillicFontManager.EnsureCyrillicOnMaskText(__instance.jointGameText);
            }
            if (!string.IsNullOrEmpty(text))
            {
                text = RussianCardTranslator.TranslateUIText(text);
            }
        }

        /// <summary>
        /// Same pattern as the two DisplayScreenTextLoop prefixes below: prepare gameOverText, then
        /// route the message through TranslateGameMessage.
        /// </summary>
        [HarmonyPatch(typeof(UIHandler), "DisplayScreenText")]
        [HarmonyPrefix]
        public static void DisplayScreenText_Prefix(UIHandler __instance, ref string text)
        {
            if (__instance != null && __instance.gameOverText != null)
            {
                CyrillicFontManager.EnsureCyrillicOnMaskText(__instance.gameOverText);
            }
            if (!string.IsNullOrEmpty(text))
            {
                text = RussianCardTranslator.TranslateGameMessage(text);
            }
        }

        /// <summary>
        /// The Type array picks the single-string overload; the next patch covers the
        /// Color-and-string overload with an identical body.
        /// </summary>
        [HarmonyPatch(typeof(UIHandler), "DisplayScreenTextLoop", new Type[] { typeof(string) })]
        [HarmonyPrefix]
        public static void DisplayScreenTextLoop_Prefix(UIHandler __instance, ref string text)
        {
            if (__instance != null && __instance.gameOverText != null)
            {
                CyrillicFontManager.EnsureCyrillicOnMaskText(__instance.gameOverText);
            }
            if (!string.IsNullOrEmpty(text))
            {
                text = RussianCardTranslator.TranslateGameMessage(text);
            }
        }

        [HarmonyPatch(typeof(UIHandler), "DisplayScreenTextLoop", new Type[] { typeof(Color), typeof(string) })]
        [HarmonyPrefix]
        public static void DisplayScreenTextLoopColor_Prefix(UIHandler __instance, ref string text)
        {
            if (__instance != null && __instance.gameOverText != null)
            {
                CyrillicFontManager.EnsureCyrillicOnMaskText(__instance.gameOverText);
            }
            if (!string.IsNullOrEmpty(text))
            {
                text = RussianCardTranslator.TranslateGameMessage(text);
            }
        }

        /// <summary>
        /// One postfix serves all four listed methods: it translates the point label after the game
        /// sets it, then disables sub-meshes under the mask.
        /// </summary>
        [HarmonyPatch(typeof(PointVisualizer), "HalfOrange")]
        [HarmonyPatch(typeof(PointVisualizer), "RoundOrange")]
        [HarmonyPatch(typeof(PointVisualizer), "HalfBlue")]
        [HarmonyPatch(typeof(PointVisualizer), "RoundOBlue")]
        [HarmonyPostfix]
        public static void PointVisualizer_Postfix(PointVisualizer __instance)
        {
            if (__instance != null && __instance.text != null)
            {
                CyrillicFontManager.EnsureCyrillicOnMaskText(__instance.text);
                __instance.text.text = RussianCardTranslator.TranslateGameMessage(__instance.text.text);
                CyrillicFontManager.DisableSubMeshesUnderMask(__instance.text.gameObject);
            }
        }

        /// <summary>
        /// Fallback art is ensured before Start runs, while the custom avatar is applied in the
        /// postfix after Start.
        /// </summary>
        [HarmonyPatch(typeof(CardVisuals), "Start")]
        [HarmonyPrefix]
        public static void CardVisuals_Start_Prefix(CardVisuals __instance)
        {
            if (__instance != null)
            {
                CardInfo card = __instance.GetComponentInParent<CardInfo>();
                CardArtManager.EnsureFallbackCardArt(card);
            }
        }

        [HarmonyPatch(typeof(CardVisuals), "Start")]
        [HarmonyPostfix]
        public static void CardVisuals_Start_Postfix(CardVisuals __instance)
        {
            if (__instance != null)
            {
                CardArtManager.ApplyCustomAvatarIfPresent(__instance);
            }
        }

        [HarmonyPatch(typeof(CardVisuals), "ChangeSelected")]
        [HarmonyPostfix]
        public static void CardVisuals_ChangeSelected_Postfix(CardVisuals __instance)
        {
            if (__instance != null)
            {
                CardArtManager.UpdateCustomAvatarSelection(__instance);
            }
        }

        [HarmonyPatch(typeof(ListMenuPage), "Open")]
        [HarmonyPostfix]
        public static void ListMenuPage_Open_Postfix(ListMenuPage __instance)
        {
            if (__instance != null)
            {
                // Pages opened within 0.55 seconds of a level load are not translated here.
                if (Time.timeSinceLevelLoad > 0.55f)
                {
                    TranslateHierarchyUI(__instance.gameObject);
                }
            }
        }

        [HarmonyPatch(typeof(EscapeMenuHandler), "ToggleEsc")]
        [HarmonyPostfix]
        public static void EscapeMenuHandler_ToggleEsc_Postfix(EscapeMenuHandler __instance)
        {
            if (__instance != null)
            {
                // Runs on every toggle, whether the menu is opening or closing.
                TranslateHierarchyUI(__instance.gameObject);
            }
        }

        [HarmonyPatch(typeof(CharacterSelectionInstance), "StartPicking")]
        [HarmonyPatch(typeof(CharacterSelectionInstance), "ReadyUp")]
        [HarmonyPostfix]
        public static void CharacterSelectionInstance_Postfix(CharacterSelectionInstance __instance)
        {
            if (__instance != null)
            {
                TranslateHierarchyUI(__instance.gameObject);
            }
        }

        /// <summary>
        /// Priority.First makes this run ahead of other prefixes on these methods. If the
        /// translator recognises the message as a Russian card name, the English name is
        /// substituted, so the console handles it as the English name.
        /// </summary>
        [HarmonyPatch(typeof(DevConsole), "Send")]
        [HarmonyPatch(typeof(DevConsole), "SpawnCard")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        public static void DevConsole_CardName_Prefix(ref string message)
        {
            if (!string.IsNullOrEmpty(message) && RussianCardTranslator.TryGetEnglishCardName(message, out string en))
            {
                message = en;
            }
        }

        /// <summary>
        /// Includes inactive descendants.
        /// </summary>
        public static void TranslateHierarchyUI(GameObject root)
        {
            if (root == null)
            {
                return;
            }

            TMP_Text[] texts = root.GetComponentsInChildren<TMP_Text>(true);
            foreach (var t in texts)
            {
                TranslateSingleUIText(t);
            }
        }

        /// <summary>
        /// FindObjectsOfType without the include-inactive flag returns only active objects; its
        /// cost grows with all text in the scene, and UILocalizationBehaviour calls it every 0.35
        /// seconds.
        /// </summary>
        public static void TranslateAllActiveUI()
        {
            TMP_Text[] allTexts = UnityEngine.Object.FindObjectsOfType<TMP_Text>();
            foreach (var t in allTexts)
            {
                TranslateSingleUIText(t);
            }
        }

        /// <summary>
        /// The filters run in order. Card texts are skipped because the DrawCard patches handle
        /// them. Masked texts and texts with a particle system below only get sub-meshes disabled.
        /// An input field's own text component gets the font but keeps its text, so typed input is
        /// not rewritten. Text is assigned only when the translation differs, so unchanged strings
        /// are not reset on every sweep.
        /// </summary>
        private static void TranslateSingleUIText(TMP_Text t)
        {
            if (t == null)
            {
                return;
            }

            if (t.GetComponentInParent<CardInfoDisplayer>() != null || t.GetComponentInParent<CardInfo>() != null)
            {
                return;
            }

            if (t.GetComponent<Mask>() != null || t.GetComponentInChildren<GeneralParticleSystem>(true) != null)
            {
                CyrillicFontManager.DisableSubMeshesUnderMask(t.gameObject);
                return;
            }

            CyrillicFontManager.EnsureCyrillicOnText(t);

            TMP_InputField inputField = t.GetComponentInParent<TMP_InputField>();
            if (inputField != null && inputField.textComponent == t)
            {
                return;
            }

            if (string.IsNullOrEmpty(t.text))
            {
                return;
            }

            string trans = RussianCardTranslator.TranslateUIText(t.text);
            if (!string.Equals(trans, t.text, StringComparison.Ordinal))
            {
                t.text = trans;
            }
        }
    }

    /// <summary>
    /// Starts once 0.65 seconds have passed since the level loaded, then sweeps every 0.35 seconds
    /// of unscaled time, so sweeps keep running when timeScale is 0. The timer resets to zero, so
    /// any time beyond 0.35 is dropped.
    /// </summary>
    public class UILocalizationBehaviour : MonoBehaviour
    {
        private float _timer;
        void Update()
        {
            if (Time.timeSinceLevelLoad < 0.65f)
            {
                return;
            }
            _timer += Time.unscaledDeltaTime;
            if (_timer >= 0.35f)
            {
                _timer = 0f;
                CardLocalizationPatch.TranslateAllActiveUI();
            }
        }
    }
}
