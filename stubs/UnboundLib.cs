// Stand-in for UnboundLib: CustomCard, whose BuildCard makes the card object (CardInfo filled from
// the card's getters, a template Gun, CharacterStatModifiers and Block with neutral values, the
// card's SetupCard) and lists it with the game, and the GetOrAddComponent extension.
using UnityEngine;

namespace UnboundLib
{
    public static class ExtensionMethods
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            var c = gameObject.GetComponent<T>();
            return c != null ? c : gameObject.AddComponent<T>();
        }
    }
}

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        protected abstract string GetTitle();
        protected abstract string GetDescription();
        protected abstract GameObject GetCardArt();
        protected abstract CardInfo.Rarity GetRarity();
        protected abstract CardThemeColor.CardThemeColorType GetTheme();
        protected abstract CardInfoStat[] GetStats();
        public virtual string GetModName() { return "Modded"; }

        public virtual void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { }
        public virtual void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public virtual void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        public static void BuildCard<T>() where T : CustomCard
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            var info = go.AddComponent<CardInfo>();
            var gun = go.AddComponent<Gun>();
            var stats = go.AddComponent<CharacterStatModifiers>();
            var block = go.AddComponent<Block>();
            var apply = go.AddComponent<ApplyCardStats>();
            CustomCard card = go.AddComponent<T>();
            info.cardName = card.GetTitle();
            info.cardDestription = card.GetDescription();
            info.rarity = card.GetRarity();
            info.colorTheme = card.GetTheme();
            info.cardStats = card.GetStats();
            info.cardArt = card.GetCardArt();
            card.SetupCard(info, gun, apply, stats, block);
            CardChoice.instance.cards.Add(info);
        }
    }
}
