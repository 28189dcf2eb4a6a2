using System;
using System.Collections.Generic;
using System.IO;
using Core;
using Core.Audio;
using Core.Data;
using Core.Localization;
using Core.Pooling;
using TMPro;
using UI;
using UI.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UIElements;
using static Host.Wiring;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;

namespace Host
{
    /// <summary>
    /// The two scenes as the editor would save them, with the inspector's wiring.
    /// </summary>
    public static class Scenes
    {
        public static void MainMenu(Assets assets)
        {
            var document = Obj("MainMenu").AddComponent<UIDocument>();
            document.visualTreeAsset = VisualTreeAsset.LoadFromFile(Path.Combine(AppContext.BaseDirectory, "UI", "MainMenu.uxml"));
            Set(document.gameObject.AddComponent<MainMenuController>(), "_uiDocument", document);

            Obj("SaveManager").AddComponent<SaveManager>();
            Obj("LocalizationManager").AddComponent<LocalizationManager>();
            Obj("AudioManager").AddComponent<AudioManager>();
            Obj("SceneLoader").AddComponent<SceneLoader>();
            Obj("EventSystem").AddComponent<EventSystem>();

            Transform canvas = Canvas();
            GameObject settings = Ui("SettingsPanel", canvas, false);
            Text("SettingsTitle", settings.transform).gameObject.AddComponent<LocalizedText>().LocalizationKey = "ui.settings";
            var switcher = settings.AddComponent<Examples.LanguageSwitcherExample>();
            Set(switcher, "_englishButton", Button("EnglishButton", settings.transform, "English"));
            Set(switcher, "_russianButton", Button("RussianButton", settings.transform, "Русский"));
            Button("BackButton", settings.transform, "Back", () => settings.SetActive(false));

            Set(Obj("UnifiedUI").AddComponent<UnifiedUIController>(), "_settingsPanel", settings);
        }

        public static void Game(Assets assets)
        {
            GameConfig config = assets.Config;
            var cameraObject = Obj("Main Camera", null, 0f, 0f);
            cameraObject.tag = "MainCamera";
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
            var camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 10f;

            Obj("[PLAYER_START]");
            Obj("[ENVIRONMENT]");

            var spawnGroups = new List<StageSpawnGroup>();
            Vector2[][] points =
            {
                new[] { new Vector2(-15f, 0f), new Vector2(15f, 5f) },
                new[] { new Vector2(15f, -6f), new Vector2(-15f, 6f) },
                new[] { new Vector2(0f, 9f), new Vector2(-15f, -8f), new Vector2(15f, 8f) },
            };
            Transform spawnRoot = Obj("SpawnPoints").transform;
            for (int s = 0; s < points.Length; s++)
            {
                var group = new StageSpawnGroup { stage = assets.Stages[s], spawnPoints = new Transform[points[s].Length] };
                for (int i = 0; i < points[s].Length; i++)
                {
                    group.spawnPoints[i] = Obj($"Spawn {s + 1}.{i + 1}", spawnRoot, points[s][i].x, points[s][i].y).transform;
                }
                spawnGroups.Add(group);
            }

            Set(Obj("BiomassManager").AddComponent<BiomassManager>(), "_config", config);
            Obj("ColonyManager").AddComponent<ColonyManager>();
            var waves = Obj("WaveManager").AddComponent<WaveManager>();
            Set(waves, "allStages", new List<StageConfig>(assets.Stages));
            Set(waves, "stageSpawnGroups", spawnGroups);
            Obj("PoolManager").AddComponent<PoolManager>();
            var upgrades = Obj("UpgradeManager").AddComponent<Gameplay.Upgrades.UpgradeManager>();
            Set(upgrades, "_config", config);
            Set(upgrades, "_mutations", new List<MutationConfig>(assets.Mutations));
            Obj("DamagePopupManager").AddComponent<DamagePopupManager>().damagePopupPrefab = assets.DamagePopup;
            Obj("EventSystem").AddComponent<EventSystem>();
            var settings = Obj("GameSettings").AddComponent<GameSettingsController>();

            Transform canvas = Canvas();
            var fade = Ui("FadeImage", canvas).AddComponent<Image>();
            fade.color = new Color(0f, 0f, 0f, 0f);
            fade.raycastTarget = false;
            Set(Obj("EnvironmentManager").AddComponent<EnvironmentManager>(), "_backgroundFadeImage", fade);

            var unified = Obj("UnifiedUI").AddComponent<UnifiedUIController>();

            // HUD
            GameObject hud = Ui("HUD", canvas);
            var hudGroup = hud.AddComponent<CanvasGroup>();
            var hudController = hud.AddComponent<GameHUDController>();
            Set(hudController, "_config", config);
            Set(hudController, "_biomassValueText", Text("BiomassValue", hud.transform));
            Set(hudController, "_stageValueText", Text("StageValue", hud.transform));
            Set(hudController, "_waveValueText", Text("WaveValue", hud.transform));
            Set(hudController, "_colonyCostValueText", Text("ColonyCostValue", hud.transform));
            Set(hudController, "_canvasGroup", hudGroup);
            Button shopButton = Button("ShopButton", hud.transform, "Upgrades", unified.OpenUpgradeShop);
            var hover = shopButton.gameObject.AddComponent<Template.UI.UIHoverEffect>();
            var enter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            enter.callback.AddPersistentListener(_ => hover.SetHoverState());
            var exit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            exit.callback.AddPersistentListener(_ => hover.SetNormalState());
            shopButton.gameObject.AddComponent<EventTrigger>().triggers.AddRange(new[] { enter, exit });

            GameObject pausePanel = Ui("PausePanel", canvas, false);
            Button("PauseButton", hud.transform, "Pause", settings.TogglePause, () => pausePanel.SetActive(Time.timeScale == 0f));
            Button("ResumeButton", pausePanel.transform, "Resume", settings.ResumeGame, () => pausePanel.SetActive(false));
            Button("MainMenuButton", pausePanel.transform, "Main menu", settings.ReturnToMainMenu);

            Set(hudController, "_victoryPanel", EndPanel("Victory", canvas, "Victory!"));
            Set(hudController, "_gameOverPanel", EndPanel("GameOver", canvas, "The colony is dead"));

            Set(unified, "_hudPanel", hud);
            Set(unified, "_settingsPanel", pausePanel);
            Set(unified, "_upgradeShop", Shop(canvas, config, unified));
            TutorialPanel(canvas, assets.Tutorial);

            var cursor = Obj("Cursor").AddComponent<CursorController>();
            Set(cursor, "config", config);
            Set(cursor, "cursorSprite", Sprite("CursorSprite", cursor.transform, assets.BlankSprite("cursor")));
            Set(cursor, "ghostSprite", Sprite("BuildGhost", cursor.transform, assets.BlankSprite("ghost")));

            var input = Obj("PlayerInput").AddComponent<PlayerInputController>();
            Set(input, "mainCamera", camera);
            Set(input, "config", config);

            var audioDebugger = Obj("AudioDebugger").AddComponent<AudioDebugger>();
            audioDebugger.TestSFX = assets.TestSfx;
            audioDebugger.TestMusic = assets.TestMusic;
            Set(Obj("QualityDebugger").AddComponent<QualitySettingsDebugger>(), "debugText", Text("QualityText", canvas));
        }

        private static Transform Canvas()
        {
            GameObject canvas = Ui("Canvas", null);
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<GraphicRaycaster>();
            return canvas.transform;
        }

        private static SpriteRenderer Sprite(string name, Transform parent, Sprite sprite)
        {
            var renderer = Obj(name, parent).AddComponent<SpriteRenderer>();
            renderer.sprite = sprite;
            return renderer;
        }

        private static GameObject EndPanel(string name, Transform canvas, string title)
        {
            GameObject panel = Ui(name + "Panel", canvas, false);
            var group = panel.AddComponent<CanvasGroup>();
            GameObject card = Ui(name + "Card", panel.transform);
            Text(name + "Title", card.transform, title);
            var result = panel.AddComponent<GameResultUI>();
            Button(name + "RestartButton", card.transform, "Restart", result.RestartGame);
            Button(name + "MenuButton", card.transform, "Main menu", result.ReturnToMenu);
            var animator = panel.AddComponent<EndGamePanelAnimator>();
            Set(animator, "_mainGroup", group);
            Set(animator, "_windowCard", card.transform);
            return panel;
        }

        private static UpgradeUIController Shop(Transform canvas, GameConfig config, UnifiedUIController unified)
        {
            GameObject shop = Ui("UpgradeShop", canvas, false);
            shop.AddComponent<CanvasGroup>();
            GameObject panel = Ui("ShopPanel", shop.transform);
            ((RectTransform)panel.transform).sizeDelta = new Vector2(800f, 600f);
            var controller = shop.AddComponent<UpgradeUIController>();
            Set(controller, "config", config);
            Set(controller, "_mainPanelRect", panel.transform);

            var rows = new List<CanvasGroup>();
            foreach (string stat in new[] { "Damage", "Speed", "Range", "Health" })
            {
                GameObject row = Ui(stat + "Row", panel.transform);
                rows.Add(row.AddComponent<CanvasGroup>());
                string field = "_" + stat.ToLowerInvariant();
                Set(controller, field + "LevelValueText", Text(stat + "Level", row.transform));
                Set(controller, field + "PriceText", Text(stat + "Price", row.transform));
                Set(controller, field + "BuyButton", Button(stat + "BuyButton", row.transform, "Buy " + stat));
            }
            Set(controller, "_elementsToAnimate", rows.ToArray());

            GameObject section = Ui("MutationSection", panel.transform);
            Set(controller, "_mutationSectionGroup", section.AddComponent<CanvasGroup>());
            var slots = new UpgradeUIController.MutationSlotReference[2];
            for (int i = 0; i < slots.Length; i++)
            {
                GameObject container = Ui($"MutationSlot{i + 1}", section.transform);
                slots[i] = new UpgradeUIController.MutationSlotReference
                {
                    container = container,
                    iconImage = Ui($"MutationIcon{i + 1}", container.transform).AddComponent<Image>(),
                    nameLocalizer = Text($"MutationName{i + 1}", container.transform).gameObject.AddComponent<LocalizedText>(),
                    priceText = Text($"MutationPrice{i + 1}", container.transform),
                    buyButton = Button($"MutationBuyButton{i + 1}", container.transform, "Mutate"),
                };
            }
            Set(controller, "mutationSlots", slots);
            Button("CloseShopButton", panel.transform, "Close", unified.CloseUpgradeShop);
            return controller;
        }

        private static void TutorialPanel(Transform canvas, TutorialConfig tutorial)
        {
            GameObject panel = Ui("TutorialPanel", canvas);
            panel.AddComponent<CanvasGroup>();
            var title = Text("TutorialTitle", panel.transform).gameObject.AddComponent<LocalizedText>();
            var content = Text("TutorialContent", panel.transform).gameObject.AddComponent<LocalizedText>();
            TextMeshProUGUI counter = Text("PageCounter", panel.transform);
            Button next = Button("NextButton", panel.transform, "Next");
            Button prev = Button("PrevButton", panel.transform, "Back");
            Button close = Button("CloseButton", panel.transform, "Play");
            Button skip = Button("SkipButton", panel.transform, "Skip");
            // The overlay carries both tutorial controllers: the UI one and the older global one.
            foreach (MonoBehaviour controller in new MonoBehaviour[] { panel.AddComponent<UI.TutorialController>(), panel.AddComponent<global::TutorialController>() })
            {
                Set(controller, "_config", tutorial);
                Set(controller, "_titleText", title);
                Set(controller, "_contentText", content);
                Set(controller, "_nextButton", next);
                Set(controller, "_prevButton", prev);
                Set(controller, "_closeButton", close);
                Set(controller, "_skipButton", skip);
                Set(controller, "_pageCounterText", counter);
            }
        }
    }
}
