/*
 * BepInEx plugin entry point that applies every Harmony patch in this assembly when Unity wakes
 * the plugin.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Cards;
using UnityEngine.UI;
using System.Linq.Expressions;
using InControl;
using BepInEx.Logging;
using UnityEngine;


namespace TeldaRa
{
/// <summary>
/// BepInEx loads this plugin only after each listed plugin has loaded, and skips it if any of them
/// is missing.
/// </summary>
[BepInPlugin(ModId, ModName, Version)]
[BepInDependency("com.willis.rounds.unbound")]
[BepInDependency("pykess.rounds.plugins.cardchoicespawnuniquecardpatch")]
[BepInDependency("io.olavim.rounds.rarity")]
[BepInDependency("pykess.rounds.plugins.moddingutils")]

[BepInDependency("com.willis.rounds.unbound")]
[BepInDependency("com.willis.rounds.modding.classesmanager")]
[BepInDependency("pykess.rounds.plugins.cardchoicespawnuniquecardpatch")]
[BepInDependency("pykess.rounds.plugins.moddingutils")]
[BepInDependency("pykess.rounds.plugins.cardchoiceuihelper")]
[BepInDependency("io.olavim.rounds.rarity")]
    public class TeldaRa : BaseUnityPlugin
    {
        // The mod's ID
        private const string ModId = "Pelsalia Boom Boom cards";

        // The mod's Name
        private const string ModName = "Pelsalia_Boomboom_cards";

        // The mod's Version
        private const string Version = "1.0.0.0"; // What version are we on (major.minor.patch.build)

        void Awake()
        {
            // The Harmony instance ID is ModId, and PatchAll scans the executing assembly for
            // patch classes.
            new Harmony(ModId).PatchAll();
        }
    }
}
