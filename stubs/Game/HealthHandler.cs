// Stand-in for the game's HealthHandler and Block. Damage is refused while the player blocks
// (under 0.3 s since the block began) and kills at zero health when lethal; TakeDamage is kept out
// of inlining so that Harmony can patch it. A block needs the cooldown,
// (cooldown + cdAdd) * cdMultiplier, to have passed; it plays the block particle and calls BlockAction.
using System;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class HealthHandler : MonoBehaviour
{
    public Action reviveAction;
    public float flyingFor;

    private CharacterData data { get { return GetComponent<CharacterData>(); } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamage(Vector2 damage, Vector2 position, Color dmgColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
    {
        var d = data;
        if (d.dead || (!ignoreBlock && d.block.IsBlocking())) return;
        d.health -= damage.magnitude;
        if (d.health <= 0f && lethal) RPCA_Die(damage);
    }

    public void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        TakeDamage(damage, position, Color.red, damagingWeapon, damagingPlayer, lethal, false);
    }

    public void CallTakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Impulse, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
    {
        var d = data;
        if (d.dead || (!ignoreBlock && d.block.IsBlocking())) return;
        var rb = GetComponent<Rigidbody2D>();
        rb.velocity += force / rb.mass;
        flyingFor = Mathf.Max(flyingFor, setFlying);
    }

    public void Heal(float healAmount)
    {
        var d = data;
        if (!d.dead) d.health = Mathf.Min(d.maxHealth, d.health + healAmount);
    }

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_Die(Vector2 deathDirection)
    {
        var d = data;
        if (d.dead) return;
        d.dead = true;
        d.health = 0f;
    }

    public void Revive()
    {
        var d = data;
        d.dead = false;
        d.health = d.maxHealth;
        flyingFor = 0f;
        if (reviveAction != null) reviveAction();
    }

    private void Update()
    {
        flyingFor = Mathf.Max(0f, flyingFor - Time.deltaTime);
    }
}

public class BlockTrigger : MonoBehaviour
{
    public enum BlockTriggerType { Default }
}

public class Block : MonoBehaviour
{
    public const float BlockWindow = 0.3f;

    public float cooldown = 4f;
    public float cdMultiplier = 1f;
    public float cdAdd;
    public float counter = 1000f;
    public float sinceBlock = 1000f;
    public ParticleSystem particle;
    public Action<BlockTrigger.BlockTriggerType> BlockAction;

    public float Cooldown() { return (cooldown + cdAdd) * cdMultiplier; }
    public bool IsOnCD() { return counter < Cooldown(); }
    public bool IsBlocking() { return sinceBlock < BlockWindow; }

    public bool TryBlock()
    {
        if (!enabled || IsOnCD()) return false;
        counter = 0f;
        sinceBlock = 0f;
        if (particle) particle.Play();
        if (BlockAction != null) BlockAction(BlockTrigger.BlockTriggerType.Default);
        return true;
    }

    private void Update()
    {
        counter += Time.deltaTime;
        sinceBlock += Time.deltaTime;
    }
}
