/*
 * Defines a card that changes only gun stats. SetupCard writes three bounces and the per-bounce
 * damage and speed multipliers onto the card's template gun, so there is no component to add or
 * remove, and OnAddCard and OnRemoveCard stay empty. The remaining overrides only provide what the
 * card shows.
 */
using UnityEngine;
using ChaosRuPack.Visuals;

namespace ChaosRuPack.Cards
{
    /// <summary>
    /// No effect component: the extra bounces and the per-bounce bonus are the card's own gun
    /// stats, which the game applies on pick and takes back on removal.
    /// </summary>
    public class RicochetSurgeCard : UnboundLib.Cards.CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Three bounces at these rates take a 100-damage bullet to 100 × 1.25 × 1.25 × 1.25 ≈
            // 195 damage, and its speed to about 1.52 times the start (1.15³).
            gun.reflects = 3;
            // Each bounce multiplies the bullet's damage and speed.
            gun.dmgMOnBounce = 1.25f;
            gun.speedMOnBounce = 1.15f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override string GetTitle() => "Ricochet Surge";
        /// <summary>
        /// The 3, 25% and 15% in this text are written by hand and are not read from the gun fields
        /// set in SetupCard.
        /// </summary>
        protected override string GetDescription() => "Пули отскакивают ещё 3 раза, и каждый отскок повышает их урон на 25% и скорость на 15%";
        protected override GameObject GetCardArt() => CardArtManager.GetVanillaCardArt("RICCOCHET", "TRICKSTER");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Bounces", amount = "+3", simepleAmount = CardInfoStat.SimpleAmount.Some },
                new CardInfoStat { positive = true, stat = "Bounce DMG & Speed", amount = "+25%", simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override string GetModName() => "CR";
    }
}
