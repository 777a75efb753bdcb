// Stand-in for the game's cards: CardInfo with its stats, rarity and theme, CardChoice's list of the
// cards on offer, and ApplyCardStats, which picks a card for a player: the card template's gun
// damage, attack speed, knockback and projectile speed multiply the player's, its reflects and
// lifesteal add, the card's OnAddCard runs, and the gun starts the next round full. Removing a card
// runs its OnRemoveCard.
using System.Collections.Generic;
using UnboundLib.Cards;
using UnityEngine;

public class CardInfo : MonoBehaviour
{
    public enum Rarity { Common, Uncommon, Rare }

    public string cardName;
    public string cardDestription;
    public Rarity rarity;
    public CardThemeColor.CardThemeColorType colorTheme;
    public CardInfoStat[] cardStats;
    public GameObject cardArt;
}

public class CardInfoStat
{
    public enum SimpleAmount { notAssigned, aLittleBitOf, Some, aLotOf, aLot, lower, Lower, aLotLower }

    public bool positive;
    public string stat;
    public string amount;
    public SimpleAmount simepleAmount;
}

public class CardThemeColor
{
    public enum CardThemeColorType { DestructiveRed, FirepowerYellow, DefensiveBlue, TechWhite, EvilPurple, MagicPink }
}

public class CardChoice : MonoBehaviour
{
    public static CardChoice instance;
    public List<CardInfo> cards = new List<CardInfo>();

    private void Awake() { instance = this; }
}

public class ApplyCardStats : MonoBehaviour
{
    public void Pick(Player player)
    {
        var data = player.data;
        var gun = data.weaponHandler.gun;
        var ammo = gun.GetComponent<GunAmmo>();
        var template = GetComponent<Gun>();
        var stats = GetComponent<CharacterStatModifiers>();
        gun.damage *= template.damage;
        gun.attackSpeed *= template.attackSpeed;
        gun.knockback *= template.knockback;
        gun.projectielSimulatonSpeed *= template.projectielSimulatonSpeed;
        gun.reflects += template.reflects;
        data.stats.lifeSteal += stats.lifeSteal;
        data.currentCards.Add(GetComponent<CardInfo>());
        GetComponent<CustomCard>().OnAddCard(player, gun, ammo, data, data.healthHandler, player.GetComponent<Gravity>(), data.block, data.stats);
        ammo.ReloadAmmo();
    }

    public void Remove(Player player)
    {
        var data = player.data;
        var gun = data.weaponHandler.gun;
        data.currentCards.Remove(GetComponent<CardInfo>());
        GetComponent<CustomCard>().OnRemoveCard(player, gun, gun.GetComponent<GunAmmo>(), data, data.healthHandler, player.GetComponent<Gravity>(), data.block, data.stats);
    }
}
