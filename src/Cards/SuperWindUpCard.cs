/*
 * Defines a stackable card whose fire-rate spin-up is run by SuperWindUpEffect, one component per
 * player on the player's GameObject. OnAddCard and OnRemoveCard only create, count and destroy
 * that component through its Stacks field. The card itself changes no gun stats. Everything else
 * supplies the card's title, text, art, rarity, single stat row and theme.
 */
using UnityEngine;
using ChaosRuPack.Effects;
using ChaosRuPack.Visuals;

namespace ChaosRuPack.Cards
{
    /// <summary>
    /// Stackable: each copy speeds up the spun-up cooldown, through one shared component per
    /// player.
    /// </summary>
    public class SuperWindUpCard : UnboundLib.Cards.CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // This flag allows a player a second copy, which is the only way Stacks can grow past
            // its starting value.
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // A repeat pick raises Stacks rather than adding a duplicate component.
            SuperWindUpEffect eff = player.gameObject.GetComponent<SuperWindUpEffect>();
            if (eff == null)
            {
                player.gameObject.AddComponent<SuperWindUpEffect>();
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
            var eff = player.gameObject.GetComponent<SuperWindUpEffect>();
            if (eff != null)
            {
                eff.Stacks--;
                if (eff.Stacks <= 0)
                {
                    // For a component starting at one, three picks give 3, and removals take it to
                    // 2, 1 and then 0, which destroys it here. Destroy takes effect at the end of
                    // the frame.
                    Destroy(eff);
                }
            }
        }

        protected override string GetTitle() => "Super Wind Up";
        /// <summary>
        /// The +280% cap and the 4.5 s decay are text only; this class gives the effect neither
        /// value.
        /// </summary>
        protected override string GetDescription() => "Каждый выстрел раскручивает пушку: до +280% скорострельности, разгон спадает примерно за 4.5 сек.";
        protected override GameObject GetCardArt() => CardArtManager.GetVanillaCardArt("WIND UP");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Spin-Up Fire Rate", amount = "до +280%", simepleAmount = CardInfoStat.SimpleAmount.aHugeAmountOf }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override string GetModName() => "CR";
    }
}
