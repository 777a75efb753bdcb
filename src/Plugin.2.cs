using BepInEx;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Cards;
using System;
using System.Reflection;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// UnboundLib has to load first because CustomCard comes from it.
    /// </summary>
    [BepInDependency("com.willis.rounds.unbound")]
    [BepInPlugin(ModId, ModName, Version)]
    public class Plugin : BaseUnityPlugin
    {
        private const string ModId   = "com.pelsalia.rounds.boomboomcards";
        private const string ModName = "Pelsalia Boomboom Cards";
        private const string Version  = "1.0.3";

        void Awake()
        {
            // Each card is registered at startup; this order is the order in which they are built.
            CustomCard.BuildCard<Artillery>();
            CustomCard.BuildCard<SpeedDemon>();
            CustomCard.BuildCard<FartAttack>();
            CustomCard.BuildCard<BounceBall>();
            CustomCard.BuildCard<TimeStop>();
            CustomCard.BuildCard<Mines>();
            CustomCard.BuildCard<Shieldbreak>();
            CustomCard.BuildCard<BigChungus>();
            CustomCard.BuildCard<OneForAll>();
            CustomCard.BuildCard<Anticipation>();
            CustomCard.BuildCard<SwiftReflexes>();
            CustomCard.BuildCard<Fireball>();
            CustomCard.BuildCard<AllForOne>();
            CustomCard.BuildCard<PrisonBreak>();
            CustomCard.BuildCard<MoreBullets>();
            CustomCard.BuildCard<AtomicBomb>();
            CustomCard.BuildCard<WorldTwister>();
            CustomCard.BuildCard<MaximumDefence>();
            CustomCard.BuildCard<GroundSlamEarthDestroyer>();
            CustomCard.BuildCard<Uppercut>();
            CustomCard.BuildCard<MagneticHoverbombs>();
            CustomCard.BuildCard<Vampire>();
            CustomCard.BuildCard<OneInTheChamber>();
            CustomCard.BuildCard<Fisherman>();

            Logger.LogInfo($"{ModName} v{Version} loaded at {DateTime.Now:HH:mm:ss}");
             // Lists the embedded resource names in the log, which is useful for checking the
             // exact name that the WAV loader needs.
             foreach (var name in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                Debug.Log("[Plugin] Resource: " + name);
      
        }
    }
}
