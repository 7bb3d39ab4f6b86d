/*
 * Calls the contract mod's monitor, HUD card, catalogue, terminal page and report methods with
 * English input and compares the strings or TextMeshPro fields they produce with Korean results.
 * Some tests set static state (LocalizationApi tables, StartOfRound.Instance and the HUD font).
 * StartOfRound.Instance is reset in finally, but the table entries are never removed, so they stay
 * for the rest of the collection. Expected strings show the rules: numbers move into the Korean
 * word order, unknown words and tag attributes stay as given, and a font is only swapped when a
 * label's own font lacks Hangul.
 */
using System.Collections;
using System.Collections.Generic;
using LCKP;
using TMPro;
using UnityEngine;
using Xunit;
using Y4NGZCompany.Contracts._Shared;
using Y4NGZCompany.Experience.UITheme;

namespace IXRARO.Tests
{
    // Contracted's text, through the patches that Awake put on its methods.
    [Collection("Plugin")]
    public sealed class ContractedTests
    {
        /// <summary>
        /// The fixture is not stored; asking for it makes xUnit build the shared plugin fixture
        /// before this class runs.
        /// </summary>
        public ContractedTests(PluginFixture fixture) { }

        [Fact]
        public void ContractMonitorHudAndCatalogueAreShownInKorean()
        {
            // Build's arguments are moon, objective, status, weather and reward in that order; the
            // moon name stays as given and "Foggy" stays English.
            Assert.Equal("ORBITING: Gratar\n계약\n3차 공세에서 생존\n상태: 사망\n날씨: Foggy\n보상: $300",
                MoonContractShipMonitorText.Build("Gratar", "Survive wave 3", "Dead", "Foggy", "$300"));
            ContractHUDManager card = new GameObject("Contract HUD").AddComponent<ContractHUDManager>();
            // With false, the card is expected to show the in-progress status.
            card.BuildStatusText(false);
            Assert.Equal("상태: 진행 중", card.status.text);
            // The reward 300 comes out as "$300", and the count 4 moves into the Korean phrase.
            Assert.Equal("* Gratar  계약: 개체 4마리 포획 및 격리  보상: $300",
                MoonContractCatalogueFormatter.FormatContractLine("Gratar", "Trap and contain 4 specimens", 300));
        }

        [Fact]
        public void LabelsTranslateNumberedPhrasesFirstThenWholeWordsInAnyCaseOutsideTags()
        {
            MoonContractShipMonitor monitor = new GameObject("Contract monitor").AddComponent<MoonContractShipMonitor>();
            // Each pair is a monitor line and the expected screen text. The wave number moves into
            // the phrase; both dollar amounts, commas included, move into brackets at the end.
            // Inside the tag only the text changes, not the attribute value Status, and
            // "Contractor" is not matched because only whole words are. Empty input leaves just
            // the label.
            foreach (string[] pair in new[] {
                new[] { "Survive wave 12", "계약: 12차 공세에서 생존" },
                new[] { "Load $1,200/$4,000 scrap into the chamber", "계약: 소각로에 스크랩 투입 ($1,200/$4,000)" },
                new[] { "<color=Status>STATUS</color> Contractor", "계약: <color=Status>상태</color> Contractor" },
                new[] { "", "계약: " } })
            {
                monitor.Refresh(pair[0]);
                Assert.Equal(pair[1], monitor.screen.text);
            }
        }

        [Fact]
        public void MonitorShowsTheBilingualMoonCutWhenLongAndTheWeatherAfterItsColon()
        {
            // These static entries are never removed, so later tests in the collection still see
            // them.
            LocalizationApi.terminalMoonNames["77 Quarry"] = "채석장";
            LocalizationApi.WeatherLabels["Weather: Stormy"] = "날씨: 폭풍";
            // Build reads the planet name from the current level, so the moon name passed in is
            // not what gets looked up.
            StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            try
            {
                StartOfRound.Instance.currentLevel = new SelectableLevel { PlanetName = "77 Quarry" };
                // Both calls resolve "77 Quarry" through the current level. For the short name
                // "Quarry" the English follows in brackets, while "Quarry Excavation" yields the
                // Korean name alone.
                Assert.StartsWith("ORBITING: 채석장 (Quarry)\n", MoonContractShipMonitorText.Build("Quarry", "", "", "", ""));
                Assert.StartsWith("ORBITING: 채석장\n", MoonContractShipMonitorText.Build("Quarry Excavation", "", "", "", ""));
                // "Stormy" is looked up under the key "Weather: Stormy", the entry added above.
                Assert.EndsWith("\n날씨: 폭풍\n보상: ", MoonContractShipMonitorText.Build("", "", "", "Stormy", ""));
            }
            finally { StartOfRound.Instance = null; }
        }
    
        [Fact]
        public void PlanetInfoTranslatesOnlyItsContractLines()
        {
            string page = "GRATAR\nWeather: Rainy\nCONTRACT: Survive wave 2";
            // The page is changed in place: the existing contract line is translated, the weather
            // line stays English, and the new contract line is appended with a trailing newline.
            MoonContractTerminalTextPatch.AppendPlanetInfoContract(ref page, "Trap and contain 3 specimens");
            Assert.Equal("GRATAR\nWeather: Rainy\n계약: 2차 공세에서 생존\n계약: 개체 3마리 포획 및 격리\n", page);
        }

        [Fact]
        public void ReportRecognisesKoreanTitlesAndReadsKoreanStockLabelsAsEnglish()
        {
            ContractPerformanceReportUi report = new GameObject("Contract report").AddComponent<ContractPerformanceReportUi>();
            // Loading the prefab report sets a Korean title, which the candidate check then
            // accepts; the English "Weekly report" is rejected.
            report.ApplyPrefabReport();
            Assert.Equal("성과 보고서", report.title.text);
            Assert.True(ContractPerformanceReportUi.IsPerformanceReportTitleCandidate(report.title));
            report.title.text = "Weekly report";
            Assert.False(ContractPerformanceReportUi.IsPerformanceReportTitleCandidate(report.title));
            // One Korean status title is accepted even with a trailing space, and another is
            // rejected.
            Assert.True(ContractPerformanceReportUi.IsContractTitle("계약 · 무효 "));
            Assert.False(ContractPerformanceReportUi.IsContractTitle("계약 · 대기"));
            // Both normalizers drop a Korean label prefix, and any spaces before it, so only the
            // value is left for code that expects the English form.
            Assert.Equal("5", ContractPerformanceReportUi.NormalizeCollectedText("  회수량: 5"));
            Assert.Equal("A", ContractPerformanceReportUi.NormalizeGradeText("등급: A"));
            Assert.True(ContractPerformanceReportUi.IsVanillaBottomRowLabel("등급"));
            Assert.False(ContractPerformanceReportUi.IsVanillaBottomRowLabel("보상"));
        }

        [Fact]
        public void RowsAndFooterCellsGetTheirStringArgumentsTranslated()
        {
            // The label and the done value come back translated, and the done flag is unchanged.
            HudCheckRow row = ContractHudCardRows.Row("Objective", true);
            Assert.Equal(("목표", true, "완료"), (row.Label, row.Done, row.Value));
            List<HudRoundEndFooterCell> cells = new List<HudRoundEndFooterCell>();
            // The collected amount 450 is written as "$450" in the first cell, and the second cell
            // gets the translated objective.
            ContractPerformanceReportUi.FillRoundEndFooterCells(cells, 450, "Survive wave 2");
            Assert.Equal("회수량 $450, 등급 2차 공세에서 생존", cells[0].Caption + " " + cells[0].Value + ", " + cells[1].Caption + " " + cells[1].Value);
        }

        [Fact]
        public void TypewriterTypesTheTranslatedText()
        {
            ContractHUDManager card = new GameObject("Contract HUD").AddComponent<ContractHUDManager>();
            // The first step already shows "5", the first character of the Korean result, so the
            // coroutine types the translated text rather than the English argument.
            IEnumerator typing = card.TypewriterText(card.objective, "Survive wave 5");
            Assert.True(typing.MoveNext());
            Assert.Equal("5", card.objective.text);
            while (typing.MoveNext()) { }
            Assert.Equal("5차 공세에서 생존", card.objective.text);
        }

        [Fact]
        public void KoreanLabelsBorrowTheHudFontOnlyWhenTheirOwnLacksHangul()
        {
            // The HUD font holds a Hangul character and the card's own font holds none. The
            // translated title takes the HUD font, while the side slot stays English and keeps its
            // own font.
            TMP_FontAsset hud = WesleyTests.Font("HUD", "한");
            WesleyTests.Hud(hud);
            ContractHUDManager card = new GameObject("Contract HUD").AddComponent<ContractHUDManager>();
            TMP_FontAsset latin = new TMP_FontAsset();
            card.title.font = card.side.font = latin;
            card.ApplyLiveTitle("Gratar");
            card.BuildSideSlot("Scrap", 3);
            Assert.Equal(("계약 · Gratar", hud), (card.title.text, card.title.font));
            Assert.Equal(("Scrap: 3", latin), (card.side.text, card.side.font));
            ContractPerformanceReportUi report = new GameObject("Contract report").AddComponent<ContractPerformanceReportUi>();
            // A report font that already has Hangul is kept as it is.
            report.reportFont = new TMP_FontAsset();
            report.reportFont.characters.Add('한');
            report.ApplyReportFont(report.grade);
            Assert.Same(report.reportFont, report.grade.font);
            // Once the HUD font also lacks Hangul, there is nothing better to borrow, so the title
            // keeps its own font.
            WesleyTests.Hud(WesleyTests.Font("HUD"));
            card.title.font = latin;
            card.ApplyLiveTitle("Gratar");
            Assert.Same(latin, card.title.font);
        }
    }
}
