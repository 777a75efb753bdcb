/*
 * Registers the mod's custom cards with the Unbound card system when the plugin starts, then logs
 * a load message and lists the assembly's embedded resource names. Unity calls Awake once when the
 * plugin component starts, and each BuildCard call builds and registers one card type, in the
 * order listed.
 */
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Cards;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.CompilerServices;
using InControl;
using Photon.Pun;

namespace TeldaRa
{
    /// <summary>
    /// BepInEx loads the Unbound library plugin first, because the card building below relies on
    /// it.
    /// </summary>
    [BepInDependency("com.willis.rounds.unbound")]
    [BepInPlugin(ModId, ModName, Version)]
    // This is a BaseUnityPlugin, to allow use of Unity methods and resources. Rounds uses Unity for all it's systems.
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// BepInEx identifies the plugin by this id, so changing it makes the loader treat it as a
        /// different plugin.
        /// </summary>
        private const string ModId = "com.pelsalia.rounds.boomboomcards";
        private const string ModName = "Pelsalia Boomboom Cards";
        private const string Version = "1.0.3";
        void Awake()
        {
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
            // The time uses 24-hour format, for example 14:05:09.
            Logger.LogInfo($"{ModName} v{Version} loaded at {DateTime.Now:HH:mm:ss}");

            // debug; inspect resource names
            foreach (var res in System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                // These exact names are the strings needed to load embedded resources by name.
                UnityEngine.Debug.Log("[Plugin] Resource: " + res);
            }
        }
    }
}
