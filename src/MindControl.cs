/*
 * Hands one player's controls to another for a set time after a hit. The card lowers gun damage,
 * caps ammo at one, counts its copies on a MindControlStacks component and appends a shared
 * hit-effect object to the gun's spawn list. When a projectile carrying that effect hits another
 * player, a MindControlSession starts: through a Photon RPC to every client when connected, or
 * directly when offline. Sessions sit in a static table keyed by the two players' view IDs. On the
 * target's own machine, a MindControlInputHook copies the owner's actions into the target's input
 * each physics step, and the owner's own input stays switched off until the session ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using InControl;

namespace TeldaRa
{
    public class MindControl : CustomCard
    {
        /// <summary>
        /// Every copy of the card on every player shares this object. EnsureOnHitPrefab creates it
        /// once and does not replace it while it exists.
        /// </summary>
        private static GameObject _onHitPrefab;
        protected override string GetTitle() => "Mind Control";
        protected override string GetDescription() => "Look at me, I am the captain now!";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        protected override CardInfoStat[] GetStats() => new[] { 
            new CardInfoStat { positive = false, stat = "Damage", amount = "-150%", simepleAmount = CardInfoStat.SimpleAmount.aLotLower },
            new CardInfoStat { positive = false, stat = "Max ammo", amount = "1 (cap)", simepleAmount = CardInfoStat.SimpleAmount.Lower },
            new CardInfoStat { positive = true,  stat = "Mind control", amount = "+3s/stack", simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf }
        };
        /// <summary>
        /// Reads the embedded PNG from the assembly's manifest resources and wraps it in a UI Image
        /// object. A missing resource is logged, and an empty named object is returned, so the
        /// caller still gets a non-null GameObject.
        /// </summary>
        protected override GameObject GetCardArt()
        {
            string resourceName = "Pelsalia_Norrirel_cards.Resources.MindControlart.png";
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    Debug.LogError("[MindControlart] Resource not found!");
                    return new GameObject("MindControlart_missing");
                }

                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                // The 2x2 size is only a starting point, because LoadImage resizes the texture to
                // the decoded image. That makes tex.width and tex.height below the picture's own
                // size.
                Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                ImageConversion.LoadImage(tex, data);

                // The pivot sits at the centre, with one pixel per unit.
                Sprite spr = Sprite.Create(tex, new Rect(0,0,tex.width,tex.height), new Vector2(0.5f,0.5f), 1f);

                var go = new GameObject("MindControlart");
                var img = go.AddComponent<UnityEngine.UI.Image>();
                img.sprite = spr;
                img.preserveAspect = true;
                var rt = go.GetComponent<RectTransform>();
                // For example, a 256x384 image gives a 512x768 rect, and preserveAspect keeps the
                // picture from stretching inside it.
                rt.sizeDelta = new Vector2(tex.width * 2f, tex.height * 2f);
                // Keeps the object out of the hierarchy and out of saved scenes.
                go.hideFlags = HideFlags.HideAndDontSave;
                return go;
            }
        }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cs, CharacterStatModifiers stats, Block block)
        {
            // Scales this gun's damage factor to 35%, so 1.0 becomes 0.35.
            gun.damage *= 0.35f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            if (ammo)
            {
                // Sets the cap instead of scaling it, so any number of copies leaves max ammo at
                // one.
                ammo.maxAmmo = 1;
            }

            var comp = player.gameObject.GetComponent<MindControlStacks>();
            if (!comp) comp = player.gameObject.AddComponent<MindControlStacks>();
            // The count sets the control length, with each copy adding durationPerStack seconds.
            comp.stacks++;

            // Must run before the entry is built, so that _onHitPrefab is not null when it goes
            // into the list.
            EnsureOnHitPrefab();

            // The spawn array is copied into a list, extended and written back as a new array, and
            // a null array counts as empty. Each copy adds one more entry that refers to the same
            // shared object.
            var list = new List<ObjectsToSpawn>(gun.objectsToSpawn ?? new ObjectsToSpawn[0]);
            list.Add(new ObjectsToSpawn { AddToProjectile = _onHitPrefab });
            
            gun.objectsToSpawn = list.ToArray();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            var comp = player ? player.gameObject.GetComponent<MindControlStacks>() : null;
            if (comp)
            {
                // Floors at zero, and the component is destroyed with the last copy, so a later
                // pick starts from a fresh count.
                comp.stacks = Mathf.Max(0, comp.stacks - 1);
                if (comp.stacks == 0) Destroy(comp);
            }
        }

        /// <summary>
        /// The gun instantiates a copy of this object under each projectile. Every bullet therefore
        /// carries its own MindControlHitEffect, with a ProjectileHit in its parent chain.
        /// </summary>
        private static void EnsureOnHitPrefab()
        {
            if (_onHitPrefab) return;

            _onHitPrefab = new GameObject("AB_MindControl_OnHit");
            _onHitPrefab.hideFlags = HideFlags.HideAndDontSave;
            _onHitPrefab.AddComponent<MindControlHitEffect>();

            // Keeps the shared object alive across scene loads, so guns set up earlier can still
            // reference it.
            UnityEngine.Object.DontDestroyOnLoad(_onHitPrefab);
        }
        public override string GetModName() => "Pelsalia Norrirel Cards";
    }

    public class MindControlStacks : MonoBehaviour
    {
        public int stacks;
        public float durationPerStack = 3f;
        /// <summary>
        /// At least one stack always counts: 0 or 1 stacks give 3 s, and 3 stacks give 9 s.
        /// </summary>
        public float totalDuration => Mathf.Max(1, stacks) * durationPerStack;
    }

    public class MindControlHitEffect : RayHitEffect
    {
        /// <summary>
        /// Always returns canContinue, so later hit effects and the normal damage still run.
        /// </summary>
        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // Looks for the hit player through the collider first, then through the hit transform;
            // both are null when the shot hits nothing.
            Player targetPlayer = hit.collider?.GetComponentInParent<Player>()
                              ?? hit.transform?.GetComponentInParent<Player>();

            // The effect sits under the projectile, so the ProjectileHit in its parents names the
            // shooter.
            var ph    = GetComponentInParent<ProjectileHit>();
            Player casterPlayer = ph ? ph.ownPlayer : null;

            // Self-hits and hits on anything that is not a player start nothing.
            if (!targetPlayer || !casterPlayer || casterPlayer == targetPlayer)
                return HasToReturn.canContinue;

            // Used when the shooter has no stack component, and equal to one stack.
            float duration = 3f;
            var comp = casterPlayer.gameObject.GetComponent<MindControlStacks>();
            if (comp) duration = comp.totalDuration;

            if (Photon.Pun.PhotonNetwork.IsConnected)
            {
                MindControlNetHooks.EnsureHooks();
                // Players travel as Photon view IDs, which every client can resolve. RpcTarget.All
                // also runs the RPC on the sender, so each machine builds its own session.
                MindControlNetHooks.Instance.photonView.RPC("RPC_StartMindControl", Photon.Pun.RpcTarget.All, casterPlayer.data.view.ViewID, targetPlayer.data.view.ViewID, duration);
            }
            else
            {
                MindControlSession.StartLocal(casterPlayer, targetPlayer, duration);
            }

            return HasToReturn.canContinue;
        }
    }

    public class MindControlNetHooks : Photon.Pun.MonoBehaviourPun
    {
        public static MindControlNetHooks Instance;

        /// <summary>
        /// The first instance becomes Instance and survives scene loads; any later one destroys its
        /// own GameObject.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Creates the hooks object on demand, before the first RPC is sent.
        /// </summary>
        public static void EnsureHooks()
        {
            if (Instance) return;
            var go = new GameObject("MindControlNetHooks");
            go.AddComponent<MindControlNetHooks>();
        }

        [Photon.Pun.PunRPC]
        public void RPC_StartMindControl(int ownerVID, int targetVID, float duration)
        {
            // If an ID no longer resolves, owner or target stays null and the call does nothing.
            var owner  = Photon.Pun.PhotonView.Find(ownerVID)?.GetComponent<Player>();
            var target = Photon.Pun.PhotonView.Find(targetVID)?.GetComponent<Player>();

            if (owner && target)
            {
                MindControlSession.StartLocal(owner, target, duration);
            }
        }
        
        [Photon.Pun.PunRPC]
        public void RPC_StopMindControl(int ownerVID, int targetVID)
        {
            MindControlSession.StopLocal(ownerVID, targetVID);
        }
    }

    public class MindControlSession : MonoBehaviour
    {
        /// <summary>
        /// Holds one session per ordered pair of view IDs, so A controlling B and B controlling A
        /// are separate entries.
        /// </summary>
        private static readonly Dictionary<(int, int), MindControlSession> activeSessions = new Dictionary<(int, int), MindControlSession>();

        private Player owner;
        private Player target;
        private float timeLeft;

        private PlayerActions ownerOriginalActions;
        private PlayerActions targetOriginalActions;

        private MindControlInputHook targetInputHook;
        private MindControl_Circle vfx;
        private int ownerVID, targetVID;

        /// <summary>
        /// A repeated hit on the same pair does not add time; the remaining time becomes the larger
        /// of the two. For example, 2 s left and a 6 s hit gives 6 s, while 8 s left and a 6 s hit
        /// keeps 8 s.
        /// </summary>
        public static void StartLocal(Player owner, Player target, float duration)
        {
            var key = (owner.data.view.ViewID, target.data.view.ViewID);
            if (activeSessions.TryGetValue(key, out var existingSession))
            {
                existingSession.timeLeft = Mathf.Max(existingSession.timeLeft, duration);
                return;
            }

            // Each session lives on its own GameObject, so its Update and coroutines run apart
            // from either player.
            var go = new GameObject($"MindControlSession_{owner.playerID}_{target.playerID}");
            var sess = go.AddComponent<MindControlSession>();
            sess.Init(owner, target, duration);
            activeSessions[key] = sess;
        }
        
        /// <summary>
        /// Unknown pairs are ignored, so a stop that arrives after a local end does nothing.
        /// </summary>
        public static void StopLocal(int ownerVID, int targetVID)
        {
            var key = (ownerVID, targetVID);
            if (activeSessions.TryGetValue(key, out var session))
            {
                session.End();
            }
        }

        private void Init(Player o, Player t, float duration)
        {
            owner    = o;
            target   = t;
            timeLeft = duration;

            ownerVID = owner.data.view.ViewID;
            targetVID = target.data.view.ViewID;

            ownerOriginalActions = owner.data.playerActions;
            targetOriginalActions = target.data.playerActions;

            // Input is redirected only on the machine that owns the target; other clients only
            // show the circle.
            if (target.data.view.IsMine)
            {
                targetInputHook = target.gameObject.GetOrAddComponent<MindControlInputHook>();
                // If the hook's Awake found no input on the target, this call does nothing.
                targetInputHook.SetOverridingActions(ownerOriginalActions);
            }
            
            vfx = MindControl_Circle.Attach(target);

            // Draws the circle 200 sorting steps above the player's topmost renderer.
            var topRenderer = FindTopRenderer(target.data);
            if (vfx && topRenderer)
                vfx.AdoptSortingFrom(topRenderer, sortingOrderOffset: 200);
                
            // The owner's input is cut only on the owner's machine, and only once the next fixed
            // step has passed.
            if (owner.data.view.IsMine)
            {
                StartCoroutine(SetInputToNullForOwner(owner.data));
            }
        }
        
        private IEnumerator SetInputToNullForOwner(CharacterData data)
        {
            yield return new WaitForFixedUpdate();
            if (data && data.input)
            {
                data.input.controlledElseWhere = true;
                data.input.ResetInput();
            }
        }

        private void Update()
        {
            timeLeft -= Time.deltaTime;
            // The session ends on timeout, when either player object is gone, or when either
            // player dies.
            if (timeLeft <= 0f || !owner || !target || owner.data.dead || target.data.dead)
            {
                // Only the target's owning machine broadcasts the stop. Other clients may then end
                // through both the RPC and their own timer, which StopLocal and End accept.
                if(target && target.data.view.IsMine && Photon.Pun.PhotonNetwork.IsConnected)
                {
                    var netHooks = MindControlNetHooks.Instance;
                    if (netHooks)
                    {
                        netHooks.photonView.RPC("RPC_StopMindControl", Photon.Pun.RpcTarget.All, ownerVID, targetVID);
                    }
                }
                
                End();
            }

            if (vfx) vfx.LateUpdatePosition();
        }

        /// <summary>
        /// Can run more than once: from Update or the stop RPC, then again from OnDisable and
        /// OnDestroy as the object goes. Removing a missing key is a no-op.
        /// </summary>
        private void End()
        {
            if (owner && owner.data && owner.data.view.IsMine)
            {
                 if (owner.data.input)
                    owner.data.input.controlledElseWhere = false;
            }

            if (target && target.data && target.data.view.IsMine)
            {
                if (targetInputHook) 
                {
                    // Hands control back before the hook is destroyed, and destroying the hook
                    // also stops its copy coroutine.
                    targetInputHook.ResetOverridingActions();
                    Destroy(targetInputHook);
                }
            }

            if (vfx) vfx.Detach();

            var key = (ownerVID, targetVID);
            activeSessions.Remove(key);
            Destroy(gameObject);
        }

        /// <summary>
        /// Returns the child renderer with the highest sortingOrder, inactive ones included, or
        /// null when there are none. Ties go to the later renderer, so orders 5, 10, 10 pick the
        /// third.
        /// </summary>
        private Renderer FindTopRenderer(CharacterData d)
        {
            Renderer best = null;
            int bestOrder = int.MinValue;
            if (d != null)
            {
                var rends = d.GetComponentsInChildren<Renderer>(true);
                for (int i = 0; i < rends.Length; i++)
                {
                    var r = rends[i];
                    if (r == null) continue;
                    if (r.sortingOrder >= bestOrder)
                    {
                        best = r;
                        bestOrder = r.sortingOrder;
                    }
                }
            }
            return best;
        }

        void OnDisable() { End(); }
        void OnDestroy()  { End(); }
    }
    
    /// <summary>
    /// Sits on the target player and overwrites its GeneralInput with another player's actions
    /// while it is active.
    /// </summary>
    public class MindControlInputHook : MonoBehaviour
    {
        private GeneralInput targetInput;
        private PlayerActions ownerActions;

        /// <summary>
        /// Caches the input when the component is added, so the player's data must already be set
        /// up at that point.
        /// </summary>
        void Awake()
        {
            var player = GetComponent<Player>();
            if (player && player.data && player.data.input)
            {
                targetInput = player.data.input;
            }
        }

        public void SetOverridingActions(PlayerActions newActions)
        {
            if (targetInput)
            {
                ownerActions = newActions;
                // Marks the input as driven from elsewhere while the coroutine writes into it.
                targetInput.controlledElseWhere = true;
                StartCoroutine(ApplyActionsCoroutine());
            }
        }

        public void ResetOverridingActions()
        {
            if (targetInput)
            {
                targetInput.controlledElseWhere = false;
            }
        }

        /// <summary>
        /// Writes the owner's move, aim, jump, fire and block state into the target's input once
        /// per physics step. The loop stops when ownerActions is null, when the input is destroyed,
        /// or when the hook itself is destroyed.
        /// </summary>
        private IEnumerator ApplyActionsCoroutine()
        {
            while (ownerActions != null && targetInput)
            {
                targetInput.direction = ownerActions.Move.Value;
                targetInput.aimDirection = ownerActions.Aim.Value;
                targetInput.jumpIsPressed = ownerActions.Jump.IsPressed;
                targetInput.jumpWasPressed = ownerActions.Jump.WasPressed;
                targetInput.shootIsPressed = ownerActions.Fire.IsPressed;
                targetInput.shootWasPressed = ownerActions.Fire.WasPressed;
                targetInput.shootWasReleased = ownerActions.Fire.WasReleased;
                targetInput.shieldWasPressed = ownerActions.Block.WasPressed;

                // The last non-zero move and aim are kept, so a released stick does not clear
                // them. An aim with a squared length below 1e-4 counts as no aim.
                if (targetInput.direction != Vector3.zero)
                    targetInput.latestPressedDirection = targetInput.direction;
                if (targetInput.aimDirection.sqrMagnitude > 1e-4f)
                    targetInput.lastAimDirection = targetInput.aimDirection;
                
                yield return new WaitForFixedUpdate();
            }
        }
    }
}
