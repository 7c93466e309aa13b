/*
 * Defines a stackable rare card that raises damage, lengthens reload and keeps one
 * GravityTetherEffect component per player, counting copies in its Stacks field. OnAddCard creates
 * the component for the first copy and increments Stacks for each later one. OnRemoveCard
 * decrements Stacks and destroys the component once the count reaches zero, so every add needs
 * exactly one matching remove.
 */
using UnityEngine;
using ChaosRuPack.Effects;
using ChaosRuPack.Visuals;

namespace ChaosRuPack.Cards
{
    public class GravityTetherCard : UnboundLib.Cards.CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Duplicates are permitted, which is why copies are counted on the effect component.
            cardInfo.allowMultiple = true;
            // Damage multiplier 1.15 matches "+15%". The additive 0.25 reload time matches the
            // "+0.25s" penalty line.
            gun.damage = 1.15f;
            gun.reloadTimeAdd = 0.25f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            GravityTetherEffect eff = player.gameObject.GetComponent<GravityTetherEffect>();
            if (eff == null)
            {
                // The first pickup attaches the component and leaves its Stacks at whatever
                // GravityTetherEffect initializes.
                player.gameObject.AddComponent<GravityTetherEffect>();
            }
            else
            {
                // Further pickups reuse the single component per player and only raise the count.
                eff.Stacks++;
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var eff = player.gameObject.GetComponent<GravityTetherEffect>();
            if (eff != null)
            {
                eff.Stacks--;
                // The <= test also handles a count that was already zero. Destroy is deferred to
                // the end of the frame.
                if (eff.Stacks <= 0)
                {
                    Destroy(eff);
                }
            }
        }

        protected override string GetTitle() => "Gravity Tether";
        protected override string GetDescription() => "Попадание пулей накладывает на врага грави-привязь на 2.5 сек., притягивая его к земле и замедляя";
        protected override GameObject GetCardArt() => CardArtManager.GetVanillaCardArt("Implode", "SUPERNOVA");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Gravity Pull", amount = "2.5s", simepleAmount = CardInfoStat.SimpleAmount.aLotOf },
                new CardInfoStat { positive = true, stat = "DMG", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf },
                new CardInfoStat { positive = false, stat = "Reload time", amount = "+0.25s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
        public override string GetModName() => "CR";
    }
}
