using System;
using System.Reflection;
using CustomStoryLogs;
using CustomStoryLogs.Tools;
using LCKP;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using WesleysInteriorTools.Features;
using Xunit;

namespace IXRARO.Tests
{
    // Jobs 10, 11, 13 and 27: Wesley's story-log titles and bodies, the autopsy and log-placement screens, and scene text.
    [Collection("Plugin")]
    public sealed class WesleyJobTests
    {
        const string Theory1 = "<b>Archaeology Theory 1</b>\nThe drawing holds the thoughts of beasts at a dashboard.\nI think they looked like this.";
        const string Korean1 = "<b>고고학 '이론' 1호</b>\n이 도면은 약 1만 5천 년 전 계기판 앞에 걸터앉아 설정 사항을 조작하던 짐승들의 정신나간 생각을 담고 있습니다.\n나는 그들의 모습이 아래와 같았다고 생각합니다.";

        readonly PluginFixture fixture;

        public WesleyJobTests(PluginFixture fixture) { this.fixture = fixture; }

        // A HUD whose planet header lends its font, with the tip panel; font null leaves it without a header.
        static HUDManager Hud(TMP_FontAsset font)
        {
            HUDManager hud = HUDManager.Instance = new GameObject("HUD").AddComponent<HUDManager>();
            hud.planetInfoHeaderText = font == null ? null : Text("Header");
            if (font != null) hud.planetInfoHeaderText.font = font;
            hud.tipsPanelHeader = Text("Tip header");
            hud.tipsPanelBody = Text("Tip body");
            return hud;
        }

        static TextMeshProUGUI Text(string name, string text = null, GameObject parent = null)
        {
            GameObject owner = new GameObject(name);
            if (parent != null) owner.transform.parent = parent.transform;
            TextMeshProUGUI label = owner.AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        static TMP_FontAsset Font(string name, string characters = "")
        {
            TMP_FontAsset font = new TMP_FontAsset { name = name };
            font.characters.UnionWith(characters);
            return font;
        }

        // Wesley's logs registered with CustomStoryLogs, none unlocked, and a terminal that has started.
        static Terminal Logs(params CustomLogData[] logs)
        {
            StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            CustomStoryLogs.CustomStoryLogs.RegisteredLogs.Clear();
            CustomStoryLogs.CustomStoryLogs.UnlockedLogs.Clear();
            for (int index = 0; index < logs.Length; index++) CustomStoryLogs.CustomStoryLogs.RegisteredLogs[200 + index] = logs[index];
            Terminal terminal = new GameObject("Terminal").AddComponent<Terminal>();
            terminal.screenText = terminal.gameObject.AddComponent<TMP_InputField>();
            terminal.Start();
            return terminal;
        }

        static CustomLogData Log(string name, string text, string guid = "Wesley.StoryLogs")
        {
            return new CustomLogData { ModGUID = guid, LogName = name, LogText = text };
        }

        [Fact]
        public void StoryLogTitleIsKoreanInTheUnlockTipAndOnTheLogPage()
        {
            HUDManager hud = Hud(null);
            Terminal terminal = Logs(Log("Archaeology Theory 1", Theory1));
            CustomStoryLogs.CustomStoryLogs.ReceiveUnlockMsgFromServer(200);
            Assert.Equal("Found '고고학 '이론' 1호'", hud.tipsPanelBody.text);
            terminal.LoadNewNode(new TerminalNode { name = "LogsHub", displayText = "LOGS\n\n[currentUnlockedLogsList]" });
            Assert.Equal("LOGS\n고고학 '이론' 1호 <color=#FFD166>(New!)</color>\n", terminal.screenText.text);
        }

        [Fact]
        public void StoryLogTitleRulesKeepUnknownTitlesAndTheTypedNameInEnglish()
        {
            HUDManager hud = Hud(null);
            Terminal terminal = Logs(Log("Archaeology Theory 1", Theory1), Log("Lost Notes", "Nobody kept these."));
            CustomStoryLogs.CustomStoryLogs.ReceiveUnlockMsgFromServer(201);
            Assert.Equal("Found 'Lost Notes'", hud.tipsPanelBody.text);
            Assert.Equal("Archaeology Theory 1", terminal.logEntryFiles[0].creatureName);
        }

        [Fact]
        public void StoryLogBodyIsKoreanWhenTheTerminalAddsTheLog()
        {
            Terminal terminal = Logs(Log("Archaeology Theory 1", Theory1 + "\n\n"));
            CustomStoryLogs.CustomStoryLogs.ReceiveUnlockMsgFromServer(200);
            terminal.LoadNewNode(terminal.logEntryFiles[0]);
            Assert.Equal(Korean1 + "\n\n", terminal.screenText.text);
        }

        [Fact]
        public void StoryLogBodyRulesMatchGuidAndNameKeepTrailingNewlinesAndLeaveOthers()
        {
            Terminal terminal = Logs(Log("Archaeology Theory 1", Theory1 + "\r\n"), Log("Archaeology Theory 1", Theory1, "Other.Logs"),
                Log("Lost Notes", "Nobody kept these.\n"));
            Assert.Equal(new[] { Korean1 + "\r\n", Theory1, "Nobody kept these.\n" }, terminal.logEntryFiles.ConvertAll(node => node.displayText));

            // A node that still holds English is translated as it loads; others keep their text.
            foreach (int id in new[] { 200, 201, 202, 7 }) CustomStoryLogs.CustomStoryLogs.ReceiveUnlockMsgFromServer(id);
            TerminalNode english = new TerminalNode { storyLogFileID = 200, displayText = Theory1 };
            TerminalNode other = new TerminalNode { storyLogFileID = 201, displayText = Theory1 };
            TerminalNode lost = new TerminalNode { storyLogFileID = 202, displayText = "Hand-written" };
            TerminalNode unregistered = new TerminalNode { storyLogFileID = 7, displayText = "Game log" };
            foreach (TerminalNode node in new[] { english, other, lost, unregistered }) terminal.LoadNewNode(node);
            Assert.Equal(new[] { Korean1 + "\r\n", Theory1, "Hand-written", "Game log" }, new[] { english.displayText, other.displayText, lost.displayText, unregistered.displayText });
        }
    }
}
