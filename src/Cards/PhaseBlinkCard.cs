/*
 * Defines a stackable card whose blink and push are carried out by PhaseBlinkEffect, a component
 * kept once per player on the player's GameObject. OnAddCard creates that component on the first
 * pick and raises its Stacks on later picks. OnRemoveCard lowers Stacks and destroys the component
 * once the count reaches zero or below. The other overrides only supply what the card shows:
 * title, text, art, rarity, stat rows and theme.
 */
using UnityEngine;
using ChaosRuPack.Effects;
using ChaosRuPack.Visuals;

namespace ChaosRuPack.Cards
{
    /// <summary>
    /// Stackable: every copy lengthens the blink and widens the push, through one shared component
    /// per player.
    /// </summary>
    public class PhaseBlinkCard : UnboundLib.Cards.CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A player may hold this card more than once, and OnAddCard's else branch counts those
            // copies instead of adding a second component.
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            PhaseBlinkEffect eff = player.gameObject.GetComponent<PhaseBlinkEffect>();
            if (eff == null)
            {
                // Stacks is not set here, so the first copy counts as whatever value the component
                // starts with.
                player.gameObject.AddComponent<PhaseBlinkEffect>();
            }
            else
            {
                eff.Stacks++;
            }
        }

        /// <summary>
        /// One stack goes per removal, and the component is destroyed at zero.
        /// </summary>
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var eff = player.gameObject.GetComponent<PhaseBlinkEffect>();
            if (eff != null)
            {
                eff.Stacks--;
                if (eff.Stacks <= 0)
                {
                    // For a component that starts at one, two picks give 2, one removal leaves 1
                    // and keeps it, and the next gives 0 and lands here. Destroy takes effect at
                    // the end of the frame, so until then GetComponent still finds the component.
                    Destroy(eff);
                }
            }
        }

        protected override string GetTitle() => "Phase Blink";
        /// <summary>
        /// These distances are text only, and nothing in this class sets a distance or force.
        /// </summary>
        protected override string GetDescription() => "Блок мгновенно переносит вас на 4.2 м по направлению прицела и отбрасывает врагов рядом с точкой появления";
        protected override GameObject GetCardArt() => CardArtManager.GetVanillaCardArt("TELEPORT", "Shockwave");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Blink Distance", amount = "4.2m", simepleAmount = CardInfoStat.SimpleAmount.Some },
                new CardInfoStat { positive = true, stat = "Knockback", amount = "6m", simepleAmount = CardInfoStat.SimpleAmount.aLotOf }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        public override string GetModName() => "CR";
    }
}
