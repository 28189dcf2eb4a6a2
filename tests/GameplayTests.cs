/*
 * Plays the Game scene through scripted commands: simulated waits, left and right clicks at world
 * points, and button presses. The tests then check HUD texts, sounds, logs, health bars and the
 * live objects that result. Near and Fight poll the enemies in small time steps. Fight also clicks
 * every enemy that comes within 4 units of any colony, so tests that must outlast enemy attacks,
 * such as reaching a new stage, rely on it. The assertions assume a fixed layout: the mother at
 * the origin, a rock around (-7, 0), and spawn objects named "Spawn stage.index". A second class
 * checks that EventBus handlers can unbind themselves and other handlers while an event is being
 * raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Events;
using Core.Pooling;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Waves, enemies, clicks, colonies and income, played through the Game scene.</summary>
    public class GameplayTests : Play
    {
        /// <summary>
        /// Leaves out the mother, so Length counts only the colonies the player has built.
        /// </summary>
        private static Colony[] Drones => All<Colony>().Where(c => !c.IsMother).ToArray();

        /// <summary>The first enemy that comes within 4 of the mother, past the rock.</summary>
        private static EnemyUnit Near()
        {
            // Checks up to 200 times, 0.05 s apart, so an enemy has about 10 s of simulated time
            // to arrive. The wait is the loop's step and runs only after a failed check.
            for (int i = 0; i < 200; i++, Do("wait 0.05"))
            {
                EnemyUnit e = All<EnemyUnit>().FirstOrDefault(x => x.transform.position.magnitude < 4f);
                if (e != null) return e;
            }
            throw new Exception("no enemy came near");
        }

        /// <summary>
        /// Every 0.25 s until done: shoots each enemy within 4 of a colony and checks that each
        /// newly active enemy stands at a spawn point of the stage the HUD shows.
        /// </summary>
        private static void Fight(Func<bool> done, float seconds = 60f)
        {
            // Enemies already active when the fight starts go into seen at once, so only enemies
            // that appear during the fight are checked against spawn points.
            var seen = new HashSet<EnemyUnit>(All<EnemyUnit>());
            // t counts simulated seconds and is checked before each step. A condition that already
            // holds costs no time. With seconds = 1 there are four steps (t = 0, 0.25, 0.5, 0.75)
            // before the timeout fires.
            for (float t = 0f; !done(); t += 0.25f)
            {
                Assert.True(t < seconds, "timed out");
                EnemyUnit[] enemies = All<EnemyUnit>();
                // Read once per step and used for every enemy first seen in that step.
                string stage = Text("StageValue");
                foreach (EnemyUnit e in enemies.Where(e => !seen.Contains(e)))
                {
                    Vector2 p = e.transform.position;
                    // Passes if at least one of "Spawn {stage}.1" to "Spawn {stage}.3" exists and
                    // lies within 1 unit of the enemy; for stage "2" these are "Spawn 2.1" to
                    // "Spawn 2.3". A name that finds nothing gives null, and the predicate skips
                    // it.
                    Assert.Contains(Enumerable.Range(1, 3).Select(i => GameObject.Find($"Spawn {stage}.{i}")),
                        s => s != null && Vector2.Distance(s.transform.position, p) < 1f);
                }
                // seen is replaced rather than added to. An instance that leaves All and later
                // comes back is therefore treated as new and is checked against the spawn points
                // again.
                seen = new HashSet<EnemyUnit>(enemies);
                // Any colony counts for the range, drones included. Each click aims at the enemy's
                // position at that moment.
                foreach (EnemyUnit e in enemies.Where(e => All<Colony>().Any(c => Vector2.Distance(c.transform.position, e.transform.position) < 4f)))
                {
                    At("click", e.transform.position);
                }
                Do("wait 0.25");
            }
        }

        [Fact]
        public void WavesAndStagesRunToVictory()
        {
            StartPlaying();
            Assert.Equal("1 / 2", Text("WaveValue"));
            // Builds one drone that must live through stage 1.
            Do("rclick -13 3", "wait 0.8");
            Assert.Single(Drones);

            // Wave 1 has three crawlers, one each 2 s; the first dying before the next spawns must not end it.
            Fight(() => Count("enemy_death") == 1, 1f);
            Fight(() => Count("enemy_death") >= 3);
            Assert.Empty(All<EnemyUnit>());
            Assert.Equal("1 / 2", Text("WaveValue"));
            // Wave 2 follows 3 s after the last death or after the wave's spawning ends (6 s in).
            float end = Mathf.Max(Time.time, 6.1f);
            Fight(() => Text("WaveValue") == "2 / 2");
            // The 0.8 s window around the 3 s delay allows for the 0.25 s polling step.
            Assert.InRange(Time.time - end, 2.6f, 3.4f);

            int drones = 0;
            // The second operand runs only while the stage is not yet "2". It stores the drone
            // count and is always false, so the loop ends only on the stage change. drones keeps
            // the count from the last step before stage 2.
            Fight(() => Text("StageValue") == "2" || (drones = Drones.Length) < 0);
            Assert.Equal(1, drones);
            Do("wait 0.1");
            // The wave counter starts again at 1 on the new stage.
            Assert.Equal("1 / 2", Text("WaveValue"));
            Assert.Equal(3f, Colony.StageHPMultiplier);
            // A maximum of 300 with a multiplier of 3 means a base of 100 (300 / 3). Assert.Single
            // also shows that the drone is gone and only the mother remains.
            Assert.Equal(300f, Assert.Single(All<Colony>()).maxHealth);
            Assert.True(Assert.Single(All<Colony>()).IsMother);

            Fight(() => Text("StageValue") == "3");
            Do("wait 0.1");
            Assert.Equal(1000f, Mother.maxHealth);
            Assert.False(Shown("VictoryPanel"));
            Fight(() => Shown("VictoryPanel"));
            Assert.True(Sounded("victory"));
            Assert.False(Shown("GameOverPanel"));
        }

        [Fact]
        public void CrawlerGoesRoundTheRockAndAttacksTheMother()
        {
            StartPlaying();
            // At start exactly one enemy exists, near (-15, 0), west of the rock, so it has to go
            // round the rock to reach the mother.
            EnemyUnit crawler = Assert.Single(All<EnemyUnit>());
            Assert.True(Vector2.Distance(crawler.transform.position, new Vector2(-15f, 0f)) < 0.5f);
            Image bar = Bar(Mother);
            float closest = float.MaxValue;
            // Runs until the mother's health bar appears, at most 200 steps of 0.05 s. closest
            // records the nearest approach to the rock's centre.
            for (int i = 0; i < 200 && !bar.gameObject.activeInHierarchy; i++)
            {
                Do("wait 0.05");
                closest = Mathf.Min(closest, Vector2.Distance(crawler.transform.position, new Vector2(-7f, 0f)));
            }
            Assert.True(closest > 1.35f, "crawler entered the rock: " + closest);
            Assert.True(crawler.transform.position.magnitude <= 1.5f);
            // One bite leaves the mother at 95% of her health.
            Assert.Equal(0.95f, bar.fillAmount, 3);

            // The bar hides 3 s after the last hit once the attackers are shot.
            float hit = Time.time;
            Fight(() => !bar.gameObject.activeInHierarchy, 3.5f);
            Assert.InRange(Time.time - hit, 2.9f, 3.4f);
            // The fill is unchanged, so no further bite landed while the attackers were being
            // shot.
            Assert.Equal(0.95f, bar.fillAmount, 3);
        }

        [Fact]
        public void AttackClickPaysKillsAndWarnsWhenShort()
        {
            StartPlaying();
            EnemyUnit crawler = Near();
            int before = Biomass;
            // Twice the crawler's position is a point farther out along the same line from the
            // origin. The shot aims past the crawler and must still hit it on the way, for 2
            // biomass.
            At("click", crawler.transform.position * 2f);
            Assert.Equal(before - 2, Biomass);
            Do("wait 0.9");
            Assert.False(crawler.gameObject.activeInHierarchy);
            Assert.True(Sounded("enemy_death"));
            // A net gain of 8 or 9 is the kill reward minus the 2 paid. The range allows for
            // income that may come in during the 0.9 s wait.
            Assert.InRange(Biomass - before, 8, 9);

            while (Biomass >= 2) Do("click 5 -5");
            before = Biomass;
            int shots = Count("tentacle_shoot");
            // With less than 2 left, a click must neither charge, nor shoot, but must play the
            // warning sound.
            Do("click 5 -5");
            Assert.Equal(before, Biomass);
            Assert.Equal(shots, Count("tentacle_shoot"));
            Assert.True(Sounded("not_enough_biomass"));
        }

        [Fact]
        public void ATentacleEndsOnceAtTheRockAndHitsItsTargetOnce()
        {
            StartPlaying();
            // The head reaches its end on the frame the line first touches the rock: it stops there.
            Do("click -5.95 0", "wait 0.5");
            Assert.False(Sounded("tentacle_hit"));
            Do("click 5 -5", "click 5 -6");
            // Only the two new tentacles remain, which shows the first one has already ended.
            Assert.Equal(2, All<Tentacle>().Length);

            // A drone's shot (half of 10) at the crawler biting it hits once, along the line or at the end.
            Do("rclick -10 3", "wait 1");
            Colony drone = Assert.Single(Drones);
            EnemyUnit crawler = null;
            for (int i = 0; i < 200 && crawler == null; i++, Do("wait 0.05"))
            {
                // An enemy within 1.5 of the drone is taken to be biting it.
                crawler = All<EnemyUnit>().FirstOrDefault(e => Vector2.Distance(e.transform.position, drone.transform.position) < 1.5f);
            }
            At("click", crawler.transform.position);
            Do("wait 0.3");
            Assert.True(crawler.gameObject.activeInHierarchy);
            // A fill of 0.5 means exactly one 5-point hit on a 10-health crawler. A second hit
            // would have killed it and made it inactive.
            Assert.Equal(0.5f, Bar(crawler).fillAmount, 3);
        }

        [Fact]
        public void ExpandClickBuildsADroneOnlyOnFreeGround()
        {
            StartPlaying();
            int before = Biomass;
            // (0.5, 0.5) is on the mother and (-7, 0) is in the rock. Both are refused without
            // charge and log the occupied-place message.
            Do("rclick 0.5 0.5", "rclick -7 0", "wait 0.5");
            Assert.Equal(before, Biomass);
            Assert.True(Logged("Место занято!"));
            Assert.Empty(Drones);

            Do("rclick 4 3");
            // 30 is the colony cost after the tutorial.
            Assert.Equal(before - 30, Biomass);
            Do("wait 0.5");
            Assert.True(Vector2.Distance(Assert.Single(Drones).transform.position, new Vector2(4f, 3f)) < 0.01f);
        }

        [Fact]
        public void ExpandTentacleStopsAtItsRangeAndBuildsOnceOnOneSpot()
        {
            StartPlaying();
            Do("wait 10");
            // (16, 12) lies 20 from the origin. The drone is built at (12, 9), 15 along the same
            // direction, so an expand stops 15 from the mother. The repeated right click still
            // builds only one drone.
            Do("rclick 16 12", "rclick 16 12", "wait 1");
            Assert.True(Vector2.Distance(Assert.Single(Drones).transform.position, new Vector2(12f, 9f)) < 0.01f);
        }

        [Fact]
        public void ColonyDamageShowsOnItsBarAndKillsTheDrone()
        {
            StartPlaying();
            Do("rclick -10 3", "wait 1");
            Colony drone = Assert.Single(Drones);
            Image bar = Bar(drone);
            // Waits until the first bite changes the drone's bar.
            for (int i = 0; i < 100 && bar.fillAmount == 1f; i++) Do("wait 0.05");
            Assert.True(bar.gameObject.activeInHierarchy);
            // One bite takes 20% of a drone's health.
            Assert.Equal(0.8f, bar.fillAmount, 3);
            for (int i = 0; i < 100 && drone != null; i++) Do("wait 0.1");
            // Uses Unity's overloaded ==, which is true for a destroyed object.
            Assert.True(drone == null);
            Assert.True(Sounded("colony_death"));
            Assert.NotNull(Mother);
        }

        [Fact]
        public void MotherDeathCollapsesTheDronesAndShowsDefeat()
        {
            StartPlaying();
            Do("rclick 3 -6", "wait 0.5");
            Colony drone = Assert.Single(Drones);
            Image bar = Bar(Mother);
            // Waits up to 40 s for the drone to vanish. The next line then shows the mother is
            // dead by that time.
            for (int i = 0; i < 400 && drone != null; i++) Do("wait 0.1");
            Assert.True(drone == null);
            Assert.Equal(0f, bar.fillAmount);
            // The defeat panel appears after a delay of no more than 5 s, not at the moment of
            // death.
            Assert.False(Shown("GameOverPanel"));
            Do("wait 5");
            Assert.True(Shown("GameOverPanel"));
            Assert.True(Sounded("defeat"));
        }

        [Fact]
        public void IncomeIsOnePerColonyPerSecondOnlyAfterTheTutorial()
        {
            Do("press PlayButton", "wait 3");
            // No income while the tutorial is open.
            Assert.Equal(50, Biomass);
            Do("press SkipButton", "rclick 4 3", "wait 0.5");
            int before = Biomass;
            Do("wait 3");
            // Two colonies, the mother and the new drone, at 1 per second for 3 s give 6.
            Assert.Equal(before + 6, Biomass);
        }

        [Fact]
        public void ColonyCostIsTheBaseBeforeAStageAndThreeWeakestRewardsAfter()
        {
            Do("press PlayButton");
            Assert.Equal("100", Text("ColonyCostValue"));
            Do("rclick 5 5");
            // With 50 biomass against a cost of 100, the expand is refused.
            Assert.Equal(50, Biomass);
            Assert.True(Sounded("not_enough_biomass"));
            Do("press SkipButton");
            Assert.Equal("30", Text("ColonyCostValue"));
        }

        [Fact]
        public void PoolReusesDespawnedInstances()
        {
            StartPlaying();
            At("click", Near().transform.position);
            Do("wait 0.9");
            // The kill produces exactly one damage popup, which is gone 2 s later.
            DamagePopup popup = Assert.Single(All<DamagePopup>());
            Do("wait 2");
            Assert.Empty(All<DamagePopup>());
            Fight(() => All<DamagePopup>().Length > 0, 10f);
            // The next popup must be the same instance, with its alpha restored to fully opaque.
            Assert.Same(popup, Assert.Single(All<DamagePopup>()));
            Assert.Equal(1f, popup.GetComponent<TMPro.TMP_Text>().alpha);

            GameObject prefab = Engine.CreatePrefab("Probe");
            var probe = prefab.AddComponent<Probe>();
            GameObject a = PoolManager.Instance.Spawn(prefab, Vector3.one, Quaternion.identity);
            // Despawning an instance twice calls OnDespawn only once and leaves it inactive.
            PoolManager.Instance.Despawn(a);
            PoolManager.Instance.Despawn(a);
            Assert.False(a.activeSelf);
            Assert.Equal(1, a.GetComponent<Probe>().Despawns);
            // The despawned instance is handed out again, so its spawn count reaches 2.
            GameObject b = PoolManager.Instance.Spawn(prefab, Vector3.zero, Quaternion.identity);
            Assert.Same(a, b);
            Assert.True(b.activeSelf);
            Assert.Equal(2, b.GetComponent<Probe>().Spawns);
            // While b is active, a further Spawn has to create a new instance.
            Assert.NotSame(b, PoolManager.Instance.Spawn(prefab, Vector3.zero, Quaternion.identity));
            // Spawn works on copies, so the prefab's own component is never called.
            Assert.Equal(0, probe.Spawns);
        }

        /// <summary>
        /// Counts the pool callbacks an instance receives.
        /// </summary>
        private class Probe : MonoBehaviour, IPoolable
        {
            public int Spawns, Despawns;
            public void OnSpawn() => Spawns++;
            public void OnDespawn() => Despawns++;
        }
    }

    public class GameplayEventBusTests
    {
        private struct Ping { }

        [Fact]
        public void HandlersMayUnbindDuringRaise()
        {
            var calls = new List<string>();
            IEventBinding<Ping> self = null, other = null;
            Action<Ping> twice = _ => calls.Add("twice");
            // Unbinds itself and other while the raise is running. The expected calls show that
            // other is already skipped in the same raise.
            self = EventBus<Ping>.Bind(_ => { calls.Add("self"); self.Unbind(); other.Unbind(); });
            other = EventBus<Ping>.Bind(_ => calls.Add("other"));
            // Binding the same delegate twice makes two bindings, each called once per raise.
            EventBus<Ping>.Bind(twice);
            EventBus<Ping>.Bind(twice);
            IEventBinding<Ping> last = EventBus<Ping>.Bind(_ => calls.Add("last"));

            EventBus<Ping>.Raise(default);
            Assert.Equal(new[] { "self", "twice", "twice", "last" }, calls);

            calls.Clear();
            // Removes only one of the two bindings of twice, so the next raise calls it once.
            EventBus<Ping>.Unbind(twice);
            last.Unbind();
            // A second Unbind of the same binding is harmless.
            last.Unbind();
            EventBus<Ping>.Raise(default);
            Assert.Equal(new[] { "twice" }, calls);
            // The bus is static and shared by every test in the process, so the last binding of
            // twice is removed to leave it empty.
            EventBus<Ping>.Unbind(twice);
        }
    }
}
