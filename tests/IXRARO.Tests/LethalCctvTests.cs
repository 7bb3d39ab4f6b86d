/*
 * Checks the Korean text that LethalCCTV shows once the plug-in has patched it. It covers item and
 * scan-node names, the focus overlay's status lines, mainframe pages, store rows, objective
 * markers, the signal-lost plate, the sticky note and the font used for Korean text. Overlay is
 * the shared helper: it builds a fresh overlay, sets one status line and returns what the label
 * ends up showing. The other tests call LethalCCTV's methods directly and compare the text they
 * produce.
 */
using System.Text;
using LCKP;
using TMPro;
using UnityEngine;
using Xunit;
using Y4NGZCompany.Core.Compat;
using Y4NGZCompany.Facility.Stash;
using Y4NGZCompany.ShipSystems.Surveillance;

namespace IXRARO.Tests
{
    // LethalCCTV's text, through the patches that Awake put on its methods.
    [Collection("Plugin")]
    public sealed class LethalCctvTests
    {
        /// <summary>
        /// Asking for the fixture makes sure the plug-in has started, and its patches are in place,
        /// before any test here runs.
        /// </summary>
        public LethalCctvTests(PluginFixture fixture) { }

        [Fact]
        public void CctvControlsScreensAndScanNodesAreShownInKorean()
        {
            Assert.Equal("CCTV 단말기", LocalizationApi.TranslatedName(new Item { itemName = "CCTV Terminal" }));
            // The keys are wrapped in TextMeshPro noparse tags, so their brackets are not read as
            // rich-text tags.
            Assert.Equal("CCTV 조작\n<noparse>[W/S]</noparse>  다음 카메라\n<noparse>[Q]</noparse>  나가기", CCTVFocusControlsOverlay.BuildText());
            Assert.Equal("보관함 3개 개방", Overlay("STASHES OPENED 3"));
            ScanNodeProperties node = CCTVAccessButton.BuildScanNode(new GameObject("CCTV access button"));
            Assert.Equal("CCTV 단말기 / 함선 감시", node.headerText + " / " + node.subText);
        }

        static string Overlay(string text)
        {
            CCTVFocusControlsOverlay overlay = new GameObject("CCTV overlay").AddComponent<CCTVFocusControlsOverlay>();
            overlay.SetText(text);
            return overlay.label.text;
        }

        [Fact]
        public void StatusTextTriesTheTableThenPrefixesThenNumberedPatterns()
        {
            // Lookups go in order: the whole-line table first, then a known prefix with the rest
            // kept as written, including the double space and the name.
            Assert.Equal("신호 없음", Overlay("SIGNAL LOST"));
            Assert.Equal("레이더 지도  Alice", Overlay("RADAR MAP  Alice"));
            Assert.Equal("위험도 ?", Overlay("RISK ?"));
            Assert.Equal("[Enter] 누르기", Overlay("Press [Enter]"));
            // A pattern can reorder parts: the code and count move before the Korean word, and the
            // trailing period is dropped.
            Assert.Equal("> A_C 일치 2/4", Overlay("> A_C 2/4 correct."));
            // Numbered patterns keep decimals, a dollar sign, thousands commas and minutes as
            // given.
            Assert.Equal("표적 지정 1.5초", Overlay("MARKED 1.5s"));
            Assert.Equal("총 가치 $1,250", Overlay("TOTAL VALUE $1,250"));
            Assert.Equal("환기구 봉쇄 4분", Overlay("VENTS SEALED 4 MIN"));
            Assert.Equal("3자리 더 입력하세요", Overlay("NEED 3 MORE"));
            // "RISK ?" is translated but "RISK Z" is left whole, and an empty line stays empty.
            Assert.Equal("RISK Z", Overlay("RISK Z"));
            Assert.Equal("", Overlay(""));
        }

        [Fact]
        public void MainframeScreensTranslateLiteralsMenuAndFlowTextAndPadHangulToTheColumn()
        {
            MainframeTerminalFlow flow = new MainframeTerminalFlow { ResultText = "NEED 1 MORE", Notice = "Unknown" };
            // A menu label the tables do not know stays in English beside the translated ones.
            flow.Menu.labels[2] = "Diagnostics";
            string page = MainframeTerminalScreens.Build(flow);
            // Carriage returns are stripped, so the check holds for either line ending. The
            // padding after 상태 and 보안 is part of the expected text, so any change in how Korean
            // labels are padded to the value column fails here.
            Assert.Equal("회사 메인프레임\n상태      온라인\n보안      해제\n[1] 카메라\n[2] 인터컴\n[3] Diagnostics\n1자리 더 입력하세요\nUnknown\n번호를 입력하세요",
                page.Replace("\r", ""));
            // A lower-case "signal lost" still matches the table.
            Assert.Equal("사용 불가: 신호 없음", MainframeTerminalScreens.DescribeUnavailable("signal lost"));
            StringBuilder codes = new StringBuilder();
            // Each code goes on its own line; the NEED pattern is translated and a plain number
            // passes through.
            MainframeTerminalScreens.AppendCodes(codes, new MainframeTerminalFlow { Codes = { "NEED 2 MORE", "4921" } });
            Assert.Equal("2자리 더 입력하세요\n4921\n", codes.ToString().Replace("\r", ""));
        }

        [Fact]
        public void StoreRowShowsInstalledOnlyOnTheLocalizedPageOfAnInstalledTerminal()
        {
            const string korean = "함선 설비:  \n* CCTV 단말기   가격: $300 (10% 할인)\n", english = "SHIP UPGRADES:\n* CCTV Terminal  //  Price: $300\n";
            // The price part of the Korean row becomes the installed mark only when the flag is
            // true. The English row stays even with the flag set, so only the localized page is
            // rewritten.
            Assert.Equal("함선 설비:  \n* CCTV 단말기   설치됨\n", VanillaStoreRows.Apply(korean, "* CCTV", true));
            Assert.Equal(korean, VanillaStoreRows.Apply(korean, "* CCTV", false));
            Assert.Equal(english, VanillaStoreRows.Apply(english, "* CCTV", true));
        }
    
        [Fact]
        public void ObjectiveMarkersSplitOffTheirNumberAndFallBackToContractText()
        {
            // Markers are read only through a Label property, so anonymous objects work. A known
            // word keeps its number, contract text is translated whole, an unknown label stays and
            // a null stays null.
            Assert.Equal(new[] { "차단기 12", "측량 지점", "3차 공세에서 생존", "GENERATOR 2", null },
                CctvTargetCache.CollectObjectiveMarkers(new object[] { new { Label = "BREAKER 12" }, new { Label = "SURVEY" },
                    new { Label = "Survive wave 3" }, new { Label = "GENERATOR 2" }, new { Label = (string)null } }));
        }

        [Fact]
        public void SignalLostPlateIsStillRecognisedOnceTranslated()
        {
            CCTVVanillaMonitorDisplay display = new GameObject("CCTV display").AddComponent<CCTVVanillaMonitorDisplay>();
            display.camera = 3;
            display.CreateLeftSignalLostPlate();
            // The translated plate keeps "CAM 3" after the Korean words.
            Assert.Equal("신호 없음 - CAM 3", display.left.text);
            Assert.True(display.SignalLostTextMatches(display.left.text));
            // Matching must accept the Korean plate yet still compare the camera, so CAM 2 fails
            // when camera 3 is set.
            Assert.False(display.SignalLostTextMatches("신호 없음 - CAM 2"));
        }

        [Fact]
        public void RegisteredNoteHasItsTipsAndScanNodeTranslatedAtStart()
        {
            // Read from the statics the mod registered, without creating a note.
            Assert.Equal(new[] { "메모 읽기", "버리기" }, CCTVStickyNoteItem.ItemProperties.toolTips);
            ScanNodeProperties node = CCTVStickyNoteItem.Prefab.GetComponent<ScanNodeProperties>();
            Assert.Equal("메모지 / 카메라 코드", node.headerText + " / " + node.subText);
        }

        [Fact]
        public void KoreanChromeRadarAndMainframeTextBorrowTheHudFont()
        {
            TMP_FontAsset hud = WesleyTests.Font("HUD", "한"), latin = new TMP_FontAsset();
            // The HUD font gets its own material, so the test can check that the material is taken
            // along with the font.
            hud.material = new Material();
            WesleyTests.Hud(hud);
            Material material = new Material();
            TMP_Text chrome = QuadMonitor.CreateFocusChromeText(new GameObject("Quad"), "Title", "CCTV controls", 0, 0, 1, 1, 12, latin, material);
            Assert.Equal(("CCTV 조작", hud, hud.material), (chrome.text, chrome.font, chrome.fontSharedMaterial));
            chrome = QuadMonitor.CreateFocusChromeText(new GameObject("Quad"), "Title", "Feed 2", 0, 0, 1, 1, 12, latin, material);
            // Chrome text that stays in English keeps the font and material it was given.
            Assert.Equal(("Feed 2", latin, material), (chrome.text, chrome.font, chrome.fontSharedMaterial));
            TMP_Text radar = new GameObject("Radar label").AddComponent<TextMeshProUGUI>();
            radar.font = latin;
            VanillaRadarFeed.DrawStyledLabel(radar, "bob");
            // Radar labels are upper-cased, and a Latin name keeps its font.
            Assert.Equal(("BOB", latin), (radar.text, radar.font));
            VanillaRadarFeed.DrawStyledLabel(radar, "한별");
            // A Hangul name switches the label to the HUD font.
            Assert.Same(hud, radar.font);
            MainframeTerminalPages pages = new GameObject("Mainframe").AddComponent<MainframeTerminalPages>();
            pages.Render();
            // Render alone gives the input field's text component the HUD font.
            Assert.Same(hud, pages.GetComponent<TMP_InputField>().textComponent.font);
        }
    }
}
