/*
 * Makes each hit leave a mine. Every copy of the card first ensures the sweeper exists, then
 * appends one entry to the gun's spawn list that points at the object MineFactory returns.
 * Removing a copy deletes a single matching entry and leaves the rest.
 */
using System.Collections.Generic;
using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Each copy adds one mine-laying hit effect to the gun's spawn list; removing a copy takes one
    /// such entry out again.
    /// </summary>
    public class Mines : CustomCard
    {
        protected override string GetTitle() => "Mines";
        protected override string GetDescription() => "Every hit leaves a little surprise behind. Watch your step";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        protected override GameObject GetCardArt() => null;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "On hit", amount = "Leaves a mine", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
        };

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            AbcMineSweeper.Ensure();
            // Arrays have a fixed size, so the spawn list is copied, extended and written back as
            // a new array. A null array starts an empty list.
            var list = gun.objectsToSpawn != null
                ? new List<ObjectsToSpawn>(gun.objectsToSpawn)
                : new List<ObjectsToSpawn>();
            list.Add(new ObjectsToSpawn { AddToProjectile = MineFactory.GetOrCreateRayHitEffectPrefab() });
            gun.objectsToSpawn = list.ToArray();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var list = gun.objectsToSpawn != null
                ? new List<ObjectsToSpawn>(gun.objectsToSpawn)
                : new List<ObjectsToSpawn>();
            // Only the first mine entry goes, so the other copies keep theirs.
            var prefab = MineFactory.GetOrCreateRayHitEffectPrefab();
            // Entries match by reference to the object GetOrCreateRayHitEffectPrefab returns. With
            // no match the index is -1, and the list is written back with the same entries.
            int index = list.FindIndex(o => o.AddToProjectile == prefab);
            if (index >= 0) list.RemoveAt(index);
            gun.objectsToSpawn = list.ToArray();
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
