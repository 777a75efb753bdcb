/*
 * Defines the World Twister card's text, rarity, theme, stats and art, and counts how many copies
 * each player holds. Picking the card installs the Harmony patches once and raises the
 * TwisterOwner counter on the picker. Removing it lowers the counter and deletes the component at
 * zero. The damage patch reads that counter from the attacker to size the upside-down effect on
 * the victim.
 */
using System;
using System.IO;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnboundLib.Cards;

namespace TeldaRa
{
    public class WorldTwister : CustomCard
    {
        protected override string GetTitle()
        {
            return "World Twister";
        }

        protected override string GetDescription()
        {
            return "Maybe its time to look at the world from a different perspective. LIKE UPSIDE DOWN!";
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }

        /// <summary>
        /// If the embedded PNG is absent, an empty placeholder object is returned so card creation
        /// still goes on.
        /// </summary>
        protected override GameObject GetCardArt()
        {
            using (var stream = System.Reflection.Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("Pelsalia_Norrirel_cards.Resources.WorldTwisterart.png"))
            {
                if (stream == null)
                {
                    Debug.LogError("[WorldTwisterart] Resource not found!");
                    return new GameObject("WorldTwisterart_missing");
                }

                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);

                // The 2×2 size is only a start; LoadImage resizes the texture to the decoded
                // image.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                ImageConversion.LoadImage(texture, bytes);

                Sprite sprite = Sprite.Create(
                    texture,
                    new Rect(0.0f, 0.0f, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f),
                    1.0f
                );

                GameObject obj = new GameObject("WorldTwisterart");

                // IMPORTANT: Use UI Image component for CardArt preview
                var image = obj.AddComponent<UnityEngine.UI.Image>();
                image.sprite = sprite;
                image.preserveAspect = true;

                // Set some reasonable size
                obj.GetComponent<RectTransform>().sizeDelta = new Vector2(texture.width * 2.5f, texture.height * 2.5f);

                // Keeps this art object out of the hierarchy and unsaved, and stops it being
                // destroyed when a new scene loads.
                obj.hideFlags = HideFlags.HideAndDontSave;

                return obj;
            }
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "On Hit", amount = "Target cam 180° (refresh timer)" },
                new CardInfoStat { positive = true, stat = "Duration", amount = "+3s per copy" }
            };
        }

        public override void OnAddCard(
            Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            // Returns at once after the first successful install, so every pick can call it.
            WorldTwisterPatches.EnsurePatched();

            // One counter per player, shared by all copies of the card.
            var twister = player.gameObject.GetComponent<TwisterOwner>();
            if (!twister)
            {
                twister = player.gameObject.AddComponent<TwisterOwner>();
            }
            twister.stack += 1;
        }

        public override void OnRemoveCard(
            Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            var twister = player.gameObject.GetComponent<TwisterOwner>();
            if (twister != null)
            {
                // Clamped so extra removals leave zero instead of a negative count.
                twister.stack = Mathf.Max(0, twister.stack - 1);
                if (twister.stack == 0)
                {
                    UnityEngine.Object.Destroy(twister);
                }
            }
        }

        public override string GetModName() => "Pelsalia Norrirel Cards";
    }

    /// <summary>
    /// Holds the card stack on the attacker.
    /// </summary>
    public class TwisterOwner : MonoBehaviour
    {
        /// <summary>
        /// Post_TakeDamage ignores owners at zero and gives 3 s of flip per copy.
        /// </summary>
        public int stack;
    }
}
