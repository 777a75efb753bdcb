/*
 * Defines an uncommon card with a DefensiveBlue theme. It has no SetupCard; instead it edits the
 * player's own character values each time it is added. GetStats gives the lines shown, and no art
 * is returned.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Each copy doubles max health (health keeps its fraction) and multiplies movement speed by 0.75, in OnAddCard.
    /// </summary>
    public class BigChungus : CustomCard
    {
        protected override string GetTitle() => "Big Chungus";
        protected override string GetDescription() => "Big, round and hard to take down.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true,  stat = "HP",         amount = "+100%", simepleAmount = CardInfoStat.SimpleAmount.aLot },
            new CardInfoStat { positive = false, stat = "Move Speed", amount = "-25%",  simepleAmount = CardInfoStat.SimpleAmount.lower },
        };

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Health and max health both double, so 60/100 becomes 120/200. Speed is multiplied
            // once per copy, so two copies leave 0.5625 of the starting speed.
            data.maxHealth *= 2f;
            data.health *= 2f;
            characterStats.movementSpeed *= 0.75f;
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
