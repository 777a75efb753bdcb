/*
 * Defines a rare card with a DestructiveRed theme whose whole effect is in SetupCard: gun damage
 * is multiplied by 3 and attackSpeed by 2.5. GetStats supplies the lines shown on the card, and no
 * art object is returned.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Damage x3, attack speed -60%.
    /// </summary>
    public class AtomicBomb : CustomCard
    {
        protected override string GetTitle() => "Atomic Bomb";
        protected override string GetDescription() => "Slow to load, hard to forget.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true,  stat = "Damage",       amount = "+200%", simepleAmount = CardInfoStat.SimpleAmount.aLot },
            new CardInfoStat { positive = false, stat = "Attack speed", amount = "-60%",  simepleAmount = CardInfoStat.SimpleAmount.aLotLower },
        };

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            gun.damage *= 3f;
            // For example, attackSpeed 0.4 becomes 1.0 here, and damage 10 became 30 on the line
            // above.
            gun.attackSpeed *= 2.5f;
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
