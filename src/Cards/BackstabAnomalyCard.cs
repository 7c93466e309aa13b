/*
 * Defines a stackable rare card that raises gun damage and keeps one BackstabAnomalyEffect
 * component per player, counting copies in its Stacks field. OnAddCard creates the component for
 * the first copy and increments Stacks for later ones. OnRemoveCard decrements Stacks and destroys
 * the component once no copies remain, so each add must be matched by one remove.
 */
using UnityEngine;
using ChaosRuPack.Effects;
using ChaosRuPack.Visuals;

namespace ChaosRuPack.Cards
{
    public class BackstabAnomalyCard : UnboundLib.Cards.CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Lets the same card be picked repeatedly, which is why the effect counts stacks
            // instead of being attached once.
            cardInfo.allowMultiple = true;
            // Damage multiplier matching the "+25%" DMG stat line.
            gun.damage = 1.25f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            BackstabAnomalyEffect eff = player.gameObject.GetComponent<BackstabAnomalyEffect>();
            if (eff == null)
            {
                // A fresh component keeps whatever Stacks value BackstabAnomalyEffect starts with;
                // it is not incremented here.
                player.gameObject.AddComponent<BackstabAnomalyEffect>();
            }
            else
            {
                eff.Stacks++;
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var eff = player.gameObject.GetComponent<BackstabAnomalyEffect>();
            if (eff != null)
            {
                eff.Stacks--;
                // The <= test also catches a count that was already zero or below. Destroy takes
                // effect at the end of the frame, not at this line.
                if (eff.Stacks <= 0)
                {
                    Destroy(eff);
                }
            }
        }

        protected override string GetTitle() => "Backstab Anomaly";
        protected override string GetDescription() => "Каждая выпущенная пуля с шансом 2% мгновенно появляется прямо за спиной врага и бьёт в него с повышенным уроном";
        protected override GameObject GetCardArt() => CardArtManager.GetVanillaCardArt("SNEAKY", "TELEPORT");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Backstab Chance", amount = "2%", simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf },
                new CardInfoStat { positive = true, stat = "DMG", amount = "+25%", simepleAmount = CardInfoStat.SimpleAmount.Some }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string GetModName() => "CR";
    }
}
