// Stand-in for the game's player: Player, CharacterData and the parts a spawned player carries
// (stats, input, weapon handler, jump, movement, a child gun), PlayerManager, which spawns and lists
// the players, and GameManager's battle flag. GeneralInput is where the host's commands enter, as
// the game's controls do: nothing happens while the input, or the part it drives, is switched off.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class Player : MonoBehaviour
{
    public int playerID;
    public CharacterData data;
}

public class CharacterData : MonoBehaviour
{
    public Player player;
    public float health = 100f;
    public float maxHealth = 100f;
    public bool dead;
    public bool isGrounded = true;
    public PhotonView view;
    public HealthHandler healthHandler;
    public Block block;
    public CharacterStatModifiers stats;
    public GeneralInput input;
    public WeaponHandler weaponHandler;
    public List<CardInfo> currentCards = new List<CardInfo>();
}

public class CharacterStatModifiers : MonoBehaviour
{
    public float movementSpeed = 1f;
    public float lifeSteal;
}

public class Gravity : MonoBehaviour { }
public class Holdable : MonoBehaviour { }

public class Holding : MonoBehaviour
{
    public Holdable holdable;
}

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
}

public class PlayerJump : MonoBehaviour
{
    public float jumpSpeed = 15f;

    internal bool Jump()
    {
        var data = GetComponent<CharacterData>();
        if (!data.isGrounded) return false;
        data.isGrounded = false;
        var rb = GetComponent<Rigidbody2D>();
        rb.velocity = new Vector2(rb.velocity.x, jumpSpeed);
        return true;
    }
}

public class PlayerMovement : MonoBehaviour { }

public class GeneralInput : MonoBehaviour
{
    private bool Can(Behaviour part)
    {
        return enabled && part.enabled && !GetComponent<CharacterData>().dead;
    }

    public bool Jump()
    {
        var jump = GetComponent<PlayerJump>();
        return Can(jump) && jump.Jump();
    }

    public bool Move(Vector3 to)
    {
        if (!Can(GetComponent<PlayerMovement>())) return false;
        transform.position = to;
        return true;
    }

    public bool Block()
    {
        var block = GetComponent<Block>();
        return Can(block) && block.TryBlock();
    }

    /// <summary>Fires at a point, or at a player when one is given; null when nothing was fired.</summary>
    public GameObject Shoot(Vector2 at, Player target)
    {
        var weapon = GetComponent<WeaponHandler>();
        return Can(weapon) ? weapon.gun.Shoot(at, target) : null;
    }
}

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public bool battleOngoing;

    private void Awake() { instance = this; }
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();
    private static Sprite body;

    private void Awake() { instance = this; }

    public Player SpawnPlayer(Vector3 position)
    {
        int id = players.Count;
        var go = new GameObject("Player " + id);
        go.SetActive(false);
        go.transform.position = position;

        var player = go.AddComponent<Player>();
        player.playerID = id;
        var data = go.AddComponent<CharacterData>();
        data.player = player;
        player.data = data;
        data.view = go.AddComponent<PhotonView>();
        data.view.ViewID = 1001 + id;
        data.view.OwnerActorNr = id + 1;
        data.healthHandler = go.AddComponent<HealthHandler>();
        data.block = go.AddComponent<Block>();
        data.stats = go.AddComponent<CharacterStatModifiers>();
        go.AddComponent<Gravity>();
        var holding = go.AddComponent<Holding>();
        data.input = go.AddComponent<GeneralInput>();
        data.weaponHandler = go.AddComponent<WeaponHandler>();
        go.AddComponent<PlayerJump>();
        go.AddComponent<PlayerMovement>();
        var rb = go.AddComponent<Rigidbody2D>();
        rb.mass = 100f;
        rb.drag = 2f;
        go.AddComponent<Collider2D>();
        if (body == null) body = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
        go.AddComponent<SpriteRenderer>().sprite = body;

        var gunObject = new GameObject("Gun");
        gunObject.transform.SetParent(go.transform, false);
        var gun = gunObject.AddComponent<Gun>();
        gun.player = player;
        gunObject.AddComponent<GunAmmo>();
        holding.holdable = gunObject.AddComponent<Holdable>();
        data.weaponHandler.gun = gun;

        var ring = new GameObject("BlockParticle");
        ring.transform.SetParent(go.transform, false);
        var ps = ring.AddComponent<ParticleSystem>();
        var main = ps.main;
        main.loop = false;
        main.duration = 0.3f;
        main.startLifetime = 0.35f;
        main.stopAction = ParticleSystemStopAction.None;
        var emission = ps.emission;
        emission.rateOverTime = 0f;
        emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 40, 40, 1, 0.01f) });
        data.block.particle = ps;

        go.SetActive(true);
        players.Add(player);
        return player;
    }
}
