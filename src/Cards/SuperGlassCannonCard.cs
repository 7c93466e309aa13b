/*
 * Defines a single-copy card that triples gun damage through the card's own stats and pins health
 * at 1 through SuperGlassCannonEffect. OnAddCard adds that component only if the player lacks one,
 * so a repeated add leaves one component. OnRemoveCard destroys the component outright and keeps
 * no count of copies.
 */
using UnityEngine;
using ChaosRuPack.Effects;
using ChaosRuPack.Visuals;

namespace ChaosRuPack.Cards
{
    /// <summary>
    /// One copy only: triple damage, with health held at 1 by an effect component that lives as
    /// long as the card.
    /// </summary>
    public class SuperGlassCannonCard : UnboundLib.Cards.CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A multiplier of 3 is what the card shows as +200%: the base 100% plus 200%.
            gun.damage = 3f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player.gameObject.GetComponent<SuperGlassCannonEffect>() == null)
            {
                player.gameObject.AddComponent<SuperGlassCannonEffect>();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // With no count kept, a single removal ends the health lock even if OnAddCard ran
            // twice.
            var eff = player.gameObject.GetComponent<SuperGlassCannonEffect>();
            if (eff != null)
            {
                Destroy(eff);
            }
        }

        protected override string GetTitle() => "Super Glass Cannon";
        /// <summary>
        /// The text and stat rows are written by hand and are not read from gun.damage.
        /// </summary>
        protected override string GetDescription() => "Тройной урон, но ваше здоровье навсегда равно 1";
        protected override GameObject GetCardArt() => CardArtManager.GetVanillaCardArt("GLASS CANNON");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "DMG", amount = "+200%", simepleAmount = CardInfoStat.SimpleAmount.aHugeAmountOf },
                new CardInfoStat { positive = false, stat = "Max HP Lock", amount = "1 HP", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "CR";
    }
}
