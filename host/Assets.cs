using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Wiring;

namespace Host
{
    /// <summary>
    /// The assets the editor would hold: configs, blank clips and sprites, and the prefabs.
    /// </summary>
    public class Assets
    {
        public const int ColonyLayer = 8, ObstacleLayer = 9, EnemyLayer = 10;

        public readonly GameConfig Config = ScriptableObject.CreateInstance<GameConfig>();
        public readonly TutorialConfig Tutorial = ScriptableObject.CreateInstance<TutorialConfig>();
        public readonly List<StageConfig> Stages = new List<StageConfig>();
        public readonly List<MutationConfig> Mutations = new List<MutationConfig>();
        public readonly Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();
        public GameObject MotherColony, DroneColony, Tentacle, Crawler, Brute, Slime, DamagePopup, Vfx;
        public AudioClip TestSfx = Clip("test_sfx"), TestMusic = Clip("test_music");

        public Assets()
        {
            GameConfig c = Config;
            c.obstructionLayer = (1 << ColonyLayer) | (1 << ObstacleLayer);
            c.enemyLayer = 1 << EnemyLayer;
            c.tentacleShootSound = Clip("tentacle_shoot");
            c.tentacleHitSound = Clip("tentacle_hit");
            c.enemyDeathSound = Clip("enemy_death");
            c.colonySpawnSound = Clip("colony_spawn");
            c.colonyDeathSound = Clip("colony_death");
            c.notEnoughBiomassSound = Clip("not_enough_biomass");
            c.uiClickSound = Clip("ui_click");
            c.upgradeBuySound = Clip("upgrade_buy");
            c.victorySound = Clip("victory");
            c.defeatSound = Clip("defeat");
            c.mainMenuMusic = Clip("main_menu_music");

            Vfx = Engine.CreatePrefab("VFX");
            c.tentacleImpactVFX = c.enemyDeathVFX = c.colonyDeathVFX = c.colonyExplosionVFX = Vfx;

            Tentacle = Engine.CreatePrefab("Tentacle");
            Tentacle.AddComponent<Tentacle>();
            DroneColony = Colony("DroneColony", false);
            MotherColony = Colony("MotherColony", true);
            c.droneColonyPrefab = DroneColony;
            foreach (GameObject prefab in new[] { DroneColony, MotherColony })
            {
                Set(prefab.GetComponent<Colony>(), "colonyPrefab", DroneColony);
            }

            Slime = Engine.CreatePrefab("SlimeProjectile");
            Slime.AddComponent<SpriteRenderer>().sprite = BlankSprite("slime");
            Circle(Slime, 0.2f, 0, true);
            Slime.AddComponent<SlimeProjectile>();
            c.slimeProjectilePrefab = Slime;

            DamagePopup = Engine.CreatePrefab("DamagePopup");
            var popupText = DamagePopup.AddComponent<TextMeshPro>();
            Set(DamagePopup.AddComponent<DamagePopup>(), "_textMesh", popupText);

            Crawler = Enemy("Crawler", 2f, 5f, 10f, 10);
            Brute = Enemy("Brute", 1.2f, 12f, 30f, 25);

            for (int i = 1; i <= 3; i++)
            {
                Tutorial.pages.Add(new TutorialConfig.TutorialPageData { titleKey = $"tutorial_{i}_title", contentKey = $"tutorial_{i}_content" });
            }

            Stages.Add(Stage("Swamp", new Vector2(-7f, 0f),
                Wave(Group(Crawler, 3, 2f, 0f)),
                Wave(Group(Crawler, 3, 1.5f, 0f), Group(Brute, 1, 1f, 1f))));
            Stages.Add(Stage("Caves", new Vector2(7f, -3f),
                Wave(Group(Crawler, 4, 1.5f, 0f)),
                Wave(Group(Brute, 2, 2f, 0f))));
            Stages.Add(Stage("Hive", new Vector2(0f, 5f),
                Wave(Group(Crawler, 5, 1f, 0f)),
                Wave(Group(Brute, 3, 1.5f, 0f), Group(Crawler, 3, 1f, 0f))));

            string[] ids = { "spikes", "lastgift", "doubleblow", "autoshoot", "vampirism", "photosynthesis" };
            int[] prices = { 40, 40, 60, 60, 50, 50 };
            for (int i = 0; i < ids.Length; i++)
            {
                var m = ScriptableObject.CreateInstance<MutationConfig>();
                m.name = m.id = "mutation." + ids[i];
                m.titleKey = m.id + ".title";
                m.descKey = m.id + ".desc";
                m.icon = BlankSprite(ids[i]);
                m.price = prices[i];
                Mutations.Add(m);
            }
        }

        public static AudioClip Clip(string name)
        {
            return AudioClip.Create(name, 1, 1, 44100, false);
        }

        public Sprite BlankSprite(string name)
        {
            if (!Sprites.TryGetValue(name, out var sprite))
            {
                sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                Sprites[name] = sprite;
            }
            return sprite;
        }

        /// <summary>
        /// A prefab part: a child that is an asset too.
        /// </summary>
        public static GameObject Part(GameObject parent, string name, float x = 0f, float y = 0f)
        {
            GameObject go = Engine.CreatePrefab(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = new Vector3(x, y, 0f);
            return go;
        }

        private HealthBar Bar(GameObject owner)
        {
            GameObject bar = Part(owner, "HealthBar", 0f, 0.8f);
            GameObject content = Part(bar, "Bar");
            var fill = content.AddComponent<Image>();
            var healthBar = bar.AddComponent<HealthBar>();
            Set(healthBar, "content", content);
            Set(healthBar, "fillImage", fill);
            return healthBar;
        }

        private GameObject Colony(string name, bool mother)
        {
            GameObject go = Engine.CreatePrefab(name);
            go.AddComponent<SpriteRenderer>().sprite = BlankSprite(name);
            Circle(go, 0.5f, ColonyLayer);
            var colony = go.AddComponent<Colony>();
            Set(colony, "_isMother", mother);
            Set(colony, "_healthBar", Bar(go));
            Set(colony, "config", Config);
            Set(colony, "tentaclePrefab", Tentacle.GetComponent<Tentacle>());
            return go;
        }

        private GameObject Enemy(string name, float speed, float damage, float health, int reward)
        {
            GameObject go = Engine.CreatePrefab(name);
            go.AddComponent<SpriteRenderer>().sprite = BlankSprite(name);
            Circle(go, 0.4f, EnemyLayer);
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<GroundMover>().obstacleLayer = 1 << ObstacleLayer;
            go.AddComponent<EvasiveMover>();
            var unit = go.AddComponent<EnemyUnit>();
            unit.moveSpeed = speed;
            unit.damage = damage;
            unit.maxHealth = health;
            unit.biomassReward = reward;
            Set(unit, "_healthBar", Bar(go));
            Set(unit, "_config", Config);
            return go;
        }

        private static EnemyGroup Group(GameObject prefab, int count, float interval, float delay)
        {
            return new EnemyGroup { enemyPrefab = prefab, count = count, spawnInterval = interval, startDelay = delay };
        }

        private static WaveData Wave(params EnemyGroup[] groups)
        {
            return new WaveData { enemyGroups = new List<EnemyGroup>(groups) };
        }

        private StageConfig Stage(string name, Vector2 rock, params WaveData[] waves)
        {
            var stage = ScriptableObject.CreateInstance<StageConfig>();
            stage.name = stage.stageName = name;
            stage.waves = new List<WaveData>(waves);
            stage.stageMusic = Clip(name + "_music");
            Set(stage, "_colonyPrefab", MotherColony);

            stage.environmentPrefab = Engine.CreatePrefab("Environment " + name);
            GameObject obstacle = Part(stage.environmentPrefab, "Rock", rock.x, rock.y);
            obstacle.AddComponent<SpriteRenderer>().sprite = BlankSprite("rock");
            Circle(obstacle, 1f, ObstacleLayer);
            return stage;
        }
    }
}
