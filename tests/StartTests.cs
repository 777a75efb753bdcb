/*
 * Checks what loading the plugins leaves behind: the startup log, the registered cards in order,
 * the Harmony postfix on HealthHandler.TakeDamage, the printed card list, and how bad commands are
 * reported.
 */
using System.Linq;
using HarmonyLib;
using Xunit;

public class StartTests
{
    [Fact]
    public void LoadingThePluginsRegistersTheCardsAndPatchesTakeDamage()
    {
        var game = new Game();
        Assert.Contains("[Info   :Pelsalia Boomboom Cards] Pelsalia Boomboom Cards v1.0.3 loaded at", game.Output);
        Assert.Contains("[Plugin] Resource: Pelsalia_Boomboom_cards.Sound.TimestopSnd.wav", game.Output);
        var titles = CardChoice.instance.cards.Select(c => c.cardName).ToArray();
        // All 24 titles, in exactly this order.
        Assert.Equal(new[] { "Artillery", "Speed Demon", "Fart Attack", "Bounce Ball", "Time Stop", "Mines", "Shieldbreak", "Big Chungus",
            "One For All", "Anticipation", "Swift Reflexes", "Fireball", "AllForOne", "Prison break", "More bullets", "Atomic Bomb",
            "World Twister", "Maximum Defence", "Ground Slam Earth Destroyer", "Uppercut", "Magnetic Hoverbombs", "Vampire",
            "One In The Chamber", "Fisherman" }, titles);
        var patches = Harmony.GetPatchInfo(typeof(HealthHandler).GetMethod("TakeDamage"));
        // The postfix is found by its Harmony owner id, which differs from the logged plugin name.
        Assert.Contains(patches.Postfixes, p => p.owner == "Pelsalia Boom Boom cards");
    }

    [Fact]
    public void TheCardListShowsEachCardWithItsArt()
    {
        var lines = new Game().Run("cards").Split('\n');
        // Each row reads title | rarity | colour theme | description | stats | art name and size,
        // or art: none.
        Assert.Contains("Artillery | Common | DefensiveBlue | Who does'nt love a good artillery. | + Damage +125%, - Move Speed -30% | art: Artilleryart 64x64", lines.Select(l => l.TrimEnd()));
        Assert.Contains(lines, l => l.StartsWith("Vampire | Uncommon | MagicPink |") && l.Contains("+ Lifesteal +75%") && l.TrimEnd().EndsWith("art: Vampireart 64x64"));
        Assert.Contains(lines, l => l.StartsWith("Fisherman | Uncommon | TechWhite |") && l.Contains("+ Knockback pulls in, - Damage -20%") && l.TrimEnd().EndsWith("art: none"));
        // One row with an art field per registered card, 24 in all.
        Assert.Equal(24, lines.Count(l => l.Contains(" | art: ")));
    }

    [Fact]
    public void ABadCommandPrintsOneErrorAndTheRunGoesOn()
    {
        // Each bad line prints one error and the run continues: spawn 0 0 still creates player 0,
        // which show 0 then reports at full health.
        var output = new Game().Run("fly 0", "spawn 0 0", "pick 0 No Such Card", "pick 7 Artillery", "spawn 1 x", "show 0");
        Assert.Contains("error: unknown command 'fly'", output);
        Assert.Contains("error: no card titled 'No Such Card'", output);
        Assert.Contains("error: no player 7", output);
        Assert.Contains("error: not a number: x", output);
        Assert.Contains("player 0: health 100/100", output);
    }
}
