/*
 * Defines an uncommon card that raises damage, scales attackSpeed and removes knockback, with its
 * art read from an embedded PNG. Taking the card adds a stack to a single UppercutRuntime per
 * player, which launches hit players upward. Removing the card takes a stack away.
 */
using System.IO;
using System.Reflection;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaRa
{
    public class Uppercut : CustomCard
    {
        protected override string GetTitle() => "Uppercut";
        protected override string GetDescription() => "Send 'em flying baby";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true,  stat = "Damage",       amount = "+20%", simepleAmount = CardInfoStat.SimpleAmount.Some },
            new CardInfoStat { positive = false, stat = "Attack speed", amount = "-30%", simepleAmount = CardInfoStat.SimpleAmount.Some },
            new CardInfoStat { positive = true,  stat = "On hit",       amount = "Uppercut launch", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
        };

        // Art loading from embedded resource
        protected override GameObject GetCardArt()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Embedded resource names are the default namespace followed by folder and file joined
            // with dots. A mismatch gives a null stream and the placeholder object below.
            var resourceName = "Pelsalia_Boomboom_cards.Resources.Uppercutart.png";

            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    Debug.LogError("[Uppercut] Resource not found!");
                    return new GameObject("Uppercutart_missing");
                }

                var bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);

                // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded
                // image.
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                ImageConversion.LoadImage(texture, bytes);

                // With 1 pixel per unit and the full texture as its rect, the sprite is as many
                // units wide as the image has pixels.
                var sprite = Sprite.Create(texture,
                    new Rect(0f, 0f, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f), 1f);

                var artObject = new GameObject("Uppercutart");
                var image = artObject.AddComponent<Image>();
                image.sprite = sprite;
                image.preserveAspect = true;
                // Sizes the UI rect at twice the image, for example 256x256 for a 128x128 PNG.
                artObject.GetComponent<RectTransform>().sizeDelta = new Vector2(texture.width * 2f, texture.height * 2f);
                // HideAndDontSave keeps the object out of the hierarchy and alive across scene
                // loads.
                artObject.hideFlags = HideFlags.HideAndDontSave;

                return artObject;
            }
        }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers stats, Block block)
        {
            // For example, base damage 55 becomes 66.
            gun.damage *= 1.2f;
            gun.attackSpeed *= 1.3f;
            // With knockback at zero, bullets push nothing themselves; the launch comes from
            // UppercutHitEffect.
            gun.knockback = 0f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            var r = player.gameObject.GetComponent<UppercutRuntime>();
            // Reuses the player's existing runtime, so further copies raise its stack count
            // instead of adding components.
            if (!r) r = player.gameObject.AddComponent<UppercutRuntime>();
            r.AddStack(player);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            var r = player ? player.gameObject.GetComponent<UppercutRuntime>() : null;
            // Nothing happens if the player or its runtime is gone.
            if (r) r.RemoveStack();
        }

        public override string GetModName() => "Pelsalia Boomboom Cards";
    }
}
