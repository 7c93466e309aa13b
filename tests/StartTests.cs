/*
 * Checks that once the test host has started the plugin, exactly the thirteen custom cards exist
 * in the listed order, the card pool holds fifteen entries and one localization behaviour object
 * exists. It also checks that the Harmony prefixes and postfixes owned by the mod are on the game
 * methods they patch.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ChaosRuPack.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_builds_the_13_cards_and_the_patches_are_in_place()
        {
            Assert.NotNull(Host.Plugin);
            // Assert.Equal compares the two arrays element by element, so the order in which the
            // cards are found must match the listed order too.
            string[] titles = Object.FindObjectsOfType<UnboundLib.Cards.CustomCard>().Select(c => c.GetComponent<CardInfo>().cardName).ToArray();
            Assert.Equal(new[]
            {
                "Ricochet Surge", "Phase Blink", "Gravity Tether", "Berserker's Gambit", "Kinetic Charger", "Echo Chamber", "Backstab Anomaly",
                "Super Grow", "Super Drill", "Super Glass Cannon", "Super Wind Up", "Ultra Laser", "Anti Laser"
            }, titles);
            Assert.Equal(15, CardChoice.instance.cards.Length);
            Assert.Single(Object.FindObjectsOfType<ChaosRuPack.Patches.UILocalizationBehaviour>());

            HarmonyLib.Patches attack = Harmony.GetPatchInfo(AccessTools.Method(typeof(Gun), "Attack"));
            Assert.Contains(ChaosRuPackPlugin.ModId, attack.Prefixes.Select(p => p.owner));
            HarmonyLib.Patches draw = Harmony.GetPatchInfo(AccessTools.Method(typeof(CardInfoDisplayer), "DrawCard"));
            // Exactly one prefix and one postfix on DrawCard shows that the patch was applied
            // once, not twice.
            Assert.Single(draw.Prefixes);
            Assert.Single(draw.Postfixes);
            // Patch methods with several [HarmonyPatch] targets patch each one, as under BepInEx.
            Assert.Contains(ChaosRuPackPlugin.ModId, Harmony.GetPatchInfo(AccessTools.Method(typeof(PointVisualizer), "HalfOrange")).Postfixes.Select(p => p.owner));
            Assert.Contains(ChaosRuPackPlugin.ModId, Harmony.GetPatchInfo(AccessTools.Method(typeof(DevConsole), "Send")).Prefixes.Select(p => p.owner));
        }
    }
}
