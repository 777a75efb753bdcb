/*
 * Defines an uncommon card with a DestructiveRed theme that, in SetupCard, raises gun damage by
 * half and multiplies attackSpeed by 1.25. GetStats gives the lines shown, and no art is returned.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Damage x1.5, attack speed -25%.
    /// </summary>
    public class Fireball : CustomCard
    {
        protected override string GetTitle() => "Fireball";
        protected override string GetDescription() => "Feel the burn.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true,  stat = "Damage",       amount = "+50%", simepleAmount = CardInfoStat.SimpleAmount.aLotOf },
            new CardInfoStat { positive = false, stat = "Attack speed", amount = "-25%", simepleAmount = CardInfoStat.SimpleAmount.lower },
        };

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // For example, damage 20 becomes 30 and attackSpeed 0.4 becomes 0.5.
            gun.damage *= 1.5f;
            gun.attackSpeed *= 1.25f;
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
