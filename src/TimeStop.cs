/*
 * Routes each pick and removal to one TimeStopRuntime per player. The runtime is created on the
 * first pick and only looked up afterwards; it owns the stack count and the block subscription.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Each copy adds a stack to the player's single TimeStopRuntime, which freezes every opponent
    /// for two seconds per stack after a block.
    /// </summary>
    public class TimeStop : CustomCard
    {
        protected override string GetTitle() => "Time Stop";
        protected override string GetDescription() => "Block, and the whole world holds its breath";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        protected override GameObject GetCardArt() => null;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "On block", amount = "Time stop 2s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
        };

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var r = player.gameObject.GetComponent<TimeStopRuntime>();
            if (!r) r = player.gameObject.AddComponent<TimeStopRuntime>();
            // AddStack hooks the passed Block only while the runtime has none, so the first pick's
            // block is the one that triggers time stops. Three stacks freeze opponents for 2 × 3 =
            // 6 seconds.
            r.AddStack(player, block);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var r = player.gameObject.GetComponent<TimeStopRuntime>();
            // When the last stack goes, the runtime is destroyed and its OnDestroy unhooks
            // BlockAction. For example, two picks followed by two removals leave no runtime.
            if (r) r.RemoveStack();
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
