/*
 * Defines a common card with an EvilPurple theme that, in SetupCard, multiplies gun knockback by
 * 2.5 and damage by 0.75. The stat lines come from GetStats, and no art is returned.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Knockback x2.5, damage x0.75.
    /// </summary>
    public class FartAttack : CustomCard
    {
        protected override string GetTitle() => "Fart Attack";
        protected override string GetDescription() => "Clear the room, one blast at a time.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true,  stat = "Knockback", amount = "+150%", simepleAmount = CardInfoStat.SimpleAmount.aLotOf },
            new CardInfoStat { positive = false, stat = "Damage",    amount = "-25%",  simepleAmount = CardInfoStat.SimpleAmount.lower },
        };

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // For example, knockback 2 becomes 5 and damage 20 becomes 15; the +150% label is the
            // same factor of 2.5.
            gun.knockback *= 2.5f;
            gun.damage *= 0.75f;
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
