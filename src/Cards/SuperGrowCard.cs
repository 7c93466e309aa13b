/*
 * Defines a stackable card whose bullet growth comes from SuperGrowEffect, a single component per
 * player on the player's GameObject that counts copies in Stacks. Picks and removals only move
 * that count. The component is added on the first pick and destroyed once the count drops to zero
 * or below. Nothing here sets gun stats, and the other overrides feed the card's display.
 */
using UnityEngine;
using ChaosRuPack.Effects;
using ChaosRuPack.Visuals;

namespace ChaosRuPack.Cards
{
    /// <summary>
    /// Stackable: bullets grow faster with each copy, through one shared component per player.
    /// </summary>
    public class SuperGrowCard : UnboundLib.Cards.CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // This flag allows repeat picks of the card by one player, which is what lets Stacks
            // rise above its starting value.
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            SuperGrowEffect eff = player.gameObject.GetComponent<SuperGrowEffect>();
            if (eff == null)
            {
                // Stacks is not set here, so a fresh component begins at whatever value its own
                // code gives it.
                player.gameObject.AddComponent<SuperGrowEffect>();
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
            var eff = player.gameObject.GetComponent<SuperGrowEffect>();
            if (eff != null)
            {
                eff.Stacks--;
                if (eff.Stacks <= 0)
                {
                    // Destroy takes effect at the end of the frame, so a GetComponent call later
                    // in the same frame still returns this component.
                    Destroy(eff);
                }
            }
        }

        protected override string GetTitle() => "Super Grow";
        /// <summary>
        /// The 14% and 18% per metre appear only in this text and GetStats; this class passes no
        /// growth rate to the effect.
        /// </summary>
        protected override string GetDescription() => "Пули растут в полёте: каждый метр добавляет им 14% размера и 18% урона";
        protected override GameObject GetCardArt() => CardArtManager.GetVanillaCardArt("GROW", "BIG BULLET");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Bullet Growth", amount = "+14%/m", simepleAmount = CardInfoStat.SimpleAmount.aLotOf },
                new CardInfoStat { positive = true, stat = "DMG", amount = "+18%/m", simepleAmount = CardInfoStat.SimpleAmount.aHugeAmountOf }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
        public override string GetModName() => "CR";
    }
}
