using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine and the mod keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A run of the start in example/: a fresh host fed command lines, with what it printed.</summary>
public class Game
{
    private readonly StringWriter output = new StringWriter();
    private readonly Host host;

    public Game(params string[] lines)
    {
        host = new Host(output);
        Run(lines);
    }

    /// <summary>Runs the lines and returns what they printed.</summary>
    public string Run(params string[] lines)
    {
        int start = output.ToString().Length;
        foreach (var line in lines) host.Run(line);
        return output.ToString().Substring(start);
    }

    public string Output { get { return output.ToString(); } }
    public Player P(int id) { return PlayerManager.instance.players[id]; }
    public Gun GunOf(int id) { return P(id).data.weaponHandler.gun; }
    public GunAmmo AmmoOf(int id) { return GunOf(id).GetComponent<GunAmmo>(); }
    public int Count(string name) { return Resources.FindObjectsOfTypeAll<GameObject>().Count(g => g.name == name && g.activeInHierarchy); }
    public GameObject Find(string name) { return Resources.FindObjectsOfTypeAll<GameObject>().First(g => g.name == name && g.activeInHierarchy); }
    public float CameraZ { get { return Camera.main.transform.eulerAngles.z; } }
}
