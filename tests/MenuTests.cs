/*
 * Drives the main menu, tutorial, pause and end panels, language switching and saved data,
 * starting in the MainMenu scene unless StartPlaying is called first. Saved progress is read from
 * SaveManager.Instance and from save.json in DataDir. Calling Program.Start again shows what
 * survives a restart. Hidden reaches buttons that are inactive, and WaitUntil polls once per
 * simulated second. Several tests raise events or write files directly instead of playing through,
 * to reach end panels or broken saves quickly.
 */
using System;
using System.IO;
using System.Linq;
using Core.Data;
using Core.Events;
using Core.Localization;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Menus, tutorial, pause, end panels, language, saved data.
    /// </summary>
    public class MenuTests : Play
    {
        /// <summary>
        /// Uses the engine's active scene, which changes only once a pending load has run.
        /// </summary>
        private static string Scene => SceneManager.GetActiveScene().name;

        /// <summary>
        /// Reads the data held in memory, not the file on disk.
        /// </summary>
        private static bool Completed => SaveManager.Instance.Data.Gameplay.hasCompletedTutorial;

        /// <summary>
        /// Passing true includes inactive children, so a hidden button can still be inspected.
        /// Single throws if there is no such button or more than one.
        /// </summary>
        private static Button Hidden(string name) =>
            Find<Transform>("TutorialPanel").GetComponentsInChildren<Button>(true).Single(b => b.name == name);

        private static void WaitUntil(Func<bool> done, int seconds)
        {
            // At most seconds waits of 1 s. The final assert gives a clear message if the
            // condition never holds.
            for (int i = 0; i < seconds && !done(); i++) Do("wait 1");
            Assert.True(done(), "still waiting after " + seconds + " s");
        }

        /// <summary>Lets the enemies kill the mother, until the game-over panel takes clicks.</summary>
        private static void Lose() => WaitUntil(() => Shown("GameOverPanel") && Find<CanvasGroup>("GameOverPanel").interactable, 60);

        /// <summary>
        /// Sorting by instance ID keeps the arrays lined up element by element between calls.
        /// </summary>
        private static Vector3[] EnemyPositions() => All<EnemyUnit>().OrderBy(e => e.GetInstanceID()).Select(e => e.transform.position).ToArray();

        [Fact]
        public void MainMenuSettingsBackAndQuit()
        {
            Assert.False(Shown("SettingsPanel"));
            Do("press SettingsButton");
            Assert.True(Shown("SettingsPanel"));
            Do("press BackButton");
            Assert.False(Shown("SettingsPanel"));
            Assert.False(Engine.QuitRequested);
            // Calling Program.Execute directly lets the test check its result, which is false for
            // this press.
            Assert.False(Program.Execute("press QuitButton"));
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void PlayShowsTheTutorialWhichPagesAndClosesIntoTheFirstWave()
        {
            Do("press PlayButton");
            Assert.Equal("Game", Scene);
            Assert.Equal("1/3", Text("PageCounter"));
            Assert.Equal("Feed the Colony", Text("TutorialTitle"));
            // UI rule: Back hidden on page 1; global rule: Back not interactable there.
            Assert.False(Shown("PrevButton"));
            Assert.False(Hidden("PrevButton").interactable);
            Assert.True(Shown("NextButton") && Shown("SkipButton") && !Shown("CloseButton"));

            Do("press NextButton");
            Assert.Equal("2/3", Text("PageCounter"));
            Assert.Equal("Spread", Text("TutorialTitle"));
            Assert.True(Find<Button>("PrevButton").interactable);
            Do("press NextButton"); // within 0.15 s: ignored
            Assert.Equal("2/3", Text("PageCounter"));
            // 0.2 s is more than the 0.15 s guard, so this press counts.
            Do("wait 0.2", "press PrevButton");
            Assert.Equal("1/3", Text("PageCounter"));
            Do("wait 0.2", "press NextButton", "wait 0.2", "press NextButton");
            Assert.Equal("3/3", Text("PageCounter"));
            Assert.Equal("Survive", Text("TutorialTitle"));
            Assert.True(Shown("CloseButton") && !Shown("NextButton") && !Shown("SkipButton"));
            // No enemies appear while the tutorial is open.
            Assert.Null(All<EnemyUnit>().FirstOrDefault());
            Assert.False(Completed);

            // The 3 s wait gives the first wave time to start.
            Do("press CloseButton", "wait 3");
            Assert.False(Shown("TutorialPanel"));
            Assert.True(Completed);
            // Spaces are removed so the check does not depend on how the JSON is formatted.
            Assert.Contains("\"hasCompletedTutorial\":true", File.ReadAllText(Path.Combine(DataDir, "save.json")).Replace(" ", ""));
            Assert.Equal("1 / 2", Text("WaveValue"));
            Assert.NotEmpty(All<EnemyUnit>());
        }

        [Fact]
        public void SkipOnTheFirstPageCompletesTheTutorialAndStartsPlay()
        {
            Do("press PlayButton", "press SkipButton", "wait 3");
            Assert.False(Shown("TutorialPanel"));
            Assert.True(Completed);
            Assert.Equal("1", Text("StageValue"));
            Assert.NotEmpty(All<EnemyUnit>());
        }

        [Fact]
        public void TutorialCompletionIsKeptAcrossRuns()
        {
            StartPlaying();
            // Restarts in the main menu with data loaded from disk.
            Program.Start();
            Assert.True(Completed);
            Do("press PlayButton", "press NextButton", "wait 0.2", "press NextButton");
            Assert.Equal("3/3", Text("PageCounter"));
            // Once the tutorial is completed, Skip is also shown on the last page, unlike on the
            // first run.
            Assert.True(Shown("SkipButton") && Shown("CloseButton"));
            Do("press SkipButton", "wait 3");
            Assert.False(Shown("TutorialPanel"));
            Assert.NotEmpty(All<EnemyUnit>());
        }

        [Fact]
        public void BrokenOrEmptySaveFilesGiveFreshData()
        {
            Directory.CreateDirectory(DataDir);
            // The contents are a JSON null, a null Gameplay section and unparsable text. Each must
            // still give Gameplay data with the tutorial not completed.
            foreach (string content in new[] { "null", "{\"Gameplay\":null}", "{ not json" })
            {
                File.WriteAllText(Path.Combine(DataDir, "save.json"), content);
                Program.Start();
                Assert.NotNull(SaveManager.Instance.Data.Gameplay);
                Assert.False(Completed);
            }
            // Checked once, after all three files, since at least one of them must have logged a
            // read failure.
            Assert.True(Logged("[SaveManager] Could not read"));
            StartPlaying();
            // After a real session the file is valid again and is read back.
            Program.Start();
            Assert.True(Completed);
        }

        [Fact]
        public void AFailedSaveStillClosesTheTutorialAndStartsPlay()
        {
            // The data folder is a file, so the save cannot be written.
            Directory.CreateDirectory(Path.GetDirectoryName(DataDir));
            // A file at the data folder's path makes writing the save fail. The finally block
            // removes it so later tests can use the folder.
            File.WriteAllText(DataDir, "");
            try
            {
                Program.Start();
                Do("press PlayButton", "press SkipButton", "wait 3");
                Assert.True(Logged("[SaveManager] Could not write"));
                Assert.False(Shown("TutorialPanel"));
                Assert.NotEmpty(All<EnemyUnit>());
            }
            finally { File.Delete(DataDir); }
        }

        [Fact]
        public void GameOverRestartReloadsTheGameAndMenuReturns()
        {
            StartPlaying();
            Lose();
            Do("press GameOverRestartButton");
            Assert.Equal("Game", Scene);
            Assert.False(Shown("GameOverPanel"));
            // A restart shows the tutorial again even though it is already completed.
            Assert.True(Shown("TutorialPanel"));
            Do("press SkipButton", "wait 1");
            Assert.NotNull(Mother);
            Lose();
            Do("press GameOverMenuButton");
            Assert.Equal("MainMenu", Scene);
            Do("press PlayButton");
            Assert.Equal("Game", Scene);
        }

        [Fact]
        public void VictoryButtonsRestartAndReturnToMenu()
        {
            StartPlaying();
            // Raising the event directly forces a victory without any fighting.
            EventBus<GameOverEvent>.Raise(new GameOverEvent(true));
            Do("wait 2", "press VictoryRestartButton");
            Assert.Equal("Game", Scene);
            Assert.False(Shown("VictoryPanel"));
            Assert.True(Shown("TutorialPanel"));
            StartPlaying();
            EventBus<GameOverEvent>.Raise(new GameOverEvent(true));
            Do("wait 2", "press VictoryMenuButton");
            Assert.Equal("MainMenu", Scene);
        }

        [Fact]
        public void PauseStopsEnemiesResumeAndToggleRestoreAndMenuUnpauses()
        {
            StartPlaying();
            // Gives enemies time to spawn and start moving, so the pause has something to freeze.
            Do("wait 3");
            Do("press PauseButton");
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Shown("PausePanel"));
            Vector3[] before = EnemyPositions();
            Assert.NotEmpty(before);
            Do("wait 1");
            // At time scale 0 no enemy moves during a second of waiting.
            Assert.Equal(before, EnemyPositions());

            Do("press ResumeButton", "wait 0.5");
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Shown("PausePanel"));
            Assert.NotEqual(before, EnemyPositions());

            // Pressing PauseButton twice toggles the pause off again.
            Do("press PauseButton", "press PauseButton");
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Shown("PausePanel"));
            Do("press PauseButton", "press MainMenuButton");
            Assert.Equal("MainMenu", Scene);
            // Leaving for the menu from the pause panel restores normal time.
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void RussianRedrawsTextsAndHighlightsItsButton()
        {
            Do("press SettingsButton");
            Assert.Equal("Settings", Text("SettingsTitle"));
            // The selected language's button is green and the other is white.
            Assert.Equal(Color.green, Find<Button>("EnglishButton").colors.normalColor);
            Assert.Equal(Color.white, Find<Button>("RussianButton").colors.normalColor);

            Do("press RussianButton");
            Assert.Equal("Настройки", Text("SettingsTitle"));
            Assert.Equal(Color.white, Find<Button>("EnglishButton").colors.normalColor);
            Assert.Equal(Color.green, Find<Button>("RussianButton").colors.normalColor);

            Do("press BackButton", "press PlayButton");
            Assert.Equal("Накорми колонию", Text("TutorialTitle"));
            Do("press NextButton");
            Assert.Equal("Разрастайся", Text("TutorialTitle"));

            // Back in a new menu the choice and its highlight are kept.
            Do("press SkipButton", "press PauseButton", "press MainMenuButton", "press SettingsButton");
            Assert.Equal("Настройки", Text("SettingsTitle"));
            Assert.Equal(Color.green, Find<Button>("RussianButton").colors.normalColor);
            Do("press EnglishButton");
            Assert.Equal("Settings", Text("SettingsTitle"));
            Assert.Equal(Color.green, Find<Button>("EnglishButton").colors.normalColor);
        }

        [Fact]
        public void LanguageSwitchRaisesOneEventPerChangeAndUnknownKeysShowTheKey()
        {
            int raised = 0;
            // The handler adds 1 for Russian and 100 for any other language. A total of 1
            // therefore shows exactly one event, carrying Russian, and that the second press of
            // the same button raised nothing.
            IEventBinding<LanguageChangedEvent> binding = EventBus<LanguageChangedEvent>.Bind(e => raised += e.NewLanguage == Language.Russian ? 1 : 100);
            try
            {
                Do("press SettingsButton", "press RussianButton", "press RussianButton");
                Assert.Equal(1, raised);
                Assert.Equal(Language.Russian, LocalizationManager.Instance.CurrentLanguage);
                // An unknown key comes back unchanged as its own text.
                Assert.Equal("no.such.key", LocalizationManager.Instance.GetText("no.such.key"));
                Assert.Equal("Шипы", LocalizationManager.Instance.GetText("mutation.spikes.title"));
            }
            finally { binding.Unbind(); }
        }

        [Fact]
        public void QualityTextShowsAfterHalfASecond()
        {
            Do("press PlayButton", "wait 0.4");
            // Still empty 0.4 s after loading, and filled in by 0.6 s.
            Assert.Equal("", Text("QualityText"));
            Do("wait 0.2");
            Assert.Contains("QUALITY SETTINGS DEBUG", Text("QualityText"));
            Assert.Contains("Screen Resolution:</b> 1920x1080", Text("QualityText"));
        }

        [Fact]
        public void TextJobDisablersSwitchTheTextJobsOffAtBoot()
        {
            // Finds the internal text job type by name through reflection. Its static enabled
            // property must be false after boot.
            var jobs = typeof(UnityEngine.UIElements.UIDocument).Assembly.GetType("UnityEngine.UIElements.UITKTextJobSystem");
            Assert.False((bool)jobs.GetProperty("enabled").GetValue(null));
            Assert.True(Logged("[Log] UITextJobFixer: disabled UITK text jobs via enabled property."));
            Assert.True(Logged("[Log] UITK Text Job System disabled successfully."));
            // Both success messages must be logged and neither component may log a warning.
            Assert.False(Logged("[Warning] UITextJobFixer") || Logged("[Warning] UITK Text Job System"));
        }
    }
}
