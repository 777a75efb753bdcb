/*
 * Defines an uncommon card with a FirepowerYellow theme that, in SetupCard, cuts the gun's
 * projectile simulation speed to 0.4 of its value and multiplies damage by 1.6. GetStats supplies
 * the two lines shown, and no art is returned.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Damage x1.6, projectile speed -60%.
    /// </summary>
    public class MagneticHoverbombs : CustomCard
    {
        protected override string GetTitle() => "Magnetic Hoverbombs";
        protected override string GetDescription() => "They take their time, but they get there.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true,  stat = "Damage",           amount = "+60%", simepleAmount = CardInfoStat.SimpleAmount.aLotOf },
            new CardInfoStat { positive = false, stat = "Projectile speed", amount = "-60%", simepleAmount = CardInfoStat.SimpleAmount.aLotLower },
        };

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // For example, a projectielSimulatonSpeed of 1 becomes 0.4, and damage 20 becomes 32.
            gun.projectielSimulatonSpeed *= 0.4f;
            gun.damage *= 1.6f;
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
