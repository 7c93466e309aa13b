/*
 * Defines a stackable uncommon card that trades health for life steal and keeps one
 * BerserkersGambitEffect component per player, tracking copies through its Stacks counter. The
 * first pickup adds the component and each further pickup increments the counter. Removing a copy
 * decrements it and destroys the component when it reaches zero, so the count stays correct only
 * while every add is matched by one remove.
 */
using UnityEngine;
using ChaosRuPack.Effects;
using ChaosRuPack.Visuals;

namespace ChaosRuPack.Cards
{
    public class BerserkersGambitCard : UnboundLib.Cards.CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Allows duplicates, which is what makes the Stacks bookkeeping below necessary.
            cardInfo.allowMultiple = true;
            // Health multiplier 0.8 matches the "-20%" HP line, and life steal 0.15 matches the
            // "+15%" line.
            statModifiers.health = 0.8f;
            statModifiers.lifeSteal = 0.15f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            BerserkersGambitEffect eff = player.gameObject.GetComponent<BerserkersGambitEffect>();
            if (eff == null)
            {
                // First copy: the component is created here with its own initial Stacks value,
                // which is not touched on this path.
                player.gameObject.AddComponent<BerserkersGambitEffect>();
            }
            else
            {
                // Later copies reuse the existing component and only raise the count.
                eff.Stacks++;
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var eff = player.gameObject.GetComponent<BerserkersGambitEffect>();
            if (eff != null)
            {
                eff.Stacks--;
                // Zero or below means no copies are left. The component is then removed at the end
                // of the frame, and a later pickup would create a new one.
                if (eff.Stacks <= 0)
                {
                    Destroy(eff);
                }
            }
        }

        protected override string GetTitle() => "Berserker's Gambit";
        protected override string GetDescription() => "Чем меньше у вас здоровья, тем выше скорострельность, урон и скорость бега (до +100% на лоу-HP)";
        protected override GameObject GetCardArt() => CardArtManager.GetVanillaCardArt("TASTE OF BLOOD", "BRAWLER");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Low HP Bonus", amount = "до +100%", simepleAmount = CardInfoStat.SimpleAmount.aHugeAmountOf },
                new CardInfoStat { positive = true, stat = "Life steal", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf },
                new CardInfoStat { positive = false, stat = "HP", amount = "-20%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "CR";
    }
}
