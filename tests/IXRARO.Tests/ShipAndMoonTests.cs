/*
 * Checks that the ship monitors, the sell hint, the crafting station, the cassette and the
 * distress countdown show Korean text, or keep English where they should. Each fact builds only
 * the Unity objects it touches and calls the patched method directly, then reads the visible text.
 * Where the result depends on the current moon, Land first sets a level on StartOfRound.Instance.
 * Facts that land call FixTests.EndRound in a finally block, so the cleanup still runs when an
 * assertion fails.
 */
using System.Collections.Generic;
using GeneralImprovements.Utilities;
using LCKP;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using WesleyMoonScripts.Components;
using WesleysInteriorTools.Features;
using Xunit;

namespace IXRARO.Tests
{
    // GrabToSell's hint, GeneralImprovements' monitors, the crafting station,
    // the level cassette and the distress countdown, through the patches that Awake put on them.
    [Collection("Plugin")]
    public sealed class ShipAndMoonTests
    {
        /// <summary>
        /// The fixture is taken only so that xUnit creates the shared plugin before any fact runs.
        /// It isn't kept.
        /// </summary>
        public ShipAndMoonTests(PluginFixture fixture) { }

        /// <summary>
        /// A new StartOfRound component replaces the static instance on every call, so any code
        /// that reads StartOfRound.Instance.currentLevel sees this planet and scene.
        /// </summary>
        static void Land(string planet, string scene)
        {
            StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            StartOfRound.Instance.currentLevel = new SelectableLevel { PlanetName = planet, sceneName = scene };
        }

        /// <summary>
        /// Empties the given monitor list and adds one new label, so an update writes to exactly
        /// that label. Calling it twice on the same list drops the first label.
        /// </summary>
        static TextMeshProUGUI Monitor(List<TextMeshProUGUI> monitors)
        {
            monitors.Clear();
            monitors.Add(ExtensionSlotTests.Under<TextMeshProUGUI>(new GameObject("Monitors")));
            return monitors[0];
        }

        [Fact]
        public void GrabToSellShowsItsHintAtTheCompanyAndGaletryOnly()
        {
            try
            {
                // Each row pairs a sceneName with the expected hintShown as text. The planet name
                // stays "Moon" in every row, so only the scene decides: "CompanyBuilding" and
                // "MusemaScene" show the hint, "Level1Experimentation" doesn't.
                foreach (string[] level in new[] { new[] { "CompanyBuilding", "True" }, new[] { "MusemaScene", "True" }, new[] { "Level1Experimentation", "False" } })
                {
                    Land("Moon", level[0]);
                    // Postfix is called without the HUD method it patches, so hintShown has to
                    // follow from the landed level alone.
                    GrabToSell.HUDPatch.Postfix();
                    Assert.Equal(level[1], GrabToSell.HUDPatch.hintShown.ToString());
                }
            }
            finally { FixTests.EndRound(); }
        }

        [Fact]
        public void MonitorsShowMoonWeatherQuotaAndDeadlineInKorean()
        {
            // The keys are exact English strings. "47 Gratar" matches the PlanetName given to
            // Land. The weather key is the whole label "Weather: Rainy", although
            // UpdateWeatherMonitors gets only "Rainy". The deadline key has no colon, and the
            // expected "마감:\n3 DAYS" shows that only the word before the colon is replaced.
            LocalizationApi.terminalMoonNames["47 Gratar"] = "그라타르";
            LocalizationApi.WeatherLabels["Weather: Rainy"] = "날씨: 비";
            LocalizationApi.VanillaGameplayLabels["DEADLINE"] = "마감";
            Land("47 Gratar", "Level7Gratar");
            try
            {
                TextMeshProUGUI moon = Monitor(MonitorsHelper._moonMonitorTexts), weather = Monitor(MonitorsHelper._weatherMonitorTexts);
                TextMeshProUGUI deadline = Monitor(MonitorsHelper._deadlineTexts);
                MonitorsHelper.UpdateMoonMonitors();
                MonitorsHelper.UpdateWeatherMonitors("Rainy");
                MonitorsHelper.CopyProfitQuotaAndDeadlineTexts("", "DEADLINE:\n3 DAYS");
                // The "궤도: " prefix on the moon monitor isn't set by this fact.
                Assert.Equal(new[] { "궤도: 그라타르", "날씨: 비", "마감:\n3 DAYS" }, new[] { moon.text, weather.text, deadline.text });
            }
            finally { FixTests.EndRound(); }
        }

        [Fact]
        public void OnlyTheFancyWeatherMonitorsKeepTheirArtInColumnsUntranslated()
        {
            // This is the same weather entry as the fact above. The fancy monitor keeps its
            // English label inside the monospace and line-height tags, with wrapping and
            // auto-sizing off. "Foggy" has no entry, so the plain monitor shows "Weather: Foggy"
            // and keeps word wrapping.
            LocalizationApi.WeatherLabels["Weather: Rainy"] = "날씨: 비";
            TextMeshProUGUI fancy = Monitor(MonitorsHelper._fancyWeatherMonitorTexts), weather = Monitor(MonitorsHelper._weatherMonitorTexts);
            MonitorsHelper.UpdateFancyWeatherMonitors("Weather: Rainy");
            MonitorsHelper.UpdateWeatherMonitors("Foggy");
            Assert.Equal("<mspace=0.54em><line-height=1.09em>Weather: Rainy</line-height></mspace>", fancy.text);
            Assert.False(fancy.enableWordWrapping || fancy.enableAutoSizing);
            Assert.Equal("Weather: Foggy", weather.text);
            Assert.True(weather.enableWordWrapping);
        }

        static FactoryCraftingStation Station(string scene)
        {
            // The station's GameObject is placed in the named scene and has three text children.
            // Its single recipe needs 2 of ingredient 1 and 1 of ingredient 5. Stock holds 2 of
            // ingredient 1 and none of ingredient 5, so the check must report too few materials.
            GameObject factory = new GameObject("Crafting station") { scene = new Scene(scene) };
            FactoryCraftingStation station = factory.AddComponent<FactoryCraftingStation>();
            station.recipeText = ExtensionSlotTests.Under<TextMeshProUGUI>(factory);
            station.promptText = ExtensionSlotTests.Under<TextMeshProUGUI>(factory);
            station.materialsText = ExtensionSlotTests.Under<TextMeshProUGUI>(factory);
            station.Recipes.Add(new CraftableItem { Name = "Boombox 1x", Ingredients = new[] { 1, 5 }, Amounts = new[] { 2, 1 } });
            station.Stock[1] = 2;
            return station;
        }

        static string Craft(FactoryCraftingStation station)
        {
            // Spawns the station, selects recipe 0, then checks stock, in that order. The three
            // labels are joined with " | " so that one comparison covers materials, recipe and
            // prompt.
            station.OnNetworkSpawn();
            station.UpdateSelectedItemClientRpc(0);
            station.CheckIfEnoughItems();
            return station.materialsText.text + " | " + station.recipeText.text + " | " + station.promptText.text;
        }

        [Fact]
        public void CraftingStationShowsMaterialsRecipeAndPromptInKoreanOnACraftingMoon()
        {
            Land("Galetry", "MusemaScene");
            try
            {
                // On Galetry everything is Korean except the "MATERIALS" heading. Ingredient 1
                // reads 강철 and ingredient 5 reads 고무.
                Assert.Equal("MATERIALS\n> 강철 - 2 | 붐박스 1x\n강철 - 2\n고무 - 1 | 재료 부족", Craft(Station("MusemaScene")));
            }
            finally { FixTests.EndRound(); }
        }

        [Fact]
        public void CraftingTextStaysEnglishOffTheCraftingMoonsAndMaterialsOutsideLoadedScenes()
        {
            string english = "MATERIALS\n> Steel - 2 | Boombox 1x\nSteel - 2\nRubber - 1 | Not enough resources";
            // No level is landed in this fact yet, so even a station in MusemaScene stays English.
            Assert.Equal(english, Craft(Station("MusemaScene")));
            try
            {
                Land("41 Experimentation", "Level1Experimentation");
                Assert.Equal(english, Craft(Station("Level1Experimentation")));
                Land("20 GRATAR", "Level7Gratar");
                FactoryCraftingStation station = Station("Level7Gratar");
                // With its scene cleared to default, the station sits outside any loaded scene. On
                // "20 GRATAR" the materials line "> Steel - 2" stays English, while the recipe and
                // prompt turn Korean.
                station.gameObject.scene = default(Scene);
                Assert.Equal("MATERIALS\n> Steel - 2 | 붐박스 1x\n강철 - 2\n고무 - 1 | 재료 부족", Craft(station));
            }
            finally { FixTests.EndRound(); }
        }

        [Fact]
        public void CassetteNamesTheDiscoveredRouteInKorean()
        {
            HUDManager hud = HudTests.Hud();
            // TapeEnded writes to the tips panel of the HUD that HudTests.Hud built. The header is
            // translated and levelName stays English in the body.
            LevelCassetteLoader cassette = new GameObject("Level cassette").AddComponent<LevelCassetteLoader>();
            cassette.levelName = "Galetry";
            cassette.TapeEnded();
            Assert.Equal("항로 발견! / 목적지: Galetry", hud.tipsPanelHeader.text + " / " + hud.tipsPanelBody.text);
        }

        [Fact]
        public void DistressCountdownAndItsCorruptedCryReadInKorean()
        {
            DayCounterEvent dayCounter = new GameObject("Day counter").AddComponent<DayCounterEvent>();
            dayCounter.countdownText = ExtensionSlotTests.Under<TextMeshProUGUI>(dayCounter.gameObject);
            // In these two calls the second argument picks the form. 0 gives the count with a
            // Korean day suffix ("29일"), and 1 gives the number followed by the cry ("3 살려 줘").
            dayCounter.PlayWarningClientRpc(29, 0);
            Assert.Equal("29일", dayCounter.countdownText.text);
            dayCounter.PlayWarningClientRpc(3, 1);
            Assert.Equal("3 살려 줘", dayCounter.countdownText.text);
        }
    }
}
