/*
 * Defines a common card with a FirepowerYellow theme that, in SetupCard, adds three reflects to
 * the gun and scales its damage by 0.85. It shows the matching stat lines and has no art.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Three more bounces, damage x0.85.
    /// </summary>
    public class BounceBall : CustomCard
    {
        protected override string GetTitle() => "Bounce Ball";
        protected override string GetDescription() => "Boing boing boing.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true,  stat = "Bounces", amount = "+3",   simepleAmount = CardInfoStat.SimpleAmount.Some },
            new CardInfoStat { positive = false, stat = "Damage",  amount = "-15%", simepleAmount = CardInfoStat.SimpleAmount.lower },
        };

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // reflects is added to rather than multiplied, so 0 becomes 3; damage 20 becomes 17.
            gun.reflects += 3;
            gun.damage *= 0.85f;
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
