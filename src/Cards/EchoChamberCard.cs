/*
 * Defines a stackable rare card that adds ammo and reload time and keeps one EchoChamberEffect
 * component per player, counting copies in its Stacks field. OnAddCard creates the component on
 * the first pickup and increments Stacks afterwards. OnRemoveCard decrements Stacks and destroys
 * the component when none remain, which relies on adds and removes arriving in pairs.
 */
using UnityEngine;
using ChaosRuPack.Effects;
using ChaosRuPack.Visuals;

namespace ChaosRuPack.Cards
{
    public class EchoChamberCard : UnboundLib.Cards.CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Duplicates are allowed, so the effect counts copies instead of being attached once.
            cardInfo.allowMultiple = true;
            // Ammo is an integer addition matching "+2". reloadTimeAdd 0.25 matches the "+0.25s"
            // penalty line.
            gun.ammo = 2;
            gun.reloadTimeAdd = 0.25f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EchoChamberEffect eff = player.gameObject.GetComponent<EchoChamberEffect>();
            if (eff == null)
            {
                // Only the first copy creates the component; its starting Stacks value comes from
                // EchoChamberEffect itself.
                player.gameObject.AddComponent<EchoChamberEffect>();
            }
            else
            {
                // Each additional copy shares the same component and raises its count by one.
                eff.Stacks++;
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var eff = player.gameObject.GetComponent<EchoChamberEffect>();
            if (eff != null)
            {
                eff.Stacks--;
                // Once the count drops to zero or below, the component is destroyed at the end of
                // the frame. A new pickup would then recreate it from scratch.
                if (eff.Stacks <= 0)
                {
                    Destroy(eff);
                }
            }
        }

        protected override string GetTitle() => "Echo Chamber";
        protected override string GetDescription() => "Спустя 0.25 сек. после каждого выстрела вылетает призрачная копия пули с 50% урона";
        protected override GameObject GetCardArt() => CardArtManager.GetVanillaCardArt("ECHO", "BURST");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Echo Shot DMG", amount = "50%", simepleAmount = CardInfoStat.SimpleAmount.Some },
                new CardInfoStat { positive = true, stat = "AMMO", amount = "+2", simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf },
                new CardInfoStat { positive = false, stat = "Reload time", amount = "+0.25s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
        public override string GetModName() => "CR";
    }
}
