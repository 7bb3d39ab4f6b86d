/*
 * Checks the Korean text that the started plug-in puts on the game's HUD. It covers control tips
 * set by held items or directly on HUDManager, the Brutal tips panel and event letter, and the
 * terminal's story-log page. Helpers build fresh game objects for each test: Hud installs a new
 * HUDManager, Held raises an item's tips, Panel starts a UI panel with a given letter size, and
 * Logs with Custom set up a terminal, a round and custom logs. Assertions compare whole rendered
 * strings, so order, spacing, line ends and markers all count.
 */
using System;
using BrutalCompanyMinus;
using CustomStoryLogs;
using LCKP;
using LethalSnapProject.Behaviour;
using TMPro;
using UnityEngine;
using Xunit;

namespace IXRARO.Tests
{
    // LethalSnap and held-item control tips, Brutal's HUD, and the story-log page.
    [Collection("Plugin")]
    public sealed class HudTests
    {
        /// <summary>
        /// The mark the log page puts after a title that is unlocked but still unread; each
        /// expected page appends it after exactly those titles.
        /// </summary>
        const string New = " <color=#FFD166>(New!)</color>";

        /// <summary>
        /// Asking for the fixture makes xUnit start the plug-in once, through the "Plugin"
        /// collection, before these tests run.
        /// </summary>
        public HudTests(PluginFixture fixture) { }

        internal static HUDManager Hud()
        {
            // Net's tip RPC and the item tip code are never handed this HUD, so they can only
            // reach it through the static Instance. Each test replaces it, which keeps text from
            // earlier tests off its lines.
            HUDManager hud = HUDManager.Instance = new GameObject("HUD").AddComponent<HUDManager>();
            // Three lines, all joined by Lines, so one tip shows as "Zoom : [Q] |  | " with two
            // empty lines after it.
            hud.controlTipLines = new[] { Text(), Text(), Text() };
            hud.tipsPanelHeader = Text();
            hud.tipsPanelBody = Text();
            return hud;
        }

        // As in Unity, each text component sits on a game object.
        static TextMeshProUGUI Text()
        {
            return new GameObject("Text").AddComponent<TextMeshProUGUI>();
        }

        static string Lines(HUDManager hud)
        {
            return string.Join(" | ", Array.ConvertAll(hud.controlTipLines, line => line.text));
        }

        /// <summary>
        /// Returns the very array given to the item, so the caller sees whatever
        /// SetControlTipsForItem wrote back into itemProperties.toolTips in place.
        /// </summary>
        static string[] Held<T>(params string[] tips) where T : GrabbableObject
        {
            GrabbableObject item = new GameObject("Item").AddComponent<T>();
            item.itemProperties = new Item { toolTips = tips };
            item.SetControlTipsForItem();
            return tips;
        }

        static UI Panel(float width, float height)
        {
            UI panel = new GameObject("BrutalUI").AddComponent<UI>();
            // The letter is built with a RectTransform because its size comes from
            // rectTransform.rect. Start runs only after the rect and panelText are set, so the
            // size and text are taken from them.
            panel.letter = new GameObject("Letter", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            panel.letter.rectTransform.rect = new Rect { width = width, height = height };
            panel.panelText = Text();
            panel.Start();
            return panel;
        }

        // A terminal holding the game's logs by id, with a new round, and no custom logs yet.
        internal static Terminal Logs(params string[] titles)
        {
            // A fresh StartOfRound counts as a new round. Custom New marks are tied to the round
            // that was current when they were unlocked.
            StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            // Both registries are static, so clearing them keeps custom logs from earlier tests
            // off the page.
            CustomStoryLogs.CustomStoryLogs.RegisteredLogs.Clear();
            CustomStoryLogs.CustomStoryLogs.UnlockedLogs.Clear();
            Terminal terminal = new GameObject("Terminal").AddComponent<Terminal>();
            terminal.screenText = terminal.gameObject.AddComponent<TMP_InputField>();
            // Each title's log id is its index in logEntryFiles, so the first title is id 0 and
            // the second id 1.
            foreach (string title in titles) terminal.logEntryFiles.Add(new TerminalNode { creatureName = title });
            // The page sorts by these translated titles, so "Golden planet" (금) comes before
            // "Smells here!" (하).
            LocalizationApi.StatusText["Smells here!"] = "하수구 냄새";
            LocalizationApi.StatusText["Golden planet"] = "금빛 행성";
            return terminal;
        }

        static void Custom(int id, string title, bool hidden = false)
        {
            CustomStoryLogs.CustomStoryLogs.RegisteredLogs[id] = new CustomLogData { LogName = title, Hidden = hidden };
            // Registers the log, then unlocks it through the same call a client runs on the
            // server's message. A hidden log is registered and unlocked but is not added to the
            // page.
            CustomStoryLogs.CustomStoryLogs.ReceiveUnlockMsgFromServer(id);
        }

        static TerminalNode Hub(string page)
        {
            // The page is recognised by the node name LogsHub; on any other node TextPostProcess
            // returns the text unchanged.
            return new TerminalNode { name = "LogsHub", displayText = page };
        }

        [Fact]
        public void LethalSnapCameraTipsAreTranslatedInTheItemAndOnTheHud()
        {
            HUDManager hud = Hud();
            string[] tips = Held<PolaroidItem>("Take picture : [LMB]", "Zoom : [Q]", "Flash [F]");
            // The caller's own array now holds the Korean tips. "Flash [F]" has no colon, so it is
            // left in English.
            Assert.Equal(new[] { "사진 찍기: [LMB]", "확대/축소: [Q]", "Flash [F]" }, tips);
            Assert.Equal("사진 찍기: [LMB] | 확대/축소: [Q] | Flash [F]", Lines(hud));
        }

        [Fact]
        public void SnapTipsChangeOnlyOnSnapItemsAndSubclassesAndOnlyForAMappedKeyBeforeTheColon()
        {
            HUDManager hud = Hud();
            // On a plain GrabbableObject even a mapped snap tip stays, and only the first HUD line
            // is filled.
            Assert.Equal(new[] { "Zoom : [Q]" }, Held<GrabbableObject>("Zoom : [Q]"));
            Assert.Equal("Zoom : [Q] |  | ", Lines(hud));
            // On a PictureItem subclass the key before the colon matches regardless of case and
            // spacing, as "ZOOM: [Q]" shows. An unmapped key ("Print") or a line without a colon
            // ("zoom in") stays.
            Assert.Equal(new[] { "확대/축소: [Q]", "Print : [E]", "zoom in" }, Held<SignedPicture>("ZOOM: [Q]", "Print : [E]", "zoom in"));
        }

        /// <summary>
        /// Only a subclass of PictureItem, so the tip rules must reach subclasses of the snap items
        /// too.
        /// </summary>
        sealed class SignedPicture : PictureItem { }

        [Fact]
        public void HeldItemTipsAreTranslatedWithoutChangingTheCallersArray()
        {
            HUDManager hud = Hud();
            string[] tips = { "Press sync to start song : [LMB]", "Remaining Uses - 3", "Stored Gumballs: 2/5" };
            // The HUD shows the translation while tips[0] keeps its English, so the translation
            // must work on a copy of the caller's array.
            hud.ChangeControlTipMultiple(tips, true, null);
            // Counts keep their numbers: "Remaining Uses - 3" becomes the Korean label followed by
            // ": 3", and "2/5" is carried over as written.
            Assert.Equal("싱크 버튼으로 곡 시작 : [LMB] | 남은 사용 횟수: 3 | 보관 중인 껌 사탕: 2/5", Lines(hud));
            Assert.Equal("Press sync to start song : [LMB]", tips[0]);
        }

        [Theory]
        [InlineData("Play [E]", "곡 시작 [E]")]             // a Wesley held item: the interaction table
        [InlineData("Drink [E]", "Drink [E]")]             // a Wesley held item the table does not hold
        [InlineData("Craft [E]", "Craft [E]")]             // in the interaction table, but no held item
        [InlineData("Remaining Uses - 3 [E]", "Remaining Uses - 3 [E]")] // a key suffix rules out the counts
        [InlineData(null, null)]
        public void HeldItemTipRules(string tip, string shown)
        {
            HUDManager hud = Hud();
            hud.ChangeControlTip(1, tip);
            Assert.Equal(shown, hud.controlTipLines[1].text);
        }

        [Fact]
        public void BrutalBombardmentTipPanelAndKeyLetterAreMadeReadable()
        {
            HUDManager hud = Hud();
            Net net = new GameObject("BrutalNet").AddComponent<Net>();
            // Header and body are both translated here. With "Take cover" and false, as in the
            // next test, both stay in English.
            net.DisplayTipClientRpc("BOMBARDMENT IN 15 SECONDS", "TAKE COVER!!!", true);
            Assert.Equal("15초 후 포격 / 엄폐하세요!!!", hud.tipsPanelHeader.text + " / " + hud.tipsPanelBody.text);

            // The value is set before the panel exists, so Start must read the current value. The
            // later assignment shows the panel also follows changes.
            net.textUI.Value = "<color=#000000>Events:</color> Bounty";
            UI panel = Panel(40f, 30f);
            Assert.Equal("<color=#FFB8B8>Events:</color> Bounty", panel.panelText.text);
            // A 40 by 30 letter gets size 24 with auto-sizing on.
            Assert.Equal(24f, panel.letter.fontSize);
            Assert.True(panel.letter.enableAutoSizing);
            net.textUI.Value = "<color=#000000FF>Difficulty:</color> <color=#00ff00>Easy</color>";
            Assert.Equal("<color=#FFB8B8>Difficulty:</color> <color=#00ff00>쉬움</color>", panel.panelText.text);
        }

        [Fact]
        public void BrutalRulesChangeOnlyTheExactTipAndWrappedEasyAndKeepTheLetterBetween12And32()
        {
            HUDManager hud = Hud();
            Net net = new GameObject("BrutalNet").AddComponent<Net>();
            net.DisplayTipClientRpc("BOMBARDMENT IN 15 SECONDS", "Take cover", false);
            Assert.Equal("BOMBARDMENT IN 15 SECONDS / Take cover", hud.tipsPanelHeader.text + " / " + hud.tipsPanelBody.text);

            // "Easy" inside "Mode: Easy" stays in English, unlike "Easy" alone in its own colour
            // tag. The #000000aa tag also keeps its colour, unlike #000000 and #000000FF.
            net.textUI.Value = "<color=#00FF00>Mode: Easy</color> <color=#000000aa>x</color>";
            UI panel = Panel(50f, 50f);
            Assert.Equal("<color=#00FF00>Mode: Easy</color> <color=#000000aa>x</color>", panel.panelText.text);
            // A 50 by 50 letter and a zero-width 0 by 30 one both get the top size 32; a 10 by 10
            // letter gets the bottom size 12.
            Assert.Equal(new[] { 32f, 12f, 32f }, new[] { panel.letter.fontSize, Panel(10f, 10f).letter.fontSize, Panel(0f, 30f).letter.fontSize });
        }

        [Fact]
        public void SigurdListIsSortedByKoreanTitleInItsGameAndCustomSlotsWithNewMarks()
        {
            Terminal terminal = Logs("Smells here!", "Golden planet");
            terminal.unlockedStoryLogs.AddRange(new[] { 0, 1 });
            terminal.newlyUnlockedStoryLogs.Add(0);
            Custom(100, "Archaeology Theory 2");
            Custom(101, "Archaeology Theory 1");
            TerminalNode hub = Hub("[currentUnlockedLogsList]");
            terminal.LoadNewNode(hub);
            // The game slot comes first, sorted by Korean title, then the custom slot, sorted the
            // same way. Theory 1 therefore precedes Theory 2 though it was registered later, and
            // every row ends with "\n".
            Assert.Equal("금빛 행성\n하수구 냄새" + New + "\n고고학 '이론' 1호" + New + "\n고고학 '이론' 2호" + New + "\n", terminal.screenText.text);

            // Opening the custom log's node by its storyLogFileID clears its New mark; id 100 was
            // not opened, so it keeps its mark.
            terminal.LoadNewNode(new TerminalNode { name = "Log101", storyLogFileID = 101, displayText = "" });
            terminal.LoadNewNode(hub);
            Assert.EndsWith("\n고고학 '이론' 1호\n고고학 '이론' 2호" + New + "\n", terminal.screenText.text);
        }

        [Fact]
        public void SigurdListSortsOnlyTheLogPageAndSkipsUnknownIdsAndHiddenLogs()
        {
            Terminal terminal = Logs("Smells here!", "Golden planet");
            // Id 7 has no entry file, so it produces no row.
            terminal.unlockedStoryLogs.AddRange(new[] { 0, 7, 1 });
            Assert.Equal("Smells here!\nGolden planet", terminal.TextPostProcess("Smells here!\nGolden planet", new TerminalNode { name = "Other" }));
            // Leading spaces and CRLF endings of each row are kept while the rows are re-sorted.
            Assert.Equal("  금빛 행성\r\n  하수구 냄새\r\n", terminal.TextPostProcess("  Smells here!\r\n  Golden planet\r\n", Hub("")));

            Custom(100, "Archaeology Theory 2", hidden: true);
            Custom(101, "Archaeology Theory 1");
            // The hidden log's line is already in the text, so it stays first and unmarked. The
            // visible custom log is then appended with its mark.
            Assert.Equal("고고학 '이론' 2호\n고고학 '이론' 1호" + New + "\n", terminal.TextPostProcess("고고학 '이론' 2호", Hub("")));
        }

        [Fact]
        public void SigurdCustomNewMarksBelongToTheirRound()
        {
            Terminal terminal = Logs();
            Custom(101, "Archaeology Theory 1");
            StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            // With an empty page the custom slot starts with a newline. The log unlocked under the
            // replaced round shows without New.
            Assert.Equal("\n고고학 '이론' 1호\n", terminal.TextPostProcess("", Hub("")));
        }
    }
}
