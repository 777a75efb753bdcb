/*
 * Defines an uncommon card that adds 0.75 to the player's lifeSteal stat and logs the new value,
 * with its art read from an embedded PNG. Taking the card adds a stack to a single VampireRuntime
 * per player, handing it the player's block and health handler. Removing the card takes a stack
 * away.
 */
using System.Reflection;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaRa
{
    public class Vampire : CustomCard
    {
        protected override string GetTitle() => "Vampire";
        protected override string GetDescription() => "Just a quick suck - no garlic flavor please";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;

        protected override GameObject GetCardArt()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The name must match the embedded resource exactly, or the placeholder object below
            // is returned.
            var resourceName = "Pelsalia_Boomboom_cards.Resources.Vampireart.png";

            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    Debug.LogError("[Vampireart] Resource not found!");
                    return new GameObject("Vampireart_missing");
                }

                var bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);

                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                // LoadImage replaces the 2x2 placeholder size with the decoded image size.
                ImageConversion.LoadImage(texture, bytes);

                // The sprite uses one pixel per unit with its pivot in the centre.
                var sprite = Sprite.Create(texture,
                    new Rect(0f, 0f, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f), 1f);

                var artObject = new GameObject("Vampireart");
                var image = artObject.AddComponent<Image>();
                image.sprite = sprite;
                image.preserveAspect = true;
                // The UI rect is twice the image size, for example 300x400 for a 150x200 PNG.
                artObject.GetComponent<RectTransform>().sizeDelta = new Vector2(texture.width * 2f, texture.height * 2f);
                // HideAndDontSave keeps the art out of the hierarchy and alive across scene
                // unloads.
                artObject.hideFlags = HideFlags.HideAndDontSave;

                return artObject;
            }
        }

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true,  stat = "Lifesteal",        amount = "+75%", simepleAmount = CardInfoStat.SimpleAmount.Some },
            new CardInfoStat { positive = false, stat = "Block cooldown",   amount = "+30%", simepleAmount = CardInfoStat.SimpleAmount.Some },
            new CardInfoStat { positive = true,  stat = "On block",         amount = "Vampire suck", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
        };

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers stats, Block block)
        {
            // The bonus is additive, so two copies give +1.5 on top of the base value.
            stats.lifeSteal += 0.75f;
            Debug.Log($"[Vampire] Applied +75% lifesteal, new value: {stats.lifeSteal}");
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo ammo, CharacterData data,
                                     HealthHandler health, Gravity gravity, Block block,
                                     CharacterStatModifiers stats)
        {
            // Create and initialize runtime
            var r = player.gameObject.GetComponent<VampireRuntime>();
            // There is one runtime per player; further copies reuse it and add a stack.
            if (!r) r = player.gameObject.AddComponent<VampireRuntime>();
            // Each stack call also hands over the block and health handler passed to OnAddCard.
            r.AddStack(player, block, health);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo ammo, CharacterData data,
                                        HealthHandler health, Gravity gravity, Block block,
                                        CharacterStatModifiers stats)
        {
            // A missing player or runtime makes removal a no-op.
            var r = player ? player.gameObject.GetComponent<VampireRuntime>() : null;
            if (r) r.RemoveStack();
        }

        /// <summary>
        /// Returns the same mod name string as Uppercut.
        /// </summary>
        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
