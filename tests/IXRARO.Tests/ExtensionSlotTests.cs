/*
 * Calls each callback slot on LocalizationApi directly with English game text and compares what it
 * returns with Korean. Small scene objects stand in for what the game's hooks would pass: Under
 * hangs a component on a child object so the code can find the owner above it, With makes an owner
 * that carries a marker component, and OnMoon sets the current level only while one action runs.
 * Entries added to static tables such as StatusText, Lore, MoonInfoDescriptions and
 * PatchedContent.ExtendedLevels are never removed here, so they last for the rest of the
 * collection. Under is also used by the other test classes.
 */
using GeneralImprovements.Items;
using LCKP;
using LethalLevelLoader;
using ShipWindows.ShutterSwitch;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace IXRARO.Tests
{
    // The callback slots that Awake fills on LCKP's LocalizationApi, called as LCKP's hooks call them.
    [Collection("Plugin")]
    public sealed class ExtensionSlotTests
    {
        /// <summary>
        /// The fixture is not stored; asking for it only makes sure the plugin is loaded before
        /// these tests.
        /// </summary>
        public ExtensionSlotTests(PluginFixture fixture) { }

        /// <summary>
        /// Without a name the child is called after its parent plus " part"; callers that look
        /// objects up by name, such as the renderer checks, pass one.
        /// </summary>
        internal static T Under<T>(GameObject parent, string name = null) where T : Component
        {
            GameObject child = new GameObject(name ?? parent.name + " part");
            child.transform.parent = parent.transform;
            return child.AddComponent<T>();
        }

        /// <summary>
        /// Only the owner is returned, so a trigger or scan node can be hung under it with Under.
        /// </summary>
        static GameObject With<T>(string name) where T : Component
        {
            GameObject owner = new GameObject(name);
            owner.AddComponent<T>();
            return owner;
        }

        /// <summary>
        /// StartOfRound.Instance is cleared in finally, so a failed assertion inside the action
        /// still leaves no level for later tests.
        /// </summary>
        static void OnMoon(string planet, System.Action action)
        {
            StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            StartOfRound.Instance.currentLevel = new SelectableLevel { PlanetName = planet };
            try { action(); }
            finally { StartOfRound.Instance = null; }
        }

        [Fact]
        public void AwakeFillsEachSlotAndEachTranslatesEnglishText()
        {
            // The Korean alias is rewritten to the terminal command "lgu".
            Assert.Equal("lgu", LocalizationApi.Input("업그레이드"));
            // The trigger sits under an object with MedStationItem, which is what lets its prompt
            // be translated.
            Assert.Equal("체력 회복 : [E]", LocalizationApi.Cursor(Under<InteractTrigger>(With<MedStationItem>("MedStation")), "Heal : [E]"));
            Assert.Equal("남은 사용 횟수: 3회", LocalizationApi.Gameplay("3 uses left"));
            Assert.Equal("무게:", LocalizationApi.ScanDetail("Weight:", false));
            Assert.Equal("포탑", LocalizationApi.ScanEntity("Turret"));
            ScanNodeProperties node = Under<ScanNodeProperties>(With<ShutterSwitchBehavior>("ShutterSwitch"));
            node.headerText = "Shutter Switch";
            Assert.Equal("셔터 스위치", LocalizationApi.ScanNodeText(node, true));
            LocalizationApi.StatusText["The ship is in orbit."] = "함선이 궤도에 있습니다.";
            Assert.Equal("함선이 궤도에 있습니다.", LocalizationApi.TerminalPage("The ship is in orbit.", new TerminalNode(), null));
            Assert.Equal("1. 게임 시작", LocalizationApi.TerminalPost("1. Play game"));

            TerminalNode info = new TerminalNode { displayText = "EMBRION" };
            // The extended level links the info node to the planet "5 Embrion", and MoonInfo finds
            // its description through that planet name.
            PatchedContent.ExtendedLevels.Add(new ExtendedLevel { InfoNode = info, SelectableLevel = new SelectableLevel { PlanetName = "5 Embrion" } });
            LocalizationApi.MoonInfoDescriptions["5 Embrion"] = "엠브리온";
            Assert.Equal("엠브리온", LocalizationApi.MoonInfo("EMBRION", info));

            HUDManager hud = new GameObject("HUD").AddComponent<HUDManager>();
            hud.planetInfoHeaderText = Under<TextMeshProUGUI>(hud.gameObject);
            // The warning belongs to a scene named after the Narcotic level, which is what Landing
            // looks for.
            TextMeshProUGUI warning = new GameObject("Warning") { scene = new Scene("Level10Narcotic") }.AddComponent<TextMeshProUGUI>();
            warning.text = "!!!WARNING!!!";
            LocalizationApi.Landing(hud, "Narcotic");
            Assert.Equal("!!!경고!!!", warning.text);
        }

        [Fact]
        public void InputRewritesOnlyTheUpgradeAliasesTrimmedAndComposed()
        {
            // Outer spaces are trimmed and decomposed (FormD) Hangul is composed again before
            // matching; other input, such as " moons ", comes back unchanged with its spaces.
            Assert.Equal("lgu", LocalizationApi.Input(" 업글 "));
            Assert.Equal("lgu", LocalizationApi.Input("업그".Normalize(System.Text.NormalizationForm.FormD)));
            Assert.Equal(" moons ", LocalizationApi.Input(" moons "));
            Assert.Null(LocalizationApi.Input(null));
        }

        [Fact]
        public void CursorShipWordsChangeOnlyUnderTheirComponentAndAsWholeWords()
        {
            // The same text is translated or left alone depending on the trigger's owner: the
            // station text changes only under MedStationItem, and the shutter text only under
            // ShutterSwitchBehavior.
            InteractTrigger station = Under<InteractTrigger>(With<MedStationItem>("MedStation"));
            InteractTrigger plain = new GameObject("Door").AddComponent<InteractTrigger>();
            Assert.Equal("체력 가득 참", LocalizationApi.Cursor(station, "Health Full"));
            // "Healing" is left alone because "Heal" only matches as a whole word.
            Assert.Equal("Healing : [E]", LocalizationApi.Cursor(station, "Healing : [E]"));
            Assert.Equal("Heal : [E]", LocalizationApi.Cursor(plain, "Heal : [E]"));
            Assert.Equal("Toggle shutter", LocalizationApi.Cursor(plain, "Toggle shutter"));
            Assert.Equal("셔터 열기/닫기", LocalizationApi.Cursor(Under<InteractTrigger>(With<ShutterSwitchBehavior>("ShutterSwitch")), "Toggle shutter"));
        }

        [Fact]
        public void CursorCraftingPassRunsOnlyOnACraftingMoon()
        {
            // A trigger with no owner is used throughout, so only the current moon decides whether
            // the crafting texts change.
            InteractTrigger plain = new GameObject("Station").AddComponent<InteractTrigger>();
            Assert.Equal("Previous : [E]", LocalizationApi.Cursor(plain, "Previous : [E]"));
            // Experimentation is not a crafting moon, so the text stays English there as it does
            // with no level at all.
            OnMoon("41 Experimentation", () => Assert.Equal("Previous : [E]", LocalizationApi.Cursor(plain, "Previous : [E]")));
            OnMoon("20 Galetry", () =>
            {
                Assert.Equal("이전 : [E]", LocalizationApi.Cursor(plain, "Previous : [E]"));
                Assert.Equal("재료 부족", LocalizationApi.Cursor(plain, "Not enough resources"));
                // On the crafting moon, text with no entry is returned unchanged and null is
                // returned as null.
                Assert.Equal("Next step", LocalizationApi.Cursor(plain, "Next step"));
                Assert.Null(LocalizationApi.Cursor(plain, null));
            });
        }

        [Fact]
        public void CursorInteractionKeepsKeyAndProgressSuffixesAndNumbers()
        {
            InteractTrigger plain = new GameObject("Lever").AddComponent<InteractTrigger>();
            // The "[1/3]" progress and the ": [E]" key suffix are kept around the translated verb.
            // The number in "insert 4" moves before the Korean verb, and a verb with no entry
            // leaves the whole line unchanged.
            Assert.Equal("사용 [1/3] : [E]", LocalizationApi.Cursor(plain, "Use [1/3] : [E]"));
            Assert.Equal("웨이브 2 시작 [E]", LocalizationApi.Cursor(plain, "Spawn wave 2 [E]"));
            Assert.Equal("4 입력", LocalizationApi.Cursor(plain, "insert 4"));
            Assert.Equal("Dance : [E]", LocalizationApi.Cursor(plain, "Dance : [E]"));
        }

        [Fact]
        public void GameplayMatchesOnlyTheWholeWarningOrUseCount()
        {
            // Only the whole warning matches; with one extra trailing newline the text is returned
            // as it was.
            const string risk = "HEALTH RISK!\n\nForeign matter in the air filter\n\nFilter blockage: 7%";
            Assert.Equal("건강 위험!\n\n공기 필터에서 이물질 감지\n\n필터 막힘: 7%", LocalizationApi.Gameplay(risk));
            Assert.Equal(risk + "\n", LocalizationApi.Gameplay(risk + "\n"));
            // The use count matches only when it is the entire text, so the longer "Only 3 uses
            // left" is not touched.
            Assert.Equal("Only 3 uses left", LocalizationApi.Gameplay("Only 3 uses left"));
        }

        [Fact]
        public void ScanDetailLabelsApplyToAllNodesAndDangerLinesOnlyToEnemies()
        {
            // Labels are trimmed and translated for any node. Danger lines change only when the
            // second argument is true: lower case still matches, and the value after "Cause of
            // death:" is kept. With a leading space the danger line is not matched, and empty
            // input stays empty.
            Assert.Equal("가치:", LocalizationApi.ScanDetail(" Value: ", false));
            Assert.Equal("정체불명의 개체", LocalizationApi.ScanDetail("unknown entity", true));
            Assert.Equal("Unknown Entity", LocalizationApi.ScanDetail("Unknown Entity", false));
            Assert.Equal("사망 원인: Unknown", LocalizationApi.ScanDetail("Cause of death: Unknown", true));
            Assert.Equal(" Cause of death: Unknown", LocalizationApi.ScanDetail(" Cause of death: Unknown", true));
            Assert.Equal("", LocalizationApi.ScanDetail("", true));
        }

        [Fact]
        public void ScanEntityTriesBodyPrefixThenAliasesThenLckpLore()
        {
            // The "body of" prefix becomes a Korean prefix followed by the player's name, and
            // aliases are matched after trimming.
            Assert.Equal("시신: Sam", LocalizationApi.ScanEntity("body of Sam"));
            Assert.Equal("포탑", LocalizationApi.ScanEntity(" Turret "));
            LocalizationApi.Lore["TulipSnakeEnemy"] = new[] { "튤립 뱀", "튤립 뱀은 작은 파충류입니다." };
            // Registering the node links the creature name to the lore key, and the first entry of
            // that lore is used as the scan name.
            LocalizationApi.RegisterLoreNode(new TerminalNode { creatureName = "Tulip Snake" }, "TulipSnakeEnemy");
            Assert.Equal("튤립 뱀", LocalizationApi.ScanEntity("Tulip Snake"));
            // A name with no entry, or blank text, is returned as it came in.
            Assert.Equal("Nobody", LocalizationApi.ScanEntity("Nobody"));
            Assert.Equal(" ", LocalizationApi.ScanEntity(" "));
        }

        [Fact]
        public void ScanNodeTextAnswersNullUnlessTheNodeSitsUnderItsOwnerWithItsEnglishText()
        {
            // The node's owner is found by the name of the object above it. The header (true) is
            // translated, but the untranslatable subtext (false) yields null.
            ScanNodeProperties cocoon = Under<ScanNodeProperties>(new GameObject("HungToDry.AbandonedCocoon"));
            cocoon.headerText = "Cocoon"; cocoon.subText = "Still warm";
            Assert.Equal("고치", LocalizationApi.ScanNodeText(cocoon, true));
            Assert.Null(LocalizationApi.ScanNodeText(cocoon, false));
            // A node with no parent has no owner, so it yields null even though its header text is
            // known.
            ScanNodeProperties loose = new GameObject("Cocoon").AddComponent<ScanNodeProperties>();
            loose.headerText = "Cocoon";
            Assert.Null(LocalizationApi.ScanNodeText(loose, true));
            ScanNodeProperties station = Under<ScanNodeProperties>(With<MedStationItem>("MedStation"));
            // A header that belongs to another owner yields null, while the station's own subtext
            // is translated.
            station.headerText = "Shutter Switch"; station.subText = "Fully heal yourself";
            Assert.Null(LocalizationApi.ScanNodeText(station, true));
            Assert.Equal("체력을 완전히 회복합니다.", LocalizationApi.ScanNodeText(station, false));
            Assert.Null(LocalizationApi.ScanNodeText(null, true));
        }

        [Fact]
        public void TerminalPostTranslatesLinesThenTheUpgradeHeadingKeepingIndent()
        {
            // "> lategame" becomes the upgrade heading with its leading indent kept and the space
            // after ">" dropped; "Back" is translated with its trailing spaces kept. The longer
            // heading in the next line is not matched.
            Assert.Equal("  >업그레이드 [LGU]\n  돌아가기  ", LocalizationApi.TerminalPost("  > lategame\n  Back  "));
            Assert.Equal("> LATEGAME UPGRADES NOW", LocalizationApi.TerminalPost("> LATEGAME UPGRADES NOW"));
        }

        [Fact]
        public void MoonInfoUsesTheFirstLevelOfTheNodeThatHasASelectableLevel()
        {
            // The first level that uses this node has no SelectableLevel and is skipped; the
            // second one supplies "8 Titan".
            TerminalNode info = new TerminalNode();
            PatchedContent.ExtendedLevels.Add(new ExtendedLevel { InfoNode = info });
            PatchedContent.ExtendedLevels.Add(new ExtendedLevel { InfoNode = info, SelectableLevel = new SelectableLevel { PlanetName = "8 Titan" } });
            LocalizationApi.MoonInfoDescriptions["8 Titan"] = "타이탄";
            Assert.Equal("타이탄", LocalizationApi.MoonInfo("TITAN", info));
            // A node found in no extended level returns the display text unchanged.
            Assert.Equal("TITAN", LocalizationApi.MoonInfo("TITAN", new TerminalNode()));
        }

        [Fact]
        public void LandingRewritesLoadedWarningsOnNarcoticOnlyAndKeepsAHangulFont()
        {
            // The header font has no Hangul, and the loaded warning's font has the two characters
            // it needs, so Landing has no reason to replace that font.
            HUDManager hud = new GameObject("HUD").AddComponent<HUDManager>();
            hud.planetInfoHeaderText = Under<TextMeshProUGUI>(hud.gameObject);
            hud.planetInfoHeaderText.font = new TMP_FontAsset();
            TMP_FontAsset hangul = new TMP_FontAsset();
            hangul.characters.UnionWith("경고");
            TextMeshProUGUI loaded = new GameObject("Warning") { scene = new Scene("Level10Narcotic") }.AddComponent<TextMeshProUGUI>();
            // This text belongs to no scene, so it stands for an unloaded prefab that Landing must
            // not change.
            TextMeshProUGUI unloaded = new GameObject("Prefab").AddComponent<TextMeshProUGUI>();
            loaded.text = unloaded.text = "!!!WARNING!!!";
            loaded.font = hangul;
            // On another moon nothing changes; the upper-case "NARCOTIC" still matches, so the
            // moon name is compared without regard to case.
            LocalizationApi.Landing(hud, "Titan");
            Assert.Equal("!!!WARNING!!!", loaded.text);
            LocalizationApi.Landing(hud, "NARCOTIC");
            Assert.Equal("!!!경고!!!", loaded.text);
            Assert.Same(hangul, loaded.font);
            Assert.Equal("!!!WARNING!!!", unloaded.text);
        }
    }
}
