/*
 * Base for the game's end-to-end tests: each instance points GAME_DATA_DIR at its own temporary
 * folder, starts the host program, and on Dispose resets the engine and deletes that folder. Tests
 * drive the game only through text commands passed to Program.Execute. They then read back scene
 * objects, biomass, and recorded log and audio lines through the static helpers. Parallel runs are
 * switched off for the whole assembly, since the environment variable is process-wide and the
 * helpers reach static state.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test plays the host's scenes from a fresh start, with its own save folder.
    /// </summary>
    public abstract class Play : IDisposable
    {
        /// <summary>
        /// Unique per instance: the GUID in "N" form is 32 hex digits with no hyphens.
        /// </summary>
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

        protected Play()
        {
            // Set before Program.Start so that start-up already sees this test's folder.
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
            Program.Start();
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            // Removes the saves recursively; the check covers a run that never created the folder.
            if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
        }

        protected static void Do(params string[] commands)
        {
            // Commands run in the order given, each passed whole to Program.Execute.
            foreach (string command in commands) Program.Execute(command);
        }

        /// <summary>
        /// Play from the menu, skip the tutorial and let the first stage begin.
        /// </summary>
        protected static void StartPlaying()
        {
            Do("press PlayButton", "press SkipButton", "wait 0.1");
        }

        protected static T Find<T>(string name) where T : Component
        {
            GameObject go = GameObject.Find(name);
            // Fails with the object's name instead of a null reference at GetComponent.
            Assert.True(go != null, name + " is not on screen");
            return go.GetComponent<T>();
        }

        /// <summary>
        /// Invariant formatting keeps a dot as the decimal mark: (4.5, -3, 0) becomes "click 4.5
        /// -3", and z is dropped.
        /// </summary>
        protected static void At(string command, Vector3 p) => Do(FormattableString.Invariant($"{command} {p.x} {p.y}"));

        /// <summary>
        /// Includes inactive children and takes the first Image found, which tests treat as the
        /// owner's bar.
        /// </summary>
        protected static UnityEngine.UI.Image Bar(Component owner) => owner.GetComponentInChildren<UnityEngine.UI.Image>(true);

        protected static string Text(string name) => Find<TMP_Text>(name).text;

        protected static bool Shown(string name) => GameObject.Find(name) != null;

        protected static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);

        protected static int Biomass => BiomassManager.Instance.CurrentBiomass;

        /// <summary>
        /// Single throws unless exactly one colony is the mother.
        /// </summary>
        protected static Colony Mother => All<Colony>().Single(c => c.IsMother);

        protected static bool Logged(string part) => Debug.Lines.Any(l => l.Contains(part));

        protected static bool Sounded(string part) => AudioSource.Played.Any(l => l.Contains(part));

        protected static int Count(string sound) => AudioSource.Played.Count(l => l.Contains(sound));
    }
}
