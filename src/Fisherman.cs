/*
 * Defines an uncommon card with a TechWhite theme that, in SetupCard, flips the sign of gun
 * knockback and scales damage by 0.8. Its knockback stat line shows text rather than a number, and
 * no art is returned.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Reverses knockback so a hit pulls the target toward the shooter, damage x0.8.
    /// </summary>
    public class Fisherman : CustomCard
    {
        protected override string GetTitle() => "Fisherman";
        protected override string GetDescription() => "Reel 'em in.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true,  stat = "Knockback", amount = "pulls in", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = false, stat = "Damage",    amount = "-20%",     simepleAmount = CardInfoStat.SimpleAmount.lower },
        };

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // For example, knockback 2 becomes -2, a knockback of 0 stays 0, and damage 20 becomes
            // 16.
            gun.knockback *= -1f;
            gun.damage *= 0.8f;
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
