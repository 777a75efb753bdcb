/*
 * The card limits the magazine and manages the lifetime of the player's one
 * OneInTheChamberManager. The lethal-hit and reload-on-kill behaviour lives in that manager.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Sets the magazine to a single bullet and adds a OneInTheChamberManager, which makes any hit
    /// lethal and gives the bullet back on a kill.
    /// </summary>
    public class OneInTheChamber : CustomCard
    {
        protected override string GetTitle() => "One In The Chamber";
        protected override string GetDescription() => "One bullet, one hit, one kill. Don't miss";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        protected override GameObject GetCardArt() => null;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = false, stat = "Ammo", amount = "1",           simepleAmount = CardInfoStat.SimpleAmount.aLotLower },
            new CardInfoStat { positive = true,  stat = "Hits", amount = "kill",        simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true,  stat = "Kill", amount = "bullet back", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
        };

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The cap is assigned rather than multiplied, so it is 1 however many ammo changes
            // came before. Pick reloads the gun right after OnAddCard returns.
            gunAmmo.maxAmmo = 1;

            var manager = player.gameObject.GetComponent<OneInTheChamberManager>();
            // Reusing an existing manager keeps one per player. Init unsubscribes before it
            // subscribes, so calling it again for another copy does not double the shot handler.
            if (!manager) manager = player.gameObject.AddComponent<OneInTheChamberManager>();
            manager.Init(player);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var manager = player.gameObject.GetComponent<OneInTheChamberManager>();
            // The manager is shared, so removing any copy destroys it. Its OnDestroy unhooks the
            // shot handler and removes only the InstaDeath components it added.
            if (manager) Destroy(manager);
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
