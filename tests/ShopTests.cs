/*
 * End-to-end checks of the upgrade shop, mutations, HUD, damage popups, cursor, stage change,
 * sounds and panels, all built on Play's commands. Most tests call StartPlaying, top up biomass
 * straight through BiomassManager, then issue commands and advance time with "wait". WaitFor polls
 * a condition in 0.05 s steps and, when asked, clicks enemies near the origin so waves can be
 * cleared and stages won. Expectations read screen texts, bar fill amounts and recorded sound
 * lines. Sound counts cover the whole run, so later counts are compared against values taken
 * earlier in the same test.
 */
using System;
using System.Linq;
using Gameplay.Upgrades;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The shop, mutations, HUD, popups, cursor, stage swap, sounds, panels.</summary>
    public class ShopTests : Play
    {
        /// <summary>
        /// Texts of every popup in no set order, so tests only check for exactly one popup or none.
        /// </summary>
        private static string[] Popups() => All<DamagePopup>().Select(p => p.GetComponent<TMP_Text>().text).ToArray();

        /// <summary>
        /// Nearest enemy closer than r to the world origin, where the tether test shows the mother
        /// standing; null when there is none.
        /// </summary>
        private static EnemyUnit Near(float r) => All<EnemyUnit>().Where(e => e.transform.position.magnitude < r)
            .OrderBy(e => e.transform.position.magnitude).FirstOrDefault();

        /// <summary>
        /// Mutation ids carry a "mutation." prefix: Has("spikes") asks for "mutation.spikes".
        /// </summary>
        private static bool Has(string id) => MutationManager.Instance.HasMutation("mutation." + id);

        /// <summary>
        /// Rocks are told apart from other colliders only by their object name.
        /// </summary>
        private static Vector3[] Rocks() => All<CircleCollider2D>().Where(c => c.name == "Rock").Select(c => c.transform.position).ToArray();

        /// <summary>Steps 0.05 s until done; with fight, shoots every enemy within 4 of the mother each 0.25 s.</summary>
        private static bool WaitFor(Func<bool> done, float seconds, bool fight = false)
        {
            // i counts 0.05 s steps, so the limit is seconds × 20 steps: 90 s allows 1800. done is
            // checked before each step and gives true at once if it already holds. With fight set,
            // every fifth step (each 0.25 s) clicks all enemies within 4 of the origin.
            for (int i = 0; !done(); i++)
            {
                if (i >= seconds * 20) return false;
                if (fight && i % 5 == 0) foreach (EnemyUnit e in All<EnemyUnit>().Where(e => e.transform.position.magnitude < 4f)) At("click", e.transform.position);
                Do("wait 0.05");
            }
            return true;
        }

        /// <summary>
        /// Waits up to 90 s, fighting, for the stage counter to show next.
        /// </summary>
        private static void WinStage(string next) => Assert.True(WaitFor(() => Text("StageValue") == next, 90f, true));

        /// <summary>Opens the shop, buys the mutations of these slots one after another and closes it.</summary>
        private static void Mutate(params int[] slots)
        {
            Do("press ShopButton", "wait 1.3");
            foreach (int s in slots) Do("press MutationBuyButton" + s);
            Do("press CloseShopButton");
            // The count covers every upgrade_buy of the test so far, so it assumes no earlier
            // purchase and proves each press bought something.
            Assert.Equal(slots.Length, AudioSource.Played.Count(l => l.Contains("upgrade_buy")));
        }

        [Fact]
        public void ShopShowsLevelsAndPricesSellsWhatIsAffordableAndLocksPlayWhileOpen()
        {
            StartPlaying();
            // Right click places a drone, the only colony that is not the mother.
            Do("rclick 0 -5", "wait 0.5");
            BiomassManager.Instance.AddBiomass(30);
            Colony drone = All<Colony>().Single(c => !c.IsMother);
            // A damaged drone makes the ratio check at the end mean more than a full bar.
            drone.TakeDamage(5f);
            Do("press ShopButton", "wait 0.5");
            Assert.True(UnifiedUIController.IsGameplayBlocked);
            string[] stats = { "Damage", "Speed", "Range", "Health" };
            Assert.Equal(new[] { "0", "0", "0", "0" }, stats.Select(s => Text(s + "Level")));
            // Level 0 prices; each level costs base × (level + 1), as Damage going from 25 to 50
            // below shows.
            Assert.Equal(new[] { "25", "20", "30", "10" }, stats.Select(s => Text(s + "Price")));
            int shots = Count("tentacle_shoot");
            // With the shop open a click fires no tentacle, so the shoot count stays the same.
            Do("click 5 -5", "wait 0.3");
            Assert.Equal(shots, Count("tentacle_shoot"));

            int before = Biomass;
            Do("press DamageBuyButton");
            Assert.Equal(("1", "50", before - 25), (Text("DamageLevel"), Text("DamagePrice"), Biomass));
            // About 25 left: damage (50) and range (30) are out of reach, grey; speed and health are green.
            Button[] buy = stats.Select(s => Find<Button>(s + "BuyButton")).ToArray();
            Assert.Equal(new[] { false, true, false, true }, buy.Select(b => b.interactable));
            Color grey = new Color(0.5f, 0.5f, 0.5f, 1f), green = new Color(0.2f, 0.8f, 0.2f, 1f);
            Assert.Equal(new[] { grey, green, grey, green }, buy.Select(b => b.image.color));

            // Captured before buying health so the rescale can be compared.
            float max = Mother.maxHealth, ratio = Bar(drone).fillAmount;
            Do("press HealthBuyButton");
            Assert.Equal(("1", "20"), (Text("HealthLevel"), Text("HealthPrice")));
            // Each health level multiplies max health by 1.15.
            Assert.Equal(max * 1.15f, Mother.maxHealth, 3);
            // A living drone keeps its drone factor (0.25) and its health ratio.
            Assert.Equal(100f * Colony.StageHPMultiplier * 1.15f * 0.25f, drone.maxHealth, 3);
            Assert.Equal(ratio, Bar(drone).fillAmount, 3);

            Do("press CloseShopButton");
            Assert.False(Shown("UpgradeShop") || UnifiedUIController.IsGameplayBlocked);
            // Damage ×1.25: a tentacle now hits a crawler for 12.5, not 10.
            Assert.True(WaitFor(() => Near(5f) != null, 15f));
            At("click", Near(5f).transform.position);
            Assert.Equal(shots + 1, Count("tentacle_shoot"));
            Do("wait 0.3");
            // The 12.5 damage shows as "12" in the popup.
            Assert.Equal("12", Assert.Single(Popups()));
        }

        [Fact]
        public void UpgradeManagerPricesRiseAndNothingIsBoughtWithoutTheBiomass()
        {
            StartPlaying();
            UpgradeManager u = UpgradeManager.Instance;
            // Price is base × (level + 1): base 30 gives 30, 60, 90.
            Assert.Equal(new[] { 30, 60, 90 }, new[] { 0, 1, 2 }.Select(l => u.GetStatPrice(30, l)));
            int b = Biomass;
            // Stat indices -1 and 4 are refused; index 2 is range, as RangeLevel shows. The second
            // range buy, priced 60, is refused.
            Assert.False(u.TryUpgradeStat(-1) || u.TryUpgradeStat(4));
            Assert.True(u.TryUpgradeStat(2));
            Assert.False(u.TryUpgradeStat(2));
            Assert.Equal((1, b - 30), (u.RangeLevel, Biomass));
            Assert.Equal(1.1f, u.RangeMult, 3);
            Assert.True(Sounded("upgrade_buy") && Sounded("not_enough_biomass"));

            // Mutation offers are indexed from 0; none of these three buys goes through and
            // biomass stays put.
            Assert.False(u.TryUpgradeMutation(-1) || u.TryUpgradeMutation(2) || u.TryUpgradeMutation(0));
            Assert.Equal(b - 30, Biomass);
            Assert.False(Has("spikes"));
            BiomassManager.Instance.AddBiomass(30);
            // Index 1 is the second offer, Last Gift, at 40: b − 30 + 30 − 40 = b − 40. The offers
            // then become Spikes and Double Blow.
            Assert.True(u.TryUpgradeMutation(1));
            Assert.Equal(b - 40, Biomass);
            Assert.True(Has("lastgift"));
            Assert.Equal(new[] { "mutation.spikes", "mutation.doubleblow" }, u.GetActiveMutations().Select(m => m.id));
        }

        [Fact]
        public void MutationBoughtInTheShopMakesWayForTheNextAndIsClearedAtTheNextStage()
        {
            StartPlaying();
            BiomassManager.Instance.AddBiomass(50);
            Do("press ShopButton", "wait 1.3");
            // Shop buttons count offers from 1: button 1 shows Spikes at 40, button 2 Last Gift.
            Assert.Equal(("Spikes", "40", "Last Gift"), (Text("MutationName1"), Text("MutationPrice1"), Text("MutationName2")));
            int before = Biomass;
            Do("press MutationBuyButton1");
            Assert.Equal(before - 40, Biomass);
            Assert.True(Has("spikes"));
            // Buying shifts the offers up: Last Gift moves to button 1 and Double Blow, at 60,
            // fills button 2.
            Assert.Equal(("Last Gift", "Double Blow", "60"), (Text("MutationName1"), Text("MutationName2"), Text("MutationPrice2")));

            Do("press CloseShopButton");
            WinStage("2");
            // Winning the stage clears bought mutations, and Spikes is offered again.
            Assert.False(Has("spikes"));
            Do("press ShopButton", "wait 1.3");
            Assert.Equal("Spikes", Text("MutationName1"));
            Do("press MutationBuyButton1");
            Assert.True(Has("spikes"));
        }

        [Fact]
        public void SpikesDoubleBlowVampirismAndPhotosynthesisWork()
        {
            StartPlaying();
            BiomassManager.Instance.AddBiomass(200);
            // Button 1 three times, then button 2 twice, buys the five mutations checked next.
            Mutate(1, 1, 1, 2, 2);
            Assert.True(new[] { "spikes", "lastgift", "doubleblow", "vampirism", "photosynthesis" }.All(Has));
            // One colony earns 1 + 2 a second.
            int before = Biomass;
            Do("wait 3.5");
            // At 3 a second, 3.5 s yields at least 9 however the whole seconds fall.
            Assert.True(Biomass - before >= 9, $"earned {Biomass - before}");

            // The first bite of 5 on the mother gives the crawler 1.5 back.
            Image mother = Bar(Mother);
            Assert.True(WaitFor(() => mother.fillAmount < 1f, 20f));
            // A bite of 5 takes the bar from 1 to 0.95, so the mother's bar spans 100 points; the
            // crawler's 0.85 is 1.5 off its 10.
            Assert.Equal(0.95f, mother.fillAmount, 3);
            EnemyUnit biter = Near(2f);
            Assert.Equal(0.85f, Bar(biter).fillAmount, 3);

            // One click, two tentacles; the kill heals the mother by a tenth of the crawler's 10.
            At("click", biter.transform.position);
            Assert.Equal(2, All<Tentacle>().Length);
            Assert.Equal(2, AudioSource.Played.Count(l => l.Contains("tentacle_shoot")));
            Do("wait 0.2");
            Assert.False(biter.gameObject.activeInHierarchy);
            // A heal of 1 raises the bar by 1/100, from 0.95 to 0.96.
            Assert.Equal(0.96f, mother.fillAmount, 3);
        }

        [Fact]
        public void LastGiftDroneTakesItsAttackersWithIt()
        {
            StartPlaying();
            BiomassManager.Instance.AddBiomass(50);
            Mutate(2);
            Assert.True(Has("lastgift"));
            // Places a drone at (-4, 1.5) for enemies to reach.
            Do("rclick -4 1.5", "wait 0.5");
            Colony drone = All<Colony>().Single(c => !c.IsMother);
            Vector3 at = drone.transform.position;
            // A destroyed Unity object compares equal to null, so this waits up to 30 s for the
            // drone to die.
            Assert.True(WaitFor(() => drone == null, 30f));
            Assert.True(Sounded("enemy_death"));
            // Around the spot where it died, no enemy is left within 3.
            Assert.DoesNotContain(All<EnemyUnit>(), e => Vector2.Distance(e.transform.position, at) < 3f);
        }

        [Fact]
        public void AutoShootSpitsSlimeAtANearEnemyUntilItDies()
        {
            StartPlaying();
            BiomassManager.Instance.AddBiomass(150);
            // Three buys from button 2 move the offers along until Auto Shoot is owned.
            Mutate(2, 2, 2);
            Assert.True(Has("autoshoot"));
            Assert.True(WaitFor(() => All<SlimeProjectile>().Length > 0, 15f));
            EnemyUnit target = Near(5.5f);
            Assert.NotNull(target);
            // Half of the tentacle's 10 per slime: the crawler's 10 go in two shots, 1.5 s apart.
            Assert.True(WaitFor(() => Bar(target).fillAmount < 1f, 1f));
            // One slime of 5 halves the crawler's bar.
            Assert.Equal(0.5f, Bar(target).fillAmount, 3);
            // No kill within 1.2 s but one within the next 0.6 s brackets the 1.5 s between shots.
            Assert.False(WaitFor(() => !target.gameObject.activeInHierarchy, 1.2f));
            Assert.True(WaitFor(() => !target.gameObject.activeInHierarchy, 0.6f));
        }

        [Fact]
        public void HudTextsFollowBiomassWavesAndStages()
        {
            Do("press PlayButton", "wait 0.1");
            // Before the tutorial is skipped a colony costs 100; from stage 1 it costs 30.
            Assert.Equal(("50", "100"), (Text("BiomassValue"), Text("ColonyCostValue")));
            Do("press SkipButton", "wait 0.1");
            Assert.Equal(("1", "1 / 2", "30"), (Text("StageValue"), Text("WaveValue"), Text("ColonyCostValue")));
            Do("click 5 -5", "rclick 5 5");
            // A tentacle shot and a drone take biomass from 50 to 18.
            Assert.Equal("18", Text("BiomassValue"));
            // Short of biomass: the value flashes red and turns white again.
            TMP_Text biomass = Find<TMP_Text>("BiomassValue");
            Vector3 place = biomass.transform.localPosition;
            // 18 is short of the 30 a drone costs, which sets off the warning.
            Do("rclick -5 5", "wait 0.1");
            Assert.True(biomass.color.r == 1f && biomass.color.g < 0.3f, biomass.color.ToString());
            // A second warning during the shake: the shakes end where they began.
            Do("rclick -5 5", "wait 0.5");
            Assert.Equal(place, biomass.transform.localPosition);
            Do("rclick -5 5", "wait 0.1");
            // A biomass change during the shake ends it where it began.
            Do("click 5 -5", "wait 0.1");
            Assert.Equal(place, biomass.transform.localPosition);
            Do("wait 0.3");
            Assert.Equal(Color.white, biomass.color);

            // Fighting through to the second wave has earned more than was left after spending.
            Assert.True(WaitFor(() => Text("WaveValue") == "2 / 2", 60f, true));
            Assert.Equal(Biomass.ToString(), Text("BiomassValue"));
            Assert.True(Biomass > 18);
            WinStage("2");
            Do("wait 0.1");
            // A new stage restarts the wave count.
            Assert.Equal("1 / 2", Text("WaveValue"));
        }

        [Fact]
        public void DamagePopupsAddUpPerTargetAndGoAway()
        {
            StartPlaying();
            Assert.True(WaitFor(() => Near(6f) != null, 15f));
            At("click", Near(6f).transform.position);
            Do("wait 0.3");
            // One tentacle hit of 10 gives one popup; it is still there 1.5 s after the click and
            // gone by 2 s.
            Assert.Equal("10", Assert.Single(Popups()));
            Do("wait 1.2");
            Assert.Single(Popups());
            Do("wait 0.5");
            Assert.Empty(Popups());

            // Two bites on the mother: one popup with their sum.
            Image mother = Bar(Mother);
            Assert.True(WaitFor(() => mother.fillAmount < 0.95f, 20f));
            // Two bites of 5 bring the bar to 0.9 and share one popup reading 10.
            Assert.Equal(0.9f, mother.fillAmount, 3);
            Assert.Equal("10", Assert.Single(Popups()));
            // The second bite came while the first had begun to fade: the text is back at full alpha.
            Do("wait 0.3");
            Assert.Equal(1f, Assert.Single(All<DamagePopup>()).GetComponent<TMP_Text>().alpha);
        }

        [Fact]
        public void CursorTetherShowsRangeAndBuildGhostShowsFreeGround()
        {
            StartPlaying();
            var line = Find<LineRenderer>("Cursor");
            var ghost = Find<SpriteRenderer>("BuildGhost");
            Do("point 4 3", "wait 0.3");
            // With no drone the tether starts at the origin, where the mother stands, and ends at
            // the cursor.
            Assert.Equal(Vector3.zero, line.GetPosition(0));
            Assert.True((new Vector3(4f, 3f, 0f) - line.GetPosition(1)).magnitude < 0.05f);
            Assert.Equal(new Color(1f, 1f, 1f, 0.5f), line.startColor);
            // The ghost is green on free ground; pointing at (1, 0), next to the mother, turns it
            // red.
            Assert.Equal(new Color(0f, 1f, 0f, 0.5f), ghost.color);
            Do("point 1 0", "wait 0.3");
            Assert.Equal(new Color(1f, 0f, 0f, 0.5f), ghost.color);
            Do("point 16 0", "wait 0.3");
            // At (16, 0), out of reach, the tether end fades to a dim grey.
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.2f), line.endColor);
            // A drone nearer the cursor than the mother anchors the tether.
            Do("rclick 5 5", "wait 0.5", "point 8 5", "wait 0.3");
            // (8, 5) is 3 from the drone but about 9.4 from the origin, so the drone anchors the
            // tether.
            Assert.Equal(new Vector3(5f, 5f, 0f), line.GetPosition(0));
            // The open shop hides the tether and the ghost; closing it brings them back.
            Do("press ShopButton", "wait 0.3");
            Assert.False(line.enabled || ghost.enabled);
            Do("press CloseShopButton", "wait 0.1");
            Assert.True(line.enabled && ghost.enabled);
        }

        [Fact]
        public void StageTwoFadesOutAndMovesTheRock()
        {
            StartPlaying();
            // Stage 1 has one rock, at (-7, 0).
            Assert.Equal(new Vector3(-7f, 0f, 0f), Assert.Single(Rocks()));
            WinStage("2");
            Image fade = Find<Image>("FadeImage");
            Do("wait 0.2");
            // 0.2 s into the change the fade is partway and the rock has not yet moved.
            Assert.InRange(fade.color.a, 0.05f, 0.95f);
            Assert.Equal(new Vector3(-7f, 0f, 0f), Assert.Single(Rocks()));
            Do("wait 1.2");
            Assert.Equal(0f, fade.color.a);
            // Once the fade ends, the stage 2 rock sits at (7, -3) and the camera has size 10.
            Assert.Equal(new Vector3(7f, -3f, 0f), Assert.Single(Rocks()));
            Assert.Equal(10f, Camera.main.orthographicSize, 3);
        }

        [Fact]
        public void DebugKeysPlayTheTestSoundAndLoopedMusicAndTheGameItsSounds()
        {
            StartPlaying();
            Do("key s", "key m", "click 5 -5");
            // Key s plays the test effect and key m loops the test music; the game's own effects
            // are logged in the same form, the shot at volume 0.60.
            Assert.True(Sounded("sfx test_sfx volume=1.00"));
            Assert.True(Sounded("music test_music volume=1.00 loop=true"));
            Assert.True(Sounded("sfx tentacle_shoot volume=0.60"));
            Assert.True(Sounded("sfx colony_spawn"));
        }

        [Fact]
        public void ShopButtonHoverEffectStartsDimAndSwitchesStates()
        {
            StartPlaying();
            Image image = Find<Image>("ShopButton");
            // The shop button rests at alpha 0.1 and brightens to 0.3 under the pointer.
            Assert.Equal(new Color(1f, 1f, 1f, 0.1f), image.color);
            Do("hover ShopButton");
            Assert.Equal(new Color(1f, 1f, 1f, 0.3f), image.color);
            Do("hover PauseButton");
            Assert.Equal(0.1f, image.color.a, 3);
            // Moving to another button or out into the field both restore the dim state.
            Do("hover ShopButton", "point 3 3");
            Assert.Equal(0.1f, image.color.a, 3);
        }

        [Fact]
        public void GameOverPanelFadesInThenPopsItsCardWhilePaused()
        {
            StartPlaying();
            // Left unattended, the mother dies within 90 s.
            Assert.True(WaitFor(() => Logged("Mother colony died"), 90f));
            Do("press PauseButton");
            // Pause stops game time, yet the panel still appears and animates across the waits
            // below.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(WaitFor(() => Shown("GameOverPanel"), 6f));
            var group = Find<CanvasGroup>("GameOverPanel");
            Transform card = Find<Transform>("GameOverCard");
            // At first the panel is nearly transparent, the card is collapsed and nothing is
            // clickable.
            Assert.True(group.alpha < 0.2f && card.localScale.x < 0.01f && !group.interactable);
            Assert.True(Sounded("defeat"));
            Do("wait 0.6");
            Assert.Equal(1f, group.alpha, 3);
            // The panel is fully faded in after 0.6 s but still not interactable until the card
            // pops.
            Assert.False(group.interactable);
            Do("wait 0.65");
            Assert.Equal(Vector3.one, card.localScale);
            // After a further 0.65 s the card is full size and the panel takes input.
            Assert.True(group.interactable && group.blocksRaycasts);
        }
    }
}
