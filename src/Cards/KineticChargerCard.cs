/*
 * Defines a stackable common card that raises movement speed and keeps one KineticChargerEffect
 * component per player, counting copies in its Stacks field. The first pickup adds the component
 * and later pickups increment Stacks. Removal decrements the count and destroys the component when
 * it reaches zero, so the count stays correct only while adds and removes are paired.
 */
using UnityEngine;
using ChaosRuPack.Effects;
using ChaosRuPack.Visuals;

namespace ChaosRuPack.Cards
{
    public class KineticChargerCard : UnboundLib.Cards.CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Duplicates are allowed, hence the stack counter instead of a one-time attach.
            cardInfo.allowMultiple = true;
            // Movement speed multiplier matching the "+15%" stat line.
            statModifiers.movementSpeed = 1.15f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            KineticChargerEffect eff = player.gameObject.GetComponent<KineticChargerEffect>();
            if (eff == null)
            {
                // A new component keeps the initial Stacks value defined by KineticChargerEffect;
                // nothing is incremented on this path.
                player.gameObject.AddComponent<KineticChargerEffect>();
            }
            else
            {
                // Each extra copy raises the count on the one shared component.
                eff.Stacks++;
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var eff = player.gameObject.GetComponent<KineticChargerEffect>();
            if (eff != null)
            {
                eff.Stacks--;
                // At zero or below the component is destroyed at the end of the frame, and a later
                // pickup starts a fresh one.
                if (eff.Stacks <= 0)
                {
                    Destroy(eff);
                }
            }
        }

        protected override string GetTitle() => "Kinetic Charger";
        protected override string GetDescription() => "Пока вы бежите или находитесь в воздухе, пушка накапливает заряд к следующему выстрелу";
        protected override GameObject GetCardArt() => CardArtManager.GetVanillaCardArt("CHASE", "SHIELD CHARGE");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Max Charge Bonus", amount = "+60%", simepleAmount = CardInfoStat.SimpleAmount.aLotOf },
                new CardInfoStat { positive = true, stat = "Movement speed", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override string GetModName() => "CR";
    }
}
