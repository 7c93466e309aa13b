/*
 * Defines a stackable card whose charged, merged beam is produced by UltraLaserEffect, a single
 * component per player on the player's GameObject. The first pick adds that component, and later
 * picks raise its Stacks. Each removal lowers Stacks until the component is destroyed at zero or
 * below. The card sets no gun stats of its own, and its remaining overrides give the shown title,
 * text, art, rarity, three stat rows and theme.
 */
using UnityEngine;
using ChaosRuPack.Effects;
using ChaosRuPack.Visuals;

namespace ChaosRuPack.Cards
{
    /// <summary>
    /// Stackable: shots charge into one merged beam, with one shared component per player; each
    /// extra copy adds beam damage.
    /// </summary>
    public class UltraLaserCard : UnboundLib.Cards.CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // This flag permits several copies per player, which is how Stacks, and with it the
            // per-stack damage named in GetStats, can grow.
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            UltraLaserEffect eff = player.gameObject.GetComponent<UltraLaserEffect>();
            if (eff == null)
            {
                player.gameObject.AddComponent<UltraLaserEffect>();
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
            var eff = player.gameObject.GetComponent<UltraLaserEffect>();
            if (eff != null)
            {
                eff.Stacks--;
                if (eff.Stacks <= 0)
                {
                    // Because Destroy is deferred to the end of the frame, a GetComponent call
                    // later in the same frame still returns this component.
                    Destroy(eff);
                }
            }
        }

        protected override string GetTitle() => "Ultra Laser";
        /// <summary>
        /// The 1.55 s charge, the third of the magazine and the +35% per stack appear only here and
        /// in GetStats; nothing in this class passes them to the effect.
        /// </summary>
        protected override string GetDescription() => "Выстрел выпускает треть магазина зарядами, которые через 1.55 сек. сливаются в один луч: он ранит и отбрасывает врагов и взрывается о стены";
        protected override GameObject GetCardArt() => CardArtManager.GetVanillaCardArt("SUPERNOVA", "OVERPOWERED");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "DMG", amount = "+35%/стак", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "AMMO", amount = "1/3 за залп", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Заряд луча", amount = "1.55s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
        public override string GetModName() => "CR";
    }
}
