/*
 * Starts the mod under BepInEx. Awake stores the singleton and applies every Harmony patch in this
 * assembly. Unity calls Start after Awake, so the patches are already active when Start prepares
 * the Cyrillic fallback font, loads card art, registers the settings menu, attaches the UI
 * localization component and builds each custom card through Unbound's CustomCard.BuildCard.
 */
using System;
using BepInEx;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Cards;
using ChaosRuPack.Cards;
using ChaosRuPack.Localization;
using ChaosRuPack.Patches;
using ChaosRuPack.Visuals;
using UnityEngine;

namespace ChaosRuPack
{
    [BepInDependency("com.willis.rounds.unbound")]
    [BepInDependency("pykess.rounds.plugins.moddingutils")]
    [BepInPlugin("com.modauthor.rounds.russianchaoscards", "ROUNDS Russian & Chaos Cards", "1.0.3")]
    [BepInProcess("Rounds.exe")]
    public class ChaosRuPackPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// ModId is also the Harmony owner id, and it repeats the BepInPlugin GUID literal above,
        /// so the two must change together.
        /// </summary>
        public const string ModId = "com.modauthor.rounds.russianchaoscards";
        public const string ModName = "ROUNDS Russian & Chaos Cards";
        public const string Version = "1.0.3";
        public const string ModInitials = "CR";

        /// <summary>
        /// Set in Awake, and null until BepInEx has created the plugin component.
        /// </summary>
        public static ChaosRuPackPlugin Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            // PatchAll scans this assembly for Harmony patch classes and applies them under the
            // ModId owner.
            new Harmony(ModId).PatchAll();
            Logger.LogInfo($"[{ModName}] v{Version} Harmony patches applied (Full Russian Card Localization active).");
        }

        private void Start()
        {
            // Initialize Cyrillic font fallback immediately on startup
            CyrillicFontManager.GetOrCreateFallbackFont();

            // Load custom card art sprites/textures from CardArt folder
            CardArtManager.LoadCustomArtFolder();

            // Register in Unbound Settings (ESC) menu with boolean config toggles
            VisualEffectsSettings.RegisterUnboundSettingsMenu();

            // Run localization on UI corrections after card intro completes
            gameObject.AddComponent<UILocalizationBehaviour>();

            // Register chaotic bounce/teleport cards
            CustomCard.BuildCard<RicochetSurgeCard>();
            CustomCard.BuildCard<PhaseBlinkCard>();
            CustomCard.BuildCard<GravityTetherCard>();
            
            CustomCard.BuildCard<BerserkersGambitCard>();
            CustomCard.BuildCard<KineticChargerCard>();
            CustomCard.BuildCard<EchoChamberCard>();
            CustomCard.BuildCard<BackstabAnomalyCard>();
            
            // Register exotic epic cards
            CustomCard.BuildCard<SuperGrowCard>();
            CustomCard.BuildCard<SuperDrillCard>();
            CustomCard.BuildCard<SuperGlassCannonCard>();
            CustomCard.BuildCard<SuperWindUpCard>();
            CustomCard.BuildCard<UltraLaserCard>();
            CustomCard.BuildCard<AntiLaserCard>();

            // The card count in this message is literal text, so it must be updated by hand
            // whenever a BuildCard call is added or removed.
            Logger.LogInfo($"[{ModName}] Registered 13 custom cards with tag [{ModInitials}].");
        }
    }
}
