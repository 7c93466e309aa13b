/*
 * Scales or suppresses screen shake, chromatic aberration, object shake, grid bullet effects and
 * bullet-hit particles by a user percentage kept in PlayerPrefs. VisualEffectsSettings owns the
 * value: it is loaded lazily, clamped to 0–100, exposed as a 0–1 Multiplier, and edited either
 * through an Unbound menu or through a slider row cloned beside the game's visual-feel option.
 * Every patch in EffectsIntensityPatch reads Multiplier on each call, so a change takes effect at
 * once. Prefixes either scale the incoming force or return false to skip the original when the
 * multiplier is near zero.
 */
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Utils.UI;
using UnityEngine.Events;
using ChaosRuPack.Localization;

namespace ChaosRuPack.Patches
{
    public static class VisualEffectsSettings
    {
        private const string PrefsKey = "ChaosRuPack_EffectsIntensity";
        /// <summary>
        /// Any negative value means not yet loaded; the first read loads the saved value,
        /// defaulting to 100 when the key is absent.
        /// </summary>
        private static float _intensityPercent = -1f;

        public static float IntensityPercent
        {
            get
            {
                if (_intensityPercent < 0f)
                {
                    _intensityPercent = PlayerPrefs.GetFloat(PrefsKey, 100f);
                }
                // The clamp is applied on read without being stored back, so an out-of-range saved
                // value still yields 0–100.
                return Mathf.Clamp(_intensityPercent, 0f, 100f);
            }
            set
            {
                // Rounds to a whole percent, clamps, and saves at once; e.g. 47.6 becomes 48, and
                // -5 becomes 0.
                _intensityPercent = Mathf.Clamp(Mathf.Round(value), 0f, 100f);
                PlayerPrefs.SetFloat(PrefsKey, _intensityPercent);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// For example, 48 percent gives 0.48.
        /// </summary>
        public static float Multiplier => IntensityPercent * 0.01f;

        public static void RegisterUnboundSettingsMenu()
        {
            // The click callback is empty; the menu content comes from BuildMenuGui.
            Unbound.RegisterMenu("Настройки Эффектов [CR]", delegate { }, BuildMenuGui, null, true);
        }

        private static void BuildMenuGui(GameObject menu)
        {
            MenuHandler.CreateText("ХАОС И РУСИФИКАТОР [CR] — ЭФФЕКТЫ", menu, out TMPro.TextMeshProUGUI title, 40, true);
            CyrillicFontManager.EnsureCyrillicOnText(title);

            // The slider spans 0–100 and starts at the current value. Each change goes through the
            // setter, so rounding and saving happen on every slider step.
            GameObject sliderGo = MenuHandler.CreateSlider("Тряска экрана и спецэффекты (%)", menu, 28, 0f, 100f, IntensityPercent, (float val) =>
            {
                IntensityPercent = val;
            }, out _, true);
            CyrillicFontManager.EnsureCyrillicInHierarchy(sliderGo);
            CyrillicFontManager.EnsureCyrillicInHierarchy(menu);
        }
    }

    [HarmonyPatch]
    public static class EffectsIntensityPatch
    {
        /// <summary>
        /// Re-entrancy guard: instantiating an active copy of the button runs its OnEnable straight
        /// away, which would re-enter this postfix while the copy is still being set up.
        /// </summary>
        private static bool _isCreatingSlider = false;

        [HarmonyPatch(typeof(OptionsButton), "OnEnable")]
        [HarmonyPostfix]
        public static void OptionsButton_OnEnable_Postfix(OptionsButton __instance)
        {
            if (_isCreatingSlider || __instance == null)
            {
                return;
            }

            // Only the visual-feel option row gets a companion slider.
            if (__instance.settingsTarget != OptionsButton.SettingsTarget.VisualFeels)
            {
                return;
            }

            string name = __instance.gameObject.name ?? "";
            // During Instantiate, Unity names the copy with "(Clone)" until it is renamed, and the
            // finished row carries the fixed name; both are skipped.
            if (name.IndexOf("Clone", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                name == "ChaosRuPack_EffectsSlider")
            {
                return;
            }

            Transform parent = __instance.transform.parent;
            if (parent == null)
            {
                return;
            }

            // When the row already exists it is refreshed instead of duplicated, so it shows the
            // current value each time the options reappear.
            Transform existingSlider = parent.Find("ChaosRuPack_EffectsSlider");
            if (existingSlider != null)
            {
                var existingRow = existingSlider.GetComponent<CustomOptionsSliderRow>();
                if (existingRow != null)
                {
                    existingRow.RefreshUI();
                }
                return;
            }

            _isCreatingSlider = true;
            try
            {
                GameObject customSliderGo = UnityEngine.Object.Instantiate(__instance.gameObject, parent);
                customSliderGo.name = "ChaosRuPack_EffectsSlider";
                // Placed directly below the original row.
                customSliderGo.transform.SetSiblingIndex(__instance.transform.GetSiblingIndex() + 1);

                OptionsButton copiedButton = customSliderGo.GetComponent<OptionsButton>();
                if (copiedButton != null)
                {
                    // Without its OptionsButton, the copy no longer drives the game's own setting;
                    // Destroy takes effect at the end of the frame.
                    UnityEngine.Object.Destroy(copiedButton);
                }

                var sliderRow = customSliderGo.AddComponent<CustomOptionsSliderRow>();
                sliderRow.Init();
            }
            finally
            {
                // The flag is cleared even if Instantiate or Init throws.
                _isCreatingSlider = false;
            }
        }

        /// <summary>
        /// The same pattern repeats through the ObjectShake patch. A multiplier at or below 0.005,
        /// which with whole percents means only 0 percent, skips the original; otherwise the force
        /// is scaled, e.g. (3, 4) at 50 percent becomes (1.5, 2).
        /// </summary>
        [HarmonyPatch(typeof(GamefeelManager), "AddGameFeel")]
        [HarmonyPrefix]
        public static bool AddGameFeel_Prefix(ref Vector2 directionForce)
        {
            float mult = VisualEffectsSettings.Multiplier;
            if (mult <= 0.005f)
            {
                return false;
            }

            directionForce *= mult;
            return true;
        }

        [HarmonyPatch(typeof(GamefeelManager), "GameFeel")]
        [HarmonyPrefix]
        public static bool GameFeel_Prefix(ref Vector2 directionForce)
        {
            float mult = VisualEffectsSettings.Multiplier;
            if (mult <= 0.005f)
            {
                return false;
            }

            directionForce *= mult;
            return true;
        }

        [HarmonyPatch(typeof(GamefeelManager), "AddUIGameFeel")]
        [HarmonyPrefix]
        public static bool AddUIGameFeel_Prefix(ref Vector2 directionForce)
        {
            float mult = VisualEffectsSettings.Multiplier;
            if (mult <= 0.005f)
            {
                return false;
            }

            directionForce *= mult;
            return true;
        }

        /// <summary>
        /// Here a float amount is scaled instead of a direction vector.
        /// </summary>
        [HarmonyPatch(typeof(GamefeelManager), "AddUIGameFeelOverTime")]
        [HarmonyPrefix]
        public static bool AddUIGameFeelOverTime_Prefix(ref float amount)
        {
            float mult = VisualEffectsSettings.Multiplier;
            if (mult <= 0.005f)
            {
                return false;
            }

            amount *= mult;
            return true;
        }

        [HarmonyPatch(typeof(Screenshaker), "OnGameFeel")]
        [HarmonyPrefix]
        public static bool Screenshaker_OnGameFeel_Prefix(ref Vector2 feelDirection)
        {
            float mult = VisualEffectsSettings.Multiplier;
            if (mult <= 0.005f)
            {
                return false;
            }

            feelDirection *= mult;
            return true;
        }

        [HarmonyPatch(typeof(Screenshaker), "OnUIGameFeel")]
        [HarmonyPrefix]
        public static bool Screenshaker_OnUIGameFeel_Prefix(ref Vector2 feelDirection)
        {
            float mult = VisualEffectsSettings.Multiplier;
            if (mult <= 0.005f)
            {
                return false;
            }

            feelDirection *= mult;
            return true;
        }

        [HarmonyPatch(typeof(Screenshaker), "ShakeInternal")]
        [HarmonyPrefix]
        public static bool Screenshaker_ShakeInternal_Prefix(ref Vector2 direction)
        {
            float mult = VisualEffectsSettings.Multiplier;
            if (mult <= 0.005f)
            {
                return false;
            }

            direction *= mult;
            return true;
        }

        [HarmonyPatch(typeof(ChomaticAberrationFeeler), "OnGameFeel")]
        [HarmonyPrefix]
        public static bool Aberration_OnGameFeel_Prefix(ref Vector2 feelDirection)
        {
            float mult = VisualEffectsSettings.Multiplier;
            if (mult <= 0.005f)
            {
                return false;
            }

            feelDirection *= mult;
            return true;
        }

        [HarmonyPatch(typeof(ChomaticAberrationFeeler), "OnUIGameFeel")]
        [HarmonyPrefix]
        public static bool Aberration_OnUIGameFeel_Prefix(ref Vector2 feelDirection)
        {
            float mult = VisualEffectsSettings.Multiplier;
            if (mult <= 0.005f)
            {
                return false;
            }

            feelDirection *= mult;
            return true;
        }

        /// <summary>
        /// DoShake takes no scalable argument, so it either runs in full or is skipped.
        /// </summary>
        [HarmonyPatch(typeof(AddShake), "DoShake")]
        [HarmonyPrefix]
        public static bool AddShake_DoShake_Prefix()
        {
            return VisualEffectsSettings.Multiplier > 0.005f;
        }

        /// <summary>
        /// Writes globalMultiplier before every Update, so the setting overrides any other value on
        /// that field; at 0 percent the Update is skipped entirely.
        /// </summary>
        [HarmonyPatch(typeof(ObjectShake), "Update")]
        [HarmonyPrefix]
        public static bool ObjectShake_Update_Prefix(ObjectShake __instance)
        {
            float mult = VisualEffectsSettings.Multiplier;
            if (__instance != null)
            {
                __instance.globalMultiplier = mult;
            }
            return mult > 0.005f;
        }

        /// <summary>
        /// At or below 0.01, which covers 0 and 1 percent, the call is always skipped. Below 0.99
        /// it runs with a chance of about the multiplier: at 40 percent, Random.value exceeds 0.4
        /// roughly 60 percent of the time, so about 40 percent of calls go through.
        /// </summary>
        [HarmonyPatch(typeof(GridVisualizer), "BulletCall")]
        [HarmonyPrefix]
        public static bool GridVisualizer_BulletCall_Prefix()
        {
            float mult = VisualEffectsSettings.Multiplier;
            if (mult <= 0.01f)
            {
                return false;
            }

            if (mult < 0.99f && Random.value > mult)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The threshold is 0.01 here, so 1 percent also suppresses hits; otherwise the damage
        /// passed to the particle effect is scaled, e.g. 20 becomes 10 at 50 percent.
        /// </summary>
        [HarmonyPatch(typeof(DynamicParticles), "PlayBulletHit")]
        [HarmonyPrefix]
        public static bool DynamicParticles_PlayBulletHit_Prefix(ref float damage)
        {
            float mult = VisualEffectsSettings.Multiplier;
            if (mult <= 0.01f)
            {
                return false;
            }

            damage *= mult;
            return true;
        }
    }
}
