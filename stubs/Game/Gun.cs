// Stand-in for the game's gun and projectile. A shot takes one bullet and makes a projectile
// (ProjectileHit with its owner and damage 55 x gun.damage) flying at the aim point, puts a copy of
// each AddToProjectile object under it and calls ShootPojectileAction. On arrival the hit runs every
// RayHitEffect and hit action, damages a hit player (owner as damagingPlayer, lethal), pushes them
// by the gun's knockback and destroys the projectile. An empty gun reloads after reloadTime.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectsToSpawn
{
    public GameObject AddToProjectile;
}

public class Gun : MonoBehaviour
{
    public const float BulletDamage = 55f;
    public const float BulletSpeed = 30f;

    public Player player;
    public float damage = 1f;
    public float attackSpeed = 1f;
    public float knockback = 1f;
    public float projectielSimulatonSpeed = 1f;
    public float reloadTime = 2f;
    public int reflects;
    public ObjectsToSpawn[] objectsToSpawn = new ObjectsToSpawn[0];
    public Action<GameObject> ShootPojectileAction;
    private static Sprite bullet;

    internal GameObject Shoot(Vector2 at, Player target)
    {
        var ammo = GetComponent<GunAmmo>();
        if (ammo.currentAmmo <= 0) return null;
        ammo.currentAmmo--;

        var projectile = new GameObject("Bullet");
        projectile.transform.position = transform.position;
        var rb = projectile.AddComponent<Rigidbody2D>();
        rb.velocity = (at - (Vector2)transform.position).normalized * BulletSpeed * projectielSimulatonSpeed;
        if (bullet == null) bullet = Sprite.Create(new Texture2D(20, 20), new Rect(0, 0, 20, 20), new Vector2(0.5f, 0.5f));
        projectile.AddComponent<SpriteRenderer>().sprite = bullet;
        projectile.AddComponent<Collider2D>();
        var hit = projectile.AddComponent<ProjectileHit>();
        hit.ownPlayer = player;
        hit.ownWeapon = gameObject;
        hit.damage = BulletDamage * damage;
        hit.force = knockback;
        hit.Aim(at, target);

        foreach (var spawn in objectsToSpawn)
            if (spawn != null && spawn.AddToProjectile != null) Instantiate(spawn.AddToProjectile, projectile.transform);
        if (ShootPojectileAction != null) ShootPojectileAction(projectile);
        return projectile;
    }
}

public class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    private float reloadCounter;

    public int currentAmmo { get; internal set; } = 3;

    public void ReloadAmmo(bool playSound = true)
    {
        currentAmmo = maxAmmo;
        reloadCounter = 0f;
    }

    private void Update()
    {
        if (currentAmmo > 0) return;
        reloadCounter += Time.deltaTime;
        if (reloadCounter >= GetComponent<Gun>().reloadTime) ReloadAmmo();
    }
}

public enum HasToReturn { canContinue, hasToReturn }

public class HitInfo
{
    public Vector2 point;
    public Vector2 normal;
    public Collider2D collider;
    public Transform transform;
}

public abstract class RayHitEffect : MonoBehaviour
{
    public abstract HasToReturn DoHitEffect(HitInfo hit);
}

public class ProjectileHit : MonoBehaviour
{
    /// <summary>The push on a hit player per point of damage and of knockback.</summary>
    public const float ForcePerDamage = 20f;

    public Player ownPlayer;
    public GameObject ownWeapon;
    public float damage;
    public float force;
    private readonly List<Action<HitInfo>> hitActions = new List<Action<HitInfo>>();
    private Vector2 from, to;
    private Player target;

    public void AddHitActionWithData(Action<HitInfo> action) { hitActions.Add(action); }

    internal void Aim(Vector2 at, Player targetPlayer)
    {
        from = transform.position;
        to = at;
        target = targetPlayer;
    }

    private void Update()
    {
        if (Vector2.Distance(from, transform.position) < Vector2.Distance(from, to)) return;
        // A player whose colliders are off is not there to be hit: the shot goes on to the wall behind.
        var col = target ? target.GetComponent<Collider2D>() : null;
        if (col != null && !col.enabled) col = null;
        Hit(new HitInfo { point = to, normal = (from - to).normalized, collider = col, transform = col ? col.transform : null });
    }

    private void Hit(HitInfo hit)
    {
        transform.position = hit.point;
        GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        foreach (var effect in GetComponentsInChildren<RayHitEffect>())
            if (effect.DoHitEffect(hit) == HasToReturn.hasToReturn) break;
        foreach (var action in hitActions) action(hit);
        var victim = hit.collider ? hit.collider.GetComponentInParent<Player>() : null;
        if (victim)
        {
            var dir = (to - from).normalized;
            var health = victim.data.healthHandler;
            health.TakeDamage(dir * damage, hit.point, Color.white, ownWeapon, ownPlayer, true, false);
            health.CallTakeForce(dir * damage * force * ForcePerDamage, ForceMode2D.Impulse);
        }
        Destroy(gameObject);
    }
}
