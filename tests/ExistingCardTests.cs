/*
 * Checks the stat changes, effects and removal of existing cards through Game, which feeds
 * scripted commands to a fresh host. Each test spawns players, picks or removes cards, advances
 * time with wait, then reads guns, ammo, player data and named live objects. Expected numbers are
 * products of per-copy factors, so two copies square a factor and removing one copy divides one
 * factor back out.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ExistingCardTests
{
    /// <summary>
    /// Reads the enabled flag of the input, movement, jump, weapon handler, block and collider
    /// parts in that order, so a test can compare it with a six-element array of bools.
    /// </summary>
    private static bool[] PartsOn(Player p)
    {
        var parts = new Behaviour[] { p.data.input, p.GetComponent<PlayerMovement>(), p.GetComponent<PlayerJump>(),
            p.data.weaponHandler, p.data.block, p.GetComponent<Collider2D>() };
        return parts.Select(b => b.enabled).ToArray();
    }

    [Fact]
    public void ArtilleryCompoundsDamageUpAndMoveSpeedDownPerCopy()
    {
        var game = new Game("spawn 0 0", "pick 0 Artillery", "pick 0 Artillery");
        // Each copy multiplies damage by 2.25 (the card's +125%), so two copies give 5.0625;
        // adding the bonuses instead would give 3.5.
        Assert.Equal(2.25f * 2.25f, game.GunOf(0).damage, 4);
        // Move speed is scaled by 0.7 per copy: 0.7 × 0.7 = 0.49.
        Assert.Equal(0.49f, game.P(0).data.stats.movementSpeed, 4);
    }

    [Fact]
    public void AnticipationBulletsAreSlowStrongAndCarryAnAnimatedFaceUntilTheyHit()
    {
        var game = new Game("spawn 0 0", "spawn 6 0", "pick 0 Anticipation");
        Assert.Equal(2.5f, game.GunOf(0).damage, 4);
        Assert.Equal(0.5f, game.GunOf(0).projectielSimulatonSpeed, 4);
        // The face must be on the fired bullet within 0.05 s and change sprite by 0.2 s; by 0.5 s
        // the bullet has hit, the face is gone and player 1 is dead.
        game.Run("shoot 0 1", "wait 0.05");
        Assert.Equal(1, game.Count("evilLaugh_face"));
        var bullet = game.Find("Bullet").transform;
        var face = bullet.GetComponentsInChildren<SpriteRenderer>().Single(r => r.name == "evilLaugh_face" && r.transform.parent == bullet);
        var first = face.sprite;
        game.Run("wait 0.15");
        Assert.NotEqual(first, face.sprite);
        game.Run("wait 0.3");
        // Relies on Unity's == reporting a destroyed object as null.
        Assert.True(face == null);
        Assert.True(game.P(1).data.dead);
    }

    [Fact]
    public void AllForOneWeakensEveryOpponentPerCopyButNeverTheOwner()
    {
        var game = new Game("spawn 0 0", "spawn 6 0", "damage 1 50");
        // Life steal starts at 1 so the 0.8 factor shows; a 0 would stay 0 after scaling.
        game.P(1).data.stats.lifeSteal = 1f;
        game.Run("pick 0 AllForOne", "wait 0.6");
        var d = game.P(1).data;
        Assert.Equal(0.8f, game.GunOf(1).damage, 4);
        // Player 1 had 50 of 100 health, so maxHealth 80 with health 40 shows health dropping in
        // the same proportion.
        Assert.Equal(80f, d.maxHealth, 3);
        Assert.Equal(40f, d.health, 3);
        Assert.Equal(0.8f, d.stats.movementSpeed, 4);
        Assert.Equal(0.8f, d.stats.lifeSteal, 4);
        // Reload time and block cooldown are scaled the other way: 2 × 1.2 = 2.4, and the
        // multiplier becomes 1.2.
        Assert.Equal(2.4f, game.GunOf(1).reloadTime, 4);
        Assert.Equal(1.2f, d.block.cdMultiplier, 4);
        game.Run("pick 0 AllForOne");
        // A second copy squares both factors, 0.8² = 0.64 and 1.2² = 1.44, while the owner, player
        // 0, keeps base values.
        Assert.Equal(0.64f, game.GunOf(1).damage, 4);
        Assert.Equal(1.44f, d.block.cdMultiplier, 4);
        Assert.Equal(1f, game.GunOf(0).damage, 4);
        Assert.Equal(100f, game.P(0).data.maxHealth, 3);
        Assert.Equal(1f, game.P(0).data.stats.movementSpeed, 4);
    }

    [Fact]
    public void AllForOneSurvivesARoundAndRemovingItGivesEverythingBack()
    {
        var game = new Game("spawn 0 0", "spawn 6 0", "pick 0 AllForOne", "wait 0.6", "damage 1 30", "round");
        var d = game.P(1).data;
        Assert.Equal(0.8f, game.GunOf(1).damage, 4);
        Assert.Equal(80f, d.maxHealth, 3);
        // The round refills health to the lowered maximum of 80; removing the card then brings
        // both back to 100.
        Assert.Equal(80f, d.health, 3);
        Assert.Equal(0.8f, d.stats.movementSpeed, 4);
        Assert.Equal(2.4f, game.GunOf(1).reloadTime, 4);
        Assert.Equal(1.2f, d.block.cdMultiplier, 4);
        game.Run("remove 0 AllForOne", "wait 0.6");
        Assert.Equal(1f, game.GunOf(1).damage, 4);
        Assert.Equal(100f, d.maxHealth, 3);
        Assert.Equal(100f, d.health, 3);
        Assert.Equal(1f, d.stats.movementSpeed, 4);
        Assert.Equal(2f, game.GunOf(1).reloadTime, 4);
        Assert.Equal(1f, d.block.cdMultiplier, 4);
    }

    [Fact]
    public void AllForOneWeakensAGunTheOpponentSwitchesToAndGivesItBack()
    {
        var game = new Game("spawn 0 0", "spawn 6 0", "pick 0 AllForOne", "wait 0.6");
        // A second gun becomes the held item; after the wait the old gun must be back at its base
        // 1 and 2, the new gun must carry the 0.8 and 1.2 factors, and removal must undo them
        // there.
        var old = game.GunOf(1);
        var spare = new GameObject("Spare gun");
        spare.transform.SetParent(game.P(1).transform, false);
        var gun = spare.AddComponent<Gun>();
        spare.AddComponent<GunAmmo>();
        game.P(1).GetComponent<Holding>().holdable = spare.AddComponent<Holdable>();
        game.Run("wait 0.6");
        Assert.Equal(1f, old.damage, 4);
        Assert.Equal(2f, old.reloadTime, 4);
        Assert.Equal(0.8f, gun.damage, 4);
        Assert.Equal(2.4f, gun.reloadTime, 4);
        game.Run("remove 0 AllForOne", "wait 0.6");
        Assert.Equal(1f, gun.damage, 4);
        Assert.Equal(2f, gun.reloadTime, 4);
    }

    [Fact]
    public void PrisonBreakSlowsOpponentsAndChangesTheirDamagePerStack()
    {
        var game = new Game("spawn 0 0", "spawn 6 0", "pick 0 Prison break", "wait 0.6");
        // One copy scales opponent speed by 0.6 and opponent damage by 1.3; the owner stays at 1.
        Assert.Equal(0.6f, game.P(1).data.stats.movementSpeed, 4);
        Assert.Equal(1.3f, game.GunOf(1).damage, 4);
        Assert.Equal(1f, game.P(0).data.stats.movementSpeed, 4);
        Assert.Equal(1f, game.GunOf(0).damage, 4);
        game.Run("pick 0 Prison break", "wait 0.6");
        // Two copies: 0.6² = 0.36 and 1.3² = 1.69; one removal divides one factor out again.
        Assert.Equal(0.36f, game.P(1).data.stats.movementSpeed, 4);
        Assert.Equal(1.69f, game.GunOf(1).damage, 4);
        game.Run("remove 0 Prison break", "wait 0.6");
        Assert.Equal(0.6f, game.P(1).data.stats.movementSpeed, 4);
        Assert.Equal(1.3f, game.GunOf(1).damage, 4);
    }

    [Fact]
    public void PrisonBreakRemovedGivesOpponentsTheirSpeedAndDamageBack()
    {
        var game = new Game("spawn 0 0", "spawn 6 0", "pick 0 Prison break", "pick 0 Prison break", "wait 0.6");
        Assert.Equal(1.69f, game.GunOf(1).damage, 4);
        game.Run("remove 0 Prison break", "wait 0.6");
        Assert.Equal(1.3f, game.GunOf(1).damage, 4);
        game.Run("remove 0 Prison break", "wait 0.6");
        Assert.Equal(1f, game.P(1).data.stats.movementSpeed, 4);
        Assert.Equal(1f, game.GunOf(1).damage, 4);
    }

    [Fact]
    public void PrisonBreakFromTwoOwnersIsTakenBackOneOwnerAtATime()
    {
        // Players 0 and 1 each hold one copy, so player 2 carries both factors, and each owner's
        // removal takes back only its own share.
        var game = new Game("spawn 0 0", "spawn 4 0", "spawn 8 0", "pick 0 Prison break", "pick 1 Prison break", "wait 0.6");
        Assert.Equal(0.36f, game.P(2).data.stats.movementSpeed, 4);
        Assert.Equal(1.69f, game.GunOf(2).damage, 4);
        game.Run("remove 0 Prison break", "wait 0.6");
        Assert.Equal(0.6f, game.P(2).data.stats.movementSpeed, 4);
        Assert.Equal(1.3f, game.GunOf(2).damage, 4);
        game.Run("remove 1 Prison break", "wait 0.6");
        Assert.Equal(1f, game.P(2).data.stats.movementSpeed, 4);
        Assert.Equal(1f, game.GunOf(2).damage, 4);
    }

    [Fact]
    public void MoreBulletsAddsFiveRoundsAndHalfASecondOfReloadPerCopy()
    {
        var game = new Game("spawn 0 0", "pick 0 More bullets", "pick 0 More bullets", "wait 0.6");
        // 13 = 3 base rounds + 5 × 2 copies, and reload 3 = 2 + 0.5 × 2; current ammo is filled to
        // the new maximum.
        Assert.Equal(13, game.AmmoOf(0).maxAmmo);
        Assert.Equal(13, game.AmmoOf(0).currentAmmo);
        Assert.Equal(3f, game.GunOf(0).reloadTime, 4);
    }

    [Fact]
    public void MoreBulletsRemovedInBattleKeepsTheGunAndOutOfBattleRevertsIt()
    {
        var game = new Game("spawn 0 0", "pick 0 More bullets", "battle on", "wait 0.1", "remove 0 More bullets", "wait 0.6");
        // Removed during battle, the gun keeps one copy's 8 rounds and 2.5 s reload.
        Assert.Equal(8, game.AmmoOf(0).maxAmmo);
        Assert.Equal(2.5f, game.GunOf(0).reloadTime, 4);

        game = new Game("spawn 0 0", "pick 0 More bullets", "battle on", "wait 0.1", "battle off", "wait 0.1", "remove 0 More bullets", "wait 0.6");
        // Removed after the battle ends, the gun returns to the base 3 rounds and 2 s.
        Assert.Equal(3, game.AmmoOf(0).maxAmmo);
        Assert.Equal(2f, game.GunOf(0).reloadTime, 4);
    }

    [Fact]
    public void UppercutHitsLaunchTheOpponentUpwardsWithAShortPunchEffect()
    {
        var game = new Game("spawn 0 0", "spawn 6 0", "pick 0 Uppercut");
        // Damage × 1.2, attack speed × 1.3 and knockback 0, so the upward launch checked below
        // comes from the hit itself.
        Assert.Equal(1.2f, game.GunOf(0).damage, 4);
        Assert.Equal(1.3f, game.GunOf(0).attackSpeed, 4);
        Assert.Equal(0f, game.GunOf(0).knockback, 4);
        game.Run("shoot 0 1", "wait 0.3");
        Assert.True(game.P(1).GetComponent<Rigidbody2D>().velocity.y > 0f);
        Assert.True(game.P(1).transform.position.y > 0f);
        // The punch effect exists 0.3 s after the shot and is gone by 0.7 s.
        Assert.Equal(1, game.Count("UppercutPunch_VFX"));
        game.Run("wait 0.4");
        Assert.Equal(0, game.Count("UppercutPunch_VFX"));
    }

    [Fact]
    public void VampireBlockDrainsTheNearestOpponentAndHealsTheOwner()
    {
        // Player 1 stands 2 units away, and player 0 is left at 10 health so the healing can be
        // measured.
        var game = new Game("spawn 0 0", "spawn 2 0", "pick 0 Vampire", "damage 0 90", "wait 0.1");
        Assert.Equal(0.75f, game.P(0).data.stats.lifeSteal, 4);
        Assert.Equal(1.3f, game.P(0).data.block.cdMultiplier, 4);
        Assert.Equal(1, game.Count("VampireFangsIndicator"));
        Assert.Contains("player 0 blocked", game.Run("block 0", "wait 2.2"));
        // Player 1 loses about 40 and player 0 gains about 30, three quarters of 40, within the ±1
        // and ±1.5 tolerances.
        Assert.InRange(game.P(1).data.health, 59f, 61f);
        Assert.InRange(game.P(0).data.health, 10f + 30f - 1.5f, 10f + 30f + 1.5f);
    }

    [Fact]
    public void VampireDrainTakesTheOwnerOutOfPlayAndThenGivesControlBack()
    {
        var game = new Game("spawn 0 0", "spawn 2 0", "pick 0 Vampire", "block 0", "wait 1");
        // One second into the drain every part of the owner is off; by 2.2 s all are on and it can
        // shoot again.
        Assert.Equal(new[] { false, false, false, false, false, false }, PartsOn(game.P(0)));
        game.Run("wait 1.2");
        Assert.Equal(new[] { true, true, true, true, true, true }, PartsOn(game.P(0)));
        Assert.Contains("player 0 shot at player 1", game.Run("shoot 0 1"));
    }

    [Fact]
    public void VampireWithNobodyInRangeShowsNoFangsAndItsBlockDrainsNothing()
    {
        var game = new Game("spawn 0 0", "spawn 6 0", "pick 0 Vampire", "damage 0 50", "wait 0.1");
        // At 6 units nobody is in range: no fangs, no health changes hands, and the owner keeps
        // every part on.
        Assert.Equal(0, game.Count("VampireFangsIndicator"));
        game.Run("block 0", "wait 1");
        Assert.Equal(100f, game.P(1).data.health, 3);
        Assert.Equal(50f, game.P(0).data.health, 3);
        Assert.Equal(new[] { true, true, true, true, true, true }, PartsOn(game.P(0)));
    }
}
