using UnboundLib.Cards;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Each copy adds its own ShieldbreakOwner, which doubles every opponent's block cooldown;
    /// removing a copy destroys one owner and so takes back its stacks.
    /// </summary>
    public class Shieldbreak : CustomCard
    {
        protected override string GetTitle() => "Shieldbreak";
        protected override string GetDescription() => "Their shields take twice as long to come back";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        protected override GameObject GetCardArt() => null;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "Opponents", amount = "Block cooldown x2", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
        };

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var owner = player.gameObject.AddComponent<ShieldbreakOwner>();
            owner.Attach(player);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The owner's OnDestroy detaches it from the opponents.
            var owner = player.gameObject.GetComponent<ShieldbreakOwner>();
            if (owner) Destroy(owner);
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
