/*
 * Defines a stackable card whose wall drilling is done by SuperDrillEffect, one component per
 * player kept on the player's GameObject. The first pick adds the component and each later pick
 * only raises its Stacks. Each removal lowers Stacks and destroys the component once it reaches
 * zero or below. The card's own gun gets no stats here, and the remaining overrides are display
 * data.
 */
using UnityEngine;
using ChaosRuPack.Effects;
using ChaosRuPack.Visuals;

namespace ChaosRuPack.Cards
{
    /// <summary>
    /// Stackable: bullets drill or ignore walls, with one shared component per player counting the
    /// copies.
    /// </summary>
    public class SuperDrillCard : UnboundLib.Cards.CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A player may hold this card more than once, and OnAddCard's else branch counts those
            // copies instead of adding a second component.
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            SuperDrillEffect eff = player.gameObject.GetComponent<SuperDrillEffect>();
            if (eff == null)
            {
                player.gameObject.AddComponent<SuperDrillEffect>();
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
            var eff = player.gameObject.GetComponent<SuperDrillEffect>();
            if (eff != null)
            {
                eff.Stacks--;
                if (eff.Stacks <= 0)
                {
                    // The test is <= 0 rather than == 0, so a count that is already at or below
                    // zero also ends the effect. Destroy is deferred to the end of the frame, and
                    // GetComponent still returns the component until then.
                    Destroy(eff);
                }
            }
        }

        protected override string GetTitle() => "Super Drill";
        /// <summary>
        /// The 12 s lifetime appears only in this text and GetStats; this class passes no lifetime
        /// to the effect.
        /// </summary>
        protected override string GetDescription() => "Пули сверлят стены насквозь и живут не меньше 12 сек.";
        protected override GameObject GetCardArt() => CardArtManager.GetVanillaCardArt("DRILL AMMO");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Wall Drilling", amount = "∞", simepleAmount = CardInfoStat.SimpleAmount.aHugeAmountOf },
                new CardInfoStat { positive = true, stat = "Жизнь пули", amount = "12s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        public override string GetModName() => "CR";
    }
}
