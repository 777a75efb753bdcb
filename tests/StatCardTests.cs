/*
 * Tests run scripted Game commands and check how picked cards change gun and player stats, and
 * which way a hit moves its target. The theory picks one card twice, so each multiplier is squared
 * while reflects add; the fact compares a Fisherman shooter with a plain shooter.
 */
using Xunit;

public class StatCardTests
{
    /// <summary>Two copies of each card, picked through the start: its multipliers compound.</summary>
    [Theory]
    [InlineData("Speed Demon", 0.85f, 1f, 1f, 1f, 0, 1.5f, 100f)]
    [InlineData("Fart Attack", 0.75f, 1f, 2.5f, 1f, 0, 1f, 100f)]
    [InlineData("Bounce Ball", 0.85f, 1f, 1f, 1f, 3, 1f, 100f)]
    [InlineData("Big Chungus", 1f, 1f, 1f, 1f, 0, 0.75f, 200f)]
    [InlineData("One For All", 1.2f, 1f, 1f, 1f, 0, 1.2f, 120f)]
    [InlineData("Fireball", 1.5f, 1.25f, 1f, 1f, 0, 1f, 100f)]
    [InlineData("Atomic Bomb", 3f, 2.5f, 1f, 1f, 0, 1f, 100f)]
    [InlineData("Ground Slam Earth Destroyer", 1.3f, 1.5f, 3f, 1f, 0, 1f, 100f)]
    [InlineData("Magnetic Hoverbombs", 1.6f, 1f, 1f, 0.4f, 0, 1f, 100f)]
    [InlineData("Fisherman", 0.8f, 1f, -1f, 1f, 0, 1f, 100f)]
    public void EachCopyChangesThePlayersStats(string title, float damage, float attackSpeed, float knockback, float projectileSpeed, int reflects, float moveSpeed, float maxHealth)
    {
        // Damage lands before the picks, so the last assert checks that health keeps its fraction
        // as max health changes.
        var game = new Game("spawn 0 0", "damage 0 50", "pick 0 " + title, "pick 0 " + title);
        var gun = game.GunOf(0);
        var data = game.P(0).data;
        Assert.Equal(damage * damage, gun.damage, 4);
        Assert.Equal(attackSpeed * attackSpeed, gun.attackSpeed, 4);
        Assert.Equal(knockback * knockback, gun.knockback, 4);
        Assert.Equal(projectileSpeed * projectileSpeed, gun.projectielSimulatonSpeed, 4);
        // Reflects add per copy, so Bounce Ball's 3 becomes 6.
        Assert.Equal(2 * reflects, gun.reflects);
        Assert.Equal(moveSpeed * moveSpeed, data.stats.movementSpeed, 4);
        // Big Chungus: 100 × 2 × 2 gives 400 max health, and health 200.
        Assert.Equal(100f * (maxHealth / 100f) * (maxHealth / 100f), data.maxHealth, 3);
        Assert.Equal(data.maxHealth / 2f, data.health, 3);
    }

    [Fact]
    public void AFishermanHitPullsItsTargetWhereAPlainHitPushes()
    {
        // Only player 2 picks Fisherman; the targets start at x 6, right of their shooters.
        var game = new Game("spawn 0 0", "spawn 6 0", "spawn 0 10", "spawn 6 10", "pick 2 Fisherman", "shoot 0 1", "shoot 2 3", "wait 0.3");
        Assert.True(game.P(1).transform.position.x > 6f);
        Assert.True(game.P(3).transform.position.x < 6f);
    }
}
