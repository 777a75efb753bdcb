/*
 * Defines an uncommon card with a DefensiveBlue theme whose effect lives in a
 * FortifiedBlockRuntime component on the player. Adding the card creates that component if needed
 * and hands it the block, the character data and the health handler; removing the card asks the
 * same component to drop a stack. It does not override SetupCard.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Each copy adds a stack to the player's single FortifiedBlockRuntime: one more second of block
    /// and one more second of cooldown.
    /// </summary>
    public class MaximumDefence : CustomCard
    {
        protected override string GetTitle() => "Maximum Defence";
        protected override string GetDescription() => "Hold the shield longer, wait longer for the next one";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
        protected override GameObject GetCardArt() => null;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true,  stat = "Block duration", amount = "+1s", simepleAmount = CardInfoStat.SimpleAmount.Some },
            new CardInfoStat { positive = false, stat = "Block cooldown", amount = "+1s", simepleAmount = CardInfoStat.SimpleAmount.Some },
        };

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Get-or-add keeps a single runtime per player object, so each copy picked adds a
            // stack to the same component instead of making another.
            var r = player.gameObject.GetComponent<FortifiedBlockRuntime>();
            if (!r) r = player.gameObject.AddComponent<FortifiedBlockRuntime>();
            r.AddStack(block, data, health);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var r = player.gameObject.GetComponent<FortifiedBlockRuntime>();
            // If the player has no runtime, the removal does nothing.
            if (r) r.RemoveStack();
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
