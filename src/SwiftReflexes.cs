/*
 * The card only manages the lifetime of a SwiftReflexesWatcher on the player object. It creates or
 * reuses the watcher on pick and destroys it on removal. The UnboundLib import supplies
 * GetOrAddComponent.
 */
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Puts a SwiftReflexesWatcher on the player, which blocks when the player jumps. Copies share
    /// the one watcher.
    /// </summary>
    public class SwiftReflexes : CustomCard
    {
        protected override string GetTitle() => "Swift Reflexes";
        protected override string GetDescription() => "Leave the ground and your shield is already up";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
        protected override GameObject GetCardArt() => null;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "On jump", amount = "Block", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
        };

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // On a second pick, GetOrAddComponent returns the existing watcher, so Initialize runs
            // again on the same instance instead of adding another watcher.
            var watcher = player.gameObject.GetOrAddComponent<SwiftReflexesWatcher>();
            watcher.Initialize(player);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var watcher = player.gameObject.GetComponent<SwiftReflexesWatcher>();
            // Because copies share one watcher, removing any copy destroys it. The check skips
            // removal when no watcher is present.
            if (watcher) Destroy(watcher);
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
