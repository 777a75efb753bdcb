/*
 * Defines a rare card with a DestructiveRed theme that, in SetupCard, triples gun knockback,
 * multiplies damage by 1.3 and multiplies attackSpeed by 1.5. Three stat lines describe it, two
 * positive and one negative, and no art is returned.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Knockback x3, damage x1.3, attack speed -50%.
    /// </summary>
    public class GroundSlamEarthDestroyer : CustomCard
    {
        protected override string GetTitle() => "Ground Slam Earth Destroyer";
        protected override string GetDescription() => "Hit so hard the ground gives up.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true,  stat = "Knockback",    amount = "+200%", simepleAmount = CardInfoStat.SimpleAmount.aLot },
            new CardInfoStat { positive = true,  stat = "Damage",       amount = "+30%",  simepleAmount = CardInfoStat.SimpleAmount.Some },
            new CardInfoStat { positive = false, stat = "Attack speed", amount = "-50%",  simepleAmount = CardInfoStat.SimpleAmount.Lower },
        };

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // For example, knockback 2 becomes 6, damage 20 becomes 26, and attackSpeed 0.4
            // becomes 0.6.
            gun.knockback *= 3f;
            gun.damage *= 1.3f;
            gun.attackSpeed *= 1.5f;
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
