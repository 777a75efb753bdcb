/*
 * Defines a common card that, when taken, multiplies the holder's gun damage by 2.25 and movement
 * speed by 0.7, each copy compounding on the last.
 */
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaRa
{
    public class Artillery : CustomCard
    {
        protected override string GetTitle()
        {
            return "Artillery";
        }

        protected override string GetDescription()
        {
            return "Who does'nt love a good artillery.";
        }

        protected override GameObject GetCardArt()
        {
            // Loads the embedded PNG into a placeholder texture that LoadImage resizes and shows
            // it at twice its pixel size; a missing resource logs an error and returns an empty
            // object.
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            using (var stream = assembly.GetManifestResourceStream("Pelsalia_Norrirel_cards.Resources.Artilleryart.png"))
            {
                if (stream == null)
                {
                    Debug.LogError("[Artilleryart] Resource not found!");
                    return new GameObject("Artilleryart_missing");
                }

                var bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);

                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                texture.LoadImage(bytes);
                var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1);

                var artObject = new GameObject("Artilleryart");
                var image = artObject.AddComponent<Image>();
                image.sprite = sprite;
                image.preserveAspect = true;
                var rt = artObject.GetComponent<RectTransform>();
                rt.sizeDelta = new Vector2(texture.width * 2f, texture.height * 2f);

                artObject.hideFlags = HideFlags.HideAndDontSave;
                return artObject;
            }
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DefensiveBlue;
        }

        protected override CardInfoStat[] GetStats()
        {
            // Only text for the card face: +125% and -30% correspond to the 2.25 and 0.7 factors
            // in OnAddCard.
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive        = true,
                    stat            = "Damage",
                    amount          = "+125%",
                    simepleAmount   = CardInfoStat.SimpleAmount.aLotOf
                },
                new CardInfoStat
                {
                    positive        = false,
                    stat            = "Move Speed",
                    amount          = "-30%",
                    simepleAmount   = CardInfoStat.SimpleAmount.lower
                }
            };
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Changes the player's own gun and stat modifiers directly, so two copies give 2.25² ≈
            // 5.06 times the damage and 0.49 times the move speed.
            gun.damage = gun.damage * 2.25f;
            characterStats.movementSpeed = characterStats.movementSpeed * 0.7f;
        }
        public override string GetModName() => "Pelsalia Norrirel Cards";
    }
}
