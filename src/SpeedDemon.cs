/*
 * This is a pure stat card with no components or events. Its only effect is two multiplications in
 * OnAddCard, which Pick runs after applying the card template's gun multipliers.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Each copy multiplies movement speed by 1.5 and damage by 0.85, in OnAddCard.
    /// </summary>
    public class SpeedDemon : CustomCard
    {
        protected override string GetTitle() => "Speed Demon";
        protected override string GetDescription() => "Too fast to hit hard.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true,  stat = "Move Speed", amount = "+50%", simepleAmount = CardInfoStat.SimpleAmount.aLotOf },
            new CardInfoStat { positive = false, stat = "Damage",     amount = "-15%", simepleAmount = CardInfoStat.SimpleAmount.lower },
        };

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Factors compound per copy: two copies give 1.5 × 1.5 = 2.25 speed and 0.85 × 0.85 ≈
            // 0.72 damage, so damage falls about 28%.
            characterStats.movementSpeed *= 1.5f;
            gun.damage *= 0.85f;
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
