/*
 * Raises damage, max health, current health and movement speed by the same factor when the card is
 * picked. ApplyCardStats.Pick calls OnAddCard after its own template multiplications, so these
 * factors apply on top of those.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Each copy multiplies damage, max health (health keeps its fraction) and movement speed by 1.2, in OnAddCard.
    /// </summary>
    public class OneForAll : CustomCard
    {
        protected override string GetTitle() => "One For All";
        protected override string GetDescription() => "A little better at everything.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true,  stat = "Damage",     amount = "+20%", simepleAmount = CardInfoStat.SimpleAmount.Some },
            new CardInfoStat { positive = true,  stat = "HP",         amount = "+20%", simepleAmount = CardInfoStat.SimpleAmount.Some },
            new CardInfoStat { positive = true,  stat = "Move Speed", amount = "+20%", simepleAmount = CardInfoStat.SimpleAmount.Some },
        };

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Copies compound rather than add: two copies give 1.2 × 1.2 = 1.44, which is +44% and
            // not +40%.
            gun.damage *= 1.2f;
            data.maxHealth *= 1.2f;
            // Scaling current health along with max keeps the ratio, so 50 of 100 becomes 60 of
            // 120.
            data.health *= 1.2f;
            characterStats.movementSpeed *= 1.2f;
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
