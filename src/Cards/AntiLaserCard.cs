/*
 * Defines an uncommon card that raises health and movement speed when picked up, and calls
 * UltraLaserEffect.ConfiscateAllUltraLasers once, at the moment it is added. SetupCard supplies
 * the stat multipliers and OnAddCard triggers the confiscation. The other overrides only describe
 * the card's title, text, art, rarity, stat lines and theme.
 */
using UnityEngine;
using ChaosRuPack.Effects;
using ChaosRuPack.Visuals;

namespace ChaosRuPack.Cards
{
    public class AntiLaserCard : UnboundLib.Cards.CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // These are multipliers matching the "+25%" and "+15%" stat lines in GetStats. Unlike
            // the other cards in this pack, allowMultiple is not set here.
            statModifiers.health = 1.25f;
            statModifiers.movementSpeed = 1.15f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // This is a static call with no player argument, so which players it affects is
            // decided inside UltraLaserEffect, not by this card's owner.
            UltraLaserEffect.ConfiscateAllUltraLasers();
        }

        /// <summary>
        /// Left empty, so losing this card undoes neither the confiscation nor anything else.
        /// </summary>
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override string GetTitle() => "Anti Laser";
        protected override string GetDescription() => "Немедленно забирает способность «Ультра-Лазер» у ВСЕХ игроков в матче, возвращая им обычную стрельбу.";
        protected override GameObject GetCardArt() => CardArtManager.GetVanillaCardArt("EMP", "SILENCE");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Ультра-Лазер у всех", amount = "Отключён", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Здоровье", amount = "+25%", simepleAmount = CardInfoStat.SimpleAmount.Some },
                new CardInfoStat { positive = true, stat = "Скорость бега", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override string GetModName() => "CR";
    }
}
