/*
 * Checks the mine, block, time stop, one-bullet and camera-flip cards by scripting players through
 * Game and reading health, block state, ammo, named live objects and the camera's z angle. Time is
 * stepped with wait commands, so each assertion sits just before or just after a delay the card is
 * expected to keep.
 */
using UnityEngine;
using Xunit;

public class PartCardTests
{
    [Fact]
    public void AMineLeftOnTheWallBlowsUpUnderAPlayerWhoWalksOntoIt()
    {
        // The shot at point (5, 0) leaves a mine whose alpha must change within 0.1 s; player 1
        // walking onto it sets it off for 38.5 damage while the owner takes none.
        var game = new Game("spawn 0 0", "spawn 10 0", "pick 0 Mines", "shoot 0 5 0", "wait 0.3");
        var mine = game.Find("ABB_Mine").GetComponent<SpriteRenderer>();
        float alpha = mine.color.a;
        game.Run("wait 0.1");
        Assert.NotEqual(alpha, mine.color.a);
        game.Run("move 1 5 0", "wait 0.05");
        Assert.Equal(0, game.Count("ABB_Mine"));
        Assert.Equal(1, game.Count("ABB_MineExplosion"));
        Assert.Equal(100f - 38.5f, game.P(1).data.health, 3);
        Assert.Equal(100f, game.P(0).data.health);
    }

    [Fact]
    public void AMineArmsAfterItsDelayAndHitsLessWithDistance()
    {
        var game = new Game("spawn 0 0", "spawn 5 0", "pick 0 Mines", "shoot 0 5 0");
        while (game.Count("ABB_Mine") == 0) game.Run("wait 0.0167");
        game.Run("wait 0.0167");
        Assert.Equal(100f, game.P(1).data.health);
        game.Run("wait 0.1");
        Assert.Equal(100f - 38.5f, game.P(1).data.health, 3);

        // A second mine at (5, 0): player 1 ends 0.5 away, player 2 is 2 away and player 3 is 3.5
        // away. Damage falls linearly from full to 0.6 over 2.75 units, so 0.5 gives 1 − 0.4 ×
        // 0.182 ≈ 0.927 (about 35.7), 2 gives ≈ 0.709 (about 27.3), and 3.5 is past the radius.
        game.Run("shoot 0 5 0", "move 1 20 0", "wait 0.5", "spawn 7 0", "spawn 8.5 0", "move 1 5.5 0", "wait 0.05");
        Assert.Equal(100f - 38.5f - 38.5f * Mathf.Lerp(1f, 0.6f, 0.5f / 2.75f), game.P(1).data.health, 3);
        Assert.Equal(100f - 38.5f * Mathf.Lerp(1f, 0.6f, 2f / 2.75f), game.P(2).data.health, 3);
        Assert.Equal(100f, game.P(3).data.health);
    }

    [Fact]
    public void MinesAreSweptWhenTheBattleEndsOrTheSceneChanges()
    {
        var game = new Game("spawn 0 0", "pick 0 Mines", "shoot 0 5 0", "wait 0.3", "battle on", "wait 0.1");
        Assert.Equal(1, game.Count("ABB_Mine"));
        // Ending the battle removes a lying mine, and so does a scene change below.
        game.Run("battle off", "wait 0.05");
        Assert.Equal(0, game.Count("ABB_Mine"));
        game.Run("shoot 0 5 0", "wait 0.3", "wait 0.5");
        Assert.Equal(1, game.Count("ABB_Mine"));
        game.Run("scene", "wait 0.05");
        Assert.Equal(0, game.Count("ABB_Mine"));
    }

    [Fact]
    public void ShieldbreakDoublesOpponentsBlockCooldownPerCopyAndRemovalTakesItBack()
    {
        var game = new Game("spawn 0 0", "spawn 5 0", "spawn 9 0", "pick 0 Shieldbreak", "pick 0 Shieldbreak");
        // Each copy doubles opponents' cooldown multiplier, 2 × 2 = 4, so player 2's cooldown is
        // base 4 × 4 = 16; each removal halves it back.
        Assert.Equal(1f, game.P(0).data.block.cdMultiplier);
        Assert.Equal(4f, game.P(1).data.block.cdMultiplier);
        Assert.Equal(16f, game.P(2).data.block.Cooldown());
        game.Run("remove 0 Shieldbreak");
        Assert.Equal(2f, game.P(1).data.block.cdMultiplier);
        game.Run("remove 0 Shieldbreak");
        Assert.Equal(1f, game.P(2).data.block.cdMultiplier);
    }

    [Fact]
    public void SwiftReflexesBlocksOnAJumpOnly()
    {
        // Walking must not use the block; only the jump does.
        var game = new Game("spawn 0 0", "pick 0 Swift Reflexes", "wait 0.2", "move 0 3 0", "wait 0.2");
        var block = game.P(0).data.block;
        Assert.False(block.IsOnCD());
        game.Run("jump 0", "wait 0.05");
        Assert.True(block.IsBlocking());
        Assert.True(block.IsOnCD());
    }

    [Fact]
    public void MaximumDefenceHoldsTheBlockASecondLongerAndAddsASecondOfCooldown()
    {
        var game = new Game("spawn 0 0", "pick 0 Maximum Defence", "wait 0.1");
        // Cooldown 5 = base 4 + 1; the block still stops damage 1.2 s in, but a hit at 1.8 s goes
        // through.
        Assert.Equal(5f, game.P(0).data.block.Cooldown(), 4);
        game.Run("block 0", "wait 1.2", "damage 0 10");
        Assert.Equal(100f, game.P(0).data.health);
        game.Run("wait 0.6", "damage 0 10");
        Assert.Equal(90f, game.P(0).data.health);
        game.Run("remove 0 Maximum Defence");
        Assert.Equal(4f, game.P(0).data.block.Cooldown(), 4);
    }

    [Fact]
    public void TimeStopChargesOnABlockThenFreezesOpponentsTwoSecondsPerCopy()
    {
        // Player 1 jumps first so it is airborne when frozen. The block starts a 0.25 s sound and
        // 220 charge bits, which give way after about 1 s to an explosion and a shockwave.
        var game = new Game("spawn 0 0", "spawn 5 0", "pick 0 Time Stop", "pick 0 Time Stop", "jump 1", "block 0");
        var sound = game.Find("TimeStop_CustomBoom").GetComponent<AudioSource>();
        Assert.True(sound.isPlaying);
        Assert.Equal(0.25f, sound.clip.length, 4);
        Assert.Equal(220, game.Count("TS_ChargeBit"));
        game.Run("wait 1.02");
        Assert.Equal(0, game.Count("TS_ChargeBit"));
        Assert.Equal(1, game.Count("TimeStop_BigExplosion_Gritty"));
        Assert.Equal(1, game.Count("TimeStop_ShockwavePS"));
        var frozen = game.P(1);
        Assert.Equal(Vector2.zero, frozen.GetComponent<Rigidbody2D>().velocity);
        Assert.Contains("parts on: Collider2D; off: GeneralInput PlayerMovement PlayerJump WeaponHandler Block", game.Run("show 1"));
        Assert.True(game.P(0).data.input.enabled);
        // Two copies freeze for 2 × 2 = 4 s: still frozen 3.8 s later, free 0.3 s after that.
        game.Run("wait 3.8");
        Assert.False(frozen.data.input.enabled);
        game.Run("wait 0.3");
        Assert.Contains("parts on: GeneralInput PlayerMovement PlayerJump WeaponHandler Block Collider2D; off: \n", game.Run("show 1").Replace("\r", ""));
    }

    [Fact]
    public void OneInTheChamberKillsWithItsOneBulletAndGetsItBack()
    {
        var game = new Game("spawn 0 0", "spawn 6 0", "pick 0 One In The Chamber");
        // The gun holds one round: a kill returns it, a miss at (20, 0) leaves the gun empty until
        // the 1.1 s wait refills it.
        Assert.Equal(1, game.AmmoOf(0).currentAmmo);
        game.Run("shoot 0 1", "wait 0.3");
        Assert.True(game.P(1).data.dead);
        Assert.Equal(1, game.AmmoOf(0).currentAmmo);
        game.Run("shoot 0 20 0", "wait 1");
        Assert.Equal(0, game.AmmoOf(0).currentAmmo);
        Assert.Contains("player 0 could not shoot", game.Run("shoot 0 1"));
        game.Run("wait 1.1");
        Assert.Equal(1, game.AmmoOf(0).currentAmmo);
        game.Run("round", "shoot 0 1", "wait 0.6");
        Assert.True(game.P(1).data.dead);
    }

    [Fact]
    public void AWorldTwisterHitTurnsTheCameraForThreeSecondsPerCopy()
    {
        var game = new Game("spawn 0 0", "spawn 6 0", "pick 0 World Twister", "pick 0 World Twister", "shoot 0 1", "wait 0.25");
        // Two copies turn the camera for 3 × 2 = 6 s: still turned at 5.75 s, back by 6.25 s.
        Assert.Equal(180f, game.CameraZ, 3);
        game.Run("wait 5.5");
        Assert.Equal(180f, game.CameraZ, 3);
        game.Run("wait 0.5");
        Assert.Equal(0f, game.CameraZ, 3);
    }

    [Fact]
    public void ALaterHitRefreshesTheFlipWhichLethalDamageOrDeathPutsBack()
    {
        var game = new Game("spawn 0 0", "spawn 6 0", "pick 0 World Twister", "shoot 0 1", "wait 0.25", "wait 1.75",
            "land 1", "move 1 6 0", "shoot 0 1", "wait 0.25", "wait 1.5");
        // The second hit lands 2 s after the first; 1.5 s later, past one copy's 3 s, the camera
        // is still turned, and it is back 3.45 s after the second hit.
        Assert.Equal(180f, game.CameraZ, 3);
        game.Run("wait 1.95");
        Assert.Equal(0f, game.CameraZ, 3);

        game = new Game("spawn 0 0", "spawn 6 0", "pick 0 World Twister", "shoot 0 1", "wait 0.25", "damage 1 1");
        // Damage to player 1 while turned puts the camera back at once, and so does calling
        // RPCA_Die directly.
        Assert.Equal(0f, game.CameraZ, 3);
        game.Run("land 1", "move 1 6 0", "shoot 0 1", "wait 0.25");
        Assert.Equal(180f, game.CameraZ, 3);
        game.P(1).data.healthHandler.RPCA_Die(Vector2.up);
        Assert.Equal(0f, game.CameraZ, 3);
    }

    [Fact]
    public void OnlineOnlyTheLocalPlayersCameraTurns()
    {
        var game = new Game("spawn 0 0", "spawn 6 0", "pick 0 World Twister", "pick 1 World Twister", "online on", "shoot 0 1", "wait 0.25");
        // Online, player 0 hitting player 1 turns nothing, while player 1 hitting player 0 does.
        Assert.Equal(0f, game.CameraZ, 3);
        game.Run("shoot 1 0", "wait 0.25");
        Assert.Equal(180f, game.CameraZ, 3);
    }
}
