/*
 * Checks Korean text in other mods' HUD pieces once the plug-in has patched them. It covers the
 * ghost camera's controls and cursor tip, health, totals, clock and loot pop-up, scan totals, the
 * end screen, a cocoon and pet, version tips, the penalty line and the ship door display. Each
 * test builds fresh objects, calls the methods the game would and reads back the text fields they
 * set. ReportLabels, DeathReasons and the other LocalizationApi tables are static, so entries a
 * test adds stay for later tests in the run.
 */
using System;
using System.Collections;
using AdvancedFeatures;
using ButteryFixes.Patches.General;
using GeneralImprovements.Patches;
using GeneralImprovements.Utilities;
using LCKP;
using LethalHUD.CustomHUD.Refs;
using LethalHUD.HUD;
using LethalHUD.Misc;
using Poltergeist;
using Poltergeist.GhostInteractibles;
using SpiderCocoon;
using TMPro;
using UnityEngine;
using Xunit;

namespace IXRARO.Tests
{
    // Other mods' HUD text, through the patches that Awake put on their methods.
    [Collection("Plugin")]
    public sealed class ModHudTests
    {
        public ModHudTests(PluginFixture fixture) { }

        // Something under the ghost's cursor with the given tip.
        sealed class Tip(string text) : IGhostInteractible
        {
            /// <summary>
            /// Returns its text unchanged, so any translation the cursor shows must come from the
            /// patched LateUpdate.
            /// </summary>
            public string GetTipText() => text;
        }

        static string Cursor(string tip)
        {
            SpectatorCamController ghost = new GameObject("Ghost camera").AddComponent<SpectatorCamController>();
            ghost.hovered = new Tip(tip);
            // LateUpdate reads hovered and writes tipText, the step the game runs each frame.
            ghost.LateUpdate();
            return ghost.tipText;
        }

        [Fact]
        public void PoltergeistControlsTeleportAndCursorTip()
        {
            SpectatorCamController ghost = new GameObject("Ghost camera").AddComponent<SpectatorCamController>();
            ghost.UpdateControlText();
            ghost.TeleportToPlayer("Alice");
            ghost.hovered = new GameObject("Door").AddComponent<GhostDoor>();
            ghost.LateUpdate();
            Assert.Equal("다음 플레이어\n이전 플레이어\n유령 모드 종료", ghost.controlText);
            Assert.Equal("순간이동: Alice", ghost.messageText);
            // The door supplies its own tip through the same path; the "(10)" cost after the key
            // is kept.
            Assert.Equal("문 열기: [LMB] (10)", ghost.tipText);
        }

        [Fact]
        public void GhostTipIsTranslatedWholeAsLockTimerOrAsLabelWithKeyHoldAndCost()
        {
            // A whole tip is matched after trimming its outer spaces.
            Assert.Equal("유령 모드 종료", Cursor("  Exit ghost mode "));
            // The lock timer keeps its number, and "sec." becomes a Korean unit.
            Assert.Equal("자물쇠 따는 중: 2.5초 남음", Cursor("Picking lock: 2.5 sec."));
            // A semicolon after the label is accepted and shown as a colon, and "(Hold)" is
            // translated.
            Assert.Equal("문 열기: [E] (길게 누르기)", Cursor("Open door; [E] (Hold)"));
            // An unknown label, or a tip of two lines, stays whole in English.
            Assert.Equal("Haunt [E] (5)", Cursor("Haunt [E] (5)"));
            Assert.Equal("Open door\n[E]", Cursor("Open door\n[E]"));
            Assert.Equal("", Cursor(""));
        }

        [Fact]
        public void LethalHudHealthTotalClockAndLootPopup()
        {
            PlayerHPDisplay health = new GameObject("Health").AddComponent<PlayerHPDisplay>();
            // Health 0 shows the shared "Dead" label that the fixture put in LCKP's table.
            health.UpdateNumber(0);
            ScrapValueDisplay total = new GameObject("Total").AddComponent<ScrapValueDisplay>();
            total.UpdateInventoryTotal(120);
            ClockController clock = new GameObject("Clock").AddComponent<ClockController>();
            clock.TryOverrideClock(true);
            LootInfoManager loot = new GameObject("Loot").AddComponent<LootInfoManager>();
            IEnumerator popup = loot.DisplayCoroutine(35);
            // The first MoveNext runs the coroutine to its first yield, where the value line has
            // been set.
            popup.MoveNext();
            Assert.Equal(new[] { "사망", "합계: $120", "함선 안", "전리품: $35" }, new[] { health.text, total.text, clock.text, loot.text });
            // The pop-up's blank text stays blank.
            popup.MoveNext();
            Assert.Equal("", loot.text);
        }

        // The mod's own table is read with the text as it is; LCKP's shared labels with the text
        // trimmed.
        [Fact]
        public void ScopeReadsOwnTableRawAndSharedTableTrimmed()
        {
            StatsDisplay stats = new GameObject("Stats").AddComponent<StatsDisplay>();
            // A count of 2 fills the mod's own label, with the number kept after the colon.
            stats.UpdateStatsText(2);
            LHHealthBarRefs bar = new GameObject("Bar").AddComponent<LHHealthBarRefs>();
            bar.UpdateHealthUI(0);
            Assert.Equal(new[] { "사망 횟수: 2", "사망" }, new[] { stats.text, bar.label });
        }

        [Fact]
        public void GeneralImprovementsScanTotalAndHealthFallBackToSharedLabels()
        {
            // scannedValue is static and must be set before Update, which writes scrapText from
            // it.
            HUDManagerPatch.scannedValue = 250;
            HUDManagerPatch.Update();
            Assert.Equal("스캔한 가치: $250", HUDManagerPatch.scrapText);
            // 100, 30 and 0 out of 100 give three states; the third comes from the shared "Dead"
            // label.
            Assert.Equal(new[] { "건강함", "부상", "사망" },
                Array.ConvertAll(new[] { 100, 30, 0 }, value => ObjectHelper.GetEntityHealthDescription(value, 100)));
        }


        static TextMeshProUGUI Label(GameObject parent, string text)
        {
            // The object is named after its text, or "Label" when the text is null.
            TextMeshProUGUI label = new GameObject(text ?? "Label").AddComponent<TextMeshProUGUI>();
            // Parenting matters: Shown and the note-row lookups find labels only as children.
            label.transform.parent = parent.transform;
            label.text = text;
            return label;
        }

        // An end screen holding the given labels, with an empty row for each kind of note, and the
        // game's stats with the given player notes.
        static EndOfGameStatUIElements Endscreen(string[] labels, params string[] notes)
        {
            // Endscreen's containers are static; each call replaces them, so labels from earlier
            // tests drop out.
            GameObject panel = AdvancedFeatures.Endscreen.Container = new GameObject("Endscreen");
            GameObject[] rows = Array.ConvertAll(new[] { "Players", "Dead", "Missing" }, name => new GameObject(name));
            foreach (GameObject row in rows) row.transform.parent = panel.transform;
            AdvancedFeatures.Endscreen.PlayerNoteContainer = rows[0].transform;
            AdvancedFeatures.Endscreen.DeadNoteContainer = rows[1].transform;
            AdvancedFeatures.Endscreen.MissingNoteContainer = rows[2].transform;
            // Rows are added before the loose labels, which is why Shown lists row contents first.
            foreach (string label in labels) Label(panel, label);
            EndOfGameStatUIElements stats = new GameObject("Stats").AddComponent<EndOfGameStatUIElements>();
            // The note labels sit on the stats object, outside the panel; after Open their text
            // shows up among the panel's labels.
            stats.playerNotesText = Array.ConvertAll(notes, note => Label(stats.gameObject, note));
            return stats;
        }

        // The end screen's labels, rows first.
        static string[] Shown()
        {
            // Passing true includes inactive labels; results come in hierarchy order.
            return Array.ConvertAll(AdvancedFeatures.Endscreen.Container.GetComponentsInChildren<TMP_Text>(true), label => label.text);
        }

        [Fact]
        public void EndScreenTranslatesItsLabelsNotesCauseOfDeathAndHeading()
        {
            // The key is the whole note, heading and all, but the panel shows only the translated
            // text after the heading.
            LocalizationApi.ReportLabels["Notes:\nThe laziest employee."] = "특이 사항:\n가장 게으른 직원.";
            LocalizationApi.DeathReasons["Crushed"] = "압사";
            EndOfGameStatUIElements stats = Endscreen(new[] { "Deceased" }, "Notes:\nThe laziest employee.");
            // Name and translated cause are joined with ": " into a label in the dead row.
            AdvancedFeatures.Endscreen.AddDeceasedNote(1, "Alice", "Crushed");
            AdvancedFeatures.Endscreen.Open(stats);
            Assert.Equal(new[] { "가장 게으른 직원.", "Alice: 압사", "사망자" }, Shown());

            TextMeshProUGUI heading = new GameObject("Heading").AddComponent<TextMeshProUGUI>();
            IEnumerator menu = AdvancedFeatures.Endscreen.AnimateMenu(heading);
            // One step of the animation is enough to set the loading heading.
            menu.MoveNext();
            Assert.Equal("보고서를 불러오는 중...", heading.text);
        }

        [Fact]
        public void EndScreenRules()
        {
            // LCKP's report labels win over the mod's table; written "\n" counts as a line break;
            // labels in the note rows and unknown labels stay.
            LocalizationApi.ReportLabels["Performance Report"] = "실적 보고서";
            // The key holds a real line break. The panel's label is written with a backslash and
            // "n" and padded with spaces, yet it still matches.
            LocalizationApi.ReportLabels["Most\nProfitable"] = "최고\n수익";
            EndOfGameStatUIElements stats = Endscreen(new[] { "Performance Report", " Most\\nProfitable ", "Missing", "Unknown" },
                "특이 사항:", "Notes:\nMost paranoid.");
            // "Missing" in a note row stays, while the same word among the panel's own labels is
            // translated.
            Label(AdvancedFeatures.Endscreen.MissingNoteContainer.gameObject, "Missing");
            AdvancedFeatures.Endscreen.Open(stats);
            Assert.Equal(new[] { "", "Most paranoid.", "Missing", "실적 보고서", "최고\n수익", "실종자", "Unknown" }, Shown());

            // A cause of death is looked up trimmed; one that is unknown or blank stays as it was.
            LocalizationApi.DeathReasons["Crushed"] = "압사";
            foreach (string cause in new[] { " Crushed ", "Lost in space ", " " })
                AdvancedFeatures.Endscreen.AddDeceasedNote(1, "Bob", cause);
            // A blank cause keeps its spaces, giving "Bob: " followed by the one space.
            Assert.Equal(new[] { "Bob: 압사", "Bob: Lost in space ", "Bob:  " },
                Array.ConvertAll(AdvancedFeatures.Endscreen.DeadNoteContainer.GetComponentsInChildren<TMP_Text>(true), label => label.text));
        }

        [Fact]
        public void HungToDryRescueTimerPetAndVersionTip()
        {
            Cocoon cocoon = new Cocoon();
            // 12 seconds to rescue becomes a Korean timer line with the number kept.
            cocoon.UpdateRescue(12);
            SpiderPet pet = new SpiderPet();
            pet.Rename("Fluffy");
            // The name and both versions are moved into the Korean sentence.
            VersionCheck.Tip("Bob has Hung to Dry 1.13.0, you have 1.12.0. Everyone in the lobby needs the same version.");
            Assert.Equal(new[] { "구조까지 12초", "새 이름: Fluffy", "Fluffy (애완)" }, new[] { cocoon.rescueText, pet.status, pet.Label() });
            Assert.Equal("Bob 님의 Hung to Dry는 1.13.0, 내 버전은 1.12.0입니다. 로비의 모든 플레이어가 같은 버전을 사용해야 합니다.", VersionCheck.lastTip);
        }

        [Fact]
        public void HungToDryHasNoSharedLabelsAndKeepsOtherVersionTips()
        {
            SpiderPet pet = new SpiderPet();
            // Died sets "Dead", which stays in English even though the fixture put "Dead" in
            // LCKP's shared table.
            pet.Died();
            Assert.Equal("Dead", pet.status);
            // Tips that leave the known shape stay as they are: another subject with a trailing
            // sentence, a version with a "v" before it, or an empty tip.
            foreach (string tip in new[] { "The host has Hung to Dry 1.13 and you have 1.12. Everyone in the lobby needs the same version. Really.",
                "Bob has Hung to Dry v1.13, you have 1.12. Everyone in the lobby needs the same version.", "" })
            {
                VersionCheck.Tip(tip);
                Assert.Equal(tip, VersionCheck.lastTip);
            }
            VersionCheck.Tip("Bob\nAlice has an older Hung to Dry (before 1.12.0). Everyone in the lobby needs the same version.");
            // The older-version form keeps everything before "has" as the name, even across a line
            // break.
            Assert.StartsWith("Bob\nAlice 님이 구형 Hung to Dry", VersionCheck.lastTip);
        }

        [Fact]
        public void ButteryFixesPenaltyLineKeepsItsPlaceholders()
        {
            // Arguments 2, 1 and 40 fill the shared format as {0}=2, {1}=40 and {2}=1, so the
            // second and third arguments swap places.
            HUDManagerPatches.HUDManager_Post_ApplyPenalty(2, 1, 40);
            Assert.Equal("사망자 2명: -40%\n(시신 1구 회수)", HUDManagerPatches.penaltyText);
        }

        [Fact]
        public void ShipDoorDisplayTranslatesItsLabelsWithTheHudFont()
        {
            LocalizationApi.VanillaGameplayLabels["Door hydraulics:"] = "문 유압:";
            TMP_FontAsset font = new TMP_FontAsset { name = "HUD font" };
            WesleyTests.Hud(font);
            HangarShipDoor door = new GameObject("Ship door").AddComponent<HangarShipDoor>();
            door.hydraulicsDisplay = new GameObject("Display");
            TextMeshProUGUI title = Label(door.hydraulicsDisplay, "Door hydraulics:"), power = Label(door.hydraulicsDisplay, "100%");
            door.SetScreenDisplay();
            // Only the translated title takes the HUD font; "100%" stays, and its font is left
            // unset.
            Assert.Equal(new object[] { "문 유압:", font, "100%", null }, new object[] { title.text, title.font, power.text, power.font });
        }
    }
}
