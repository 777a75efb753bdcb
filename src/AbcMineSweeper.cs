/*
 * Removes leftover mines when a battle ends or the active scene changes. One persistent sweeper
 * object reads the game's battle flag each frame. When the flag goes from true to false, it
 * destroys every object carrying a MineInstance and any object named exactly like the mine
 * template. Ensure creates the sweeper on its first call and hooks the scene event.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TeldaRa
{
    // A cleanup MonoBehaviour that ensures no mines remain when the battle ends
    [DefaultExecutionOrder(-5000)]
    internal class AbcMineSweeper : MonoBehaviour
    {
        private static AbcMineSweeper _instance;
        private bool _wasBattle;

        public static void Ensure()
        {
            if (_instance != null) return;
            var go = new GameObject("ABB_MineSweeper");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<AbcMineSweeper>();
            // Registered only on the first Ensure, so the handler is not added twice.
            SceneManager.activeSceneChanged += (_, __) => KillAllMines();
        }

        private void Update()
        {
            bool isBattle = false;
            try 
            { 
                isBattle = GameManager.instance != null && GameManager.instance.battleOngoing; 
            }
            catch { }
            
            // A failed read counts as no battle, so an exception right after a battle frame also
            // starts a sweep.
            if (_wasBattle && !isBattle) KillAllMines();
            _wasBattle = isBattle;
        }

        private static void KillAllMines()
        {
            // Check for MineInstance components
            foreach (var c in Resources.FindObjectsOfTypeAll<MonoBehaviour>())
            {
                if (c == null) continue;

                var t = c.GetType();
                if (t != null && t.Name == "MineInstance")
                {
                    Destroy(c.gameObject);
                }
            }

            // Check GameObjects by name
            foreach (var go in Resources.FindObjectsOfTypeAll<GameObject>())
            {
                if (go != null && go.name == MineFactory.MineName)
                {
                    Destroy(go);
                }
            }
        }
    }
}
