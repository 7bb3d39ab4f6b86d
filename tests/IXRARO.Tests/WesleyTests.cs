/*
 * Checks the Korean text for story-log titles and bodies, autopsy labels, the log placement tool
 * and labels in loaded scenes. It also checks that labels borrow the HUD font only when theirs
 * lacks Hangul. Hud and Font build a HUD whose header font may lack Hangul or be absent, so facts
 * can watch which font a label ends with. Logs registers CustomStoryLogs entries from id 200 and
 * starts the terminal before unlock messages or node loads. Scene facts rely on the plugin's
 * sceneLoaded handler, which the OnDestroy fact removes and then re-adds by reflection, so the
 * later facts in the collection still have it.
 */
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
    // Wesley's story-log titles and bodies, the autopsy and log-placement screens, and scene text.
    [Collection("Plugin")]
    public sealed class WesleyTests
    {
        /// <summary>
        /// Theory1 is the English log text, and Korean1 is its expected translation. Facts append
        /// trailing newlines to Theory1 to check that the translation keeps them.
        /// </summary>
        const string Theory1 = "<b>Archaeology Theory 1</b>\nThe drawing holds the thoughts of beasts at a dashboard.\nI think they looked like this.";
        const string Korean1 = "<b>고고학 '이론' 1호</b>\n이 도면은 약 1만 5천 년 전 계기판 앞에 걸터앉아 설정 사항을 조작하던 짐승들의 정신나간 생각을 담고 있습니다.\n나는 그들의 모습이 아래와 같았다고 생각합니다.";

        readonly PluginFixture fixture;

        public WesleyTests(PluginFixture fixture) { this.fixture = fixture; }

        // The HUD of the HUD tests, whose planet header lends its font; font null leaves it without a header.
        internal static HUDManager Hud(TMP_FontAsset font)
        {
            HUDManager hud = HudTests.Hud();
            hud.planetInfoHeaderText = font == null ? null : Text("Header");
            if (font != null) hud.planetInfoHeaderText.font = font;
            return hud;
        }

        /// <summary>
        /// The label gets its own GameObject, optionally under parent. Its text may stay null.
        /// </summary>
        static TextMeshProUGUI Text(string name, string text = null, GameObject parent = null)
        {
            GameObject owner = new GameObject(name);
            if (parent != null) owner.transform.parent = parent.transform;
            TextMeshProUGUI label = owner.AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        /// <summary>
        /// characters holds the glyphs the font claims. Left empty, the font counts as lacking
        /// Hangul, like "HUD" and "Latin" here.
        /// </summary>
        internal static TMP_FontAsset Font(string name, string characters = "")
        {
            TMP_FontAsset font = new TMP_FontAsset { name = name };
            font.characters.UnionWith(characters);
            return font;
        }

        // Wesley's logs registered with CustomStoryLogs, none unlocked, and a terminal that has started.
        static Terminal Logs(params CustomLogData[] logs)
        {
            Terminal terminal = HudTests.Logs();
            // Log i gets id 200 + i, so an id like 7 stays unregistered. Start runs after
            // registration, and the facts then read logEntryFiles.
            for (int index = 0; index < logs.Length; index++) CustomStoryLogs.CustomStoryLogs.RegisteredLogs[200 + index] = logs[index];
            terminal.Start();
            return terminal;
        }

        /// <summary>
        /// Translation needs both this GUID and the log name to match. The same name under
        /// "Other.Logs" stays English.
        /// </summary>
        static CustomLogData Log(string name, string text, string guid = "Wesley.StoryLogs")
        {
            return new CustomLogData { ModGUID = guid, LogName = name, LogText = text };
        }

        [Fact]
        public void StoryLogTitleIsKoreanInTheUnlockTipAndOnTheLogPage()
        {
            HUDManager hud = Hud(null);
            Terminal terminal = Logs(Log("Archaeology Theory 1", Theory1));
            // The tip quotes the Korean title, and the quotes inside the title are kept as they
            // are.
            CustomStoryLogs.CustomStoryLogs.ReceiveUnlockMsgFromServer(200);
            Assert.Equal("Found '고고학 '이론' 1호'", hud.tipsPanelBody.text);
            terminal.LoadNewNode(new TerminalNode { name = "LogsHub", displayText = "LOGS\n\n[currentUnlockedLogsList]" });
            // The placeholder becomes the list of unlocked logs, with the Korean title and a
            // "(New!)" tag.
            Assert.Equal("LOGS\n고고학 '이론' 1호 <color=#FFD166>(New!)</color>\n", terminal.screenText.text);
        }

        [Fact]
        public void StoryLogTitleRulesKeepUnknownTitlesAndTheTypedNameInEnglish()
        {
            HUDManager hud = Hud(null);
            Terminal terminal = Logs(Log("Archaeology Theory 1", Theory1), Log("Lost Notes", "Nobody kept these."));
            // "Lost Notes" has no entry, so its tip stays English. The creatureName of the first
            // log stays English as well, although that log is translated elsewhere.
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
            // The body is replaced as the terminal loads the node, and its trailing "\n\n" is
            // kept.
            Assert.Equal(Korean1 + "\n\n", terminal.screenText.text);
        }

        [Fact]
        public void StoryLogBodyRulesMatchGuidAndNameKeepTrailingNewlinesAndLeaveOthers()
        {
            Terminal terminal = Logs(Log("Archaeology Theory 1", Theory1 + "\r\n"), Log("Archaeology Theory 1", Theory1, "Other.Logs"),
                Log("Lost Notes", "Nobody kept these.\n"));
            // At registration only the matching GUID and name is translated, and its "\r\n" is
            // kept. The other GUID and the unknown name stay as registered.
            Assert.Equal(new[] { Korean1 + "\r\n", Theory1, "Nobody kept these.\n" }, terminal.logEntryFiles.ConvertAll(node => node.displayText));

            // A node that still holds English is translated as it loads; others keep their text.
            foreach (int id in new[] { 200, 201, 202, 7 }) CustomStoryLogs.CustomStoryLogs.ReceiveUnlockMsgFromServer(id);
            TerminalNode english = new TerminalNode { storyLogFileID = 200, displayText = Theory1 };
            TerminalNode other = new TerminalNode { storyLogFileID = 201, displayText = Theory1 };
            TerminalNode lost = new TerminalNode { storyLogFileID = 202, displayText = "Hand-written" };
            TerminalNode unregistered = new TerminalNode { storyLogFileID = 7, displayText = "Game log" };
            // Node 200 still holds English and is translated on load, taking the registered log's
            // "\r\n". 201 stays because its GUID differs, and 202 and the unregistered 7 keep
            // their own text.
            foreach (TerminalNode node in new[] { english, other, lost, unregistered }) terminal.LoadNewNode(node);
            Assert.Equal(new[] { Korean1 + "\r\n", Theory1, "Hand-written", "Game log" }, new[] { english.displayText, other.displayText, lost.displayText, unregistered.displayText });
        }

        [Fact]
        public void AutopsyNamesAndHintAreKoreanInTheHudFont()
        {
            TMP_FontAsset hudFont = Font("HUD");
            Hud(hudFont);
            AutopsyObjective autopsy = new GameObject("Autopsy").AddComponent<AutopsyObjective>();
            autopsy.NameTexts.Add(Text("Name"));
            autopsy.MorgueNameTexts.Add(Text("Morgue name"));
            // "HEART" becomes "심장" in both lists, and the name label takes the HUD header's font.
            autopsy.SetupAutopsyValuesClientRpc(new[] { "HEART" });
            Assert.Equal(new[] { "심장", "심장" }, new[] { autopsy.NameTexts[0].text, autopsy.MorgueNameTexts[0].text });
            Assert.Same(hudFont, autopsy.NameTexts[0].font);
            AutopsyHint hint = new GameObject("Hint").AddComponent<AutopsyHint>();
            hint.text = Text("Hint text");
            // The whole English sentence is replaced by one Korean sentence.
            hint.SetText("TAKE THE ORGANS TO THE MORGUE");
            Assert.Equal("장기를 영안실로 가져가십시오", hint.text.text);
        }

        [Fact]
        public void SceneLabelRulesMatchTheTrimmedWholeTextAndBorrowTheHudFontOnlyForMissingHangul()
        {
            TMP_FontAsset hudFont = Font("HUD"), korean = Font("Korean", "간심장");
            Hud(hudFont);
            // " LIVER " matches after trimming and takes the HUD font. Lower-case "liver" is left
            // with its text and a null font. The Korean font covers 간심장, so "Own font" keeps it.
            // The inactive label is translated too.
            TextMeshProUGUI padded = Text("Padded", " LIVER "), lower = Text("Lower", "liver"), own = Text("Own font", "HEART"), hidden = Text("Hidden", "HEART");
            own.font = korean;
            hidden.gameObject.SetActive(false);
            new GameObject("RoundManager").AddComponent<RoundManager>().GeneratedFloorPostProcessing();
            Assert.Equal(new[] { "간", "liver", "심장", "심장" }, new[] { padded.text, lower.text, own.text, hidden.text });
            Assert.Equal(new[] { hudFont, null, korean }, new[] { padded.font, lower.font, own.font });

            // Without a HUD header, the text is still translated, but the font stays null.
            Hud(null);
            TextMeshProUGUI noHud = Text("No HUD", "LIVER");
            new GameObject("RoundManager").AddComponent<RoundManager>().GeneratedFloorPostProcessing();
            Assert.Equal("간", noHud.text);
            Assert.Null(noHud.font);
        }

        [Fact]
        public void LogPlacementMenuAndStatusAreKorean()
        {
            Hud(Font("HUD"));
            LogPlacementTool tool = new GameObject("Tool").AddComponent<LogPlacementTool>();
            tool.canvas = new GameObject("Canvas").transform;
            TextMeshProUGUI moon = Text("Moon", "Moon", tool.canvas.gameObject), undo = Text("Undo", "Undo", tool.canvas.gameObject);
            // Only "Moon" under the canvas has an entry; "Undo" stays English.
            tool.ActivateTool();
            Assert.Equal(new[] { "위성", "Undo" }, new[] { moon.text, undo.text });

            LogPlacementUI placement = new GameObject("Placement").AddComponent<LogPlacementUI>();
            placement.statusText = Text("Status");
            // A fresh StartOfRound with nothing set on it makes the status read "not landed" in
            // Korean.
            StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            placement.Update();
            Assert.Equal("위성에 착륙하지 않았습니다!", placement.statusText.text);
        }

        [Fact]
        public void PlacementInputFieldsTakeTheHudFontOnlyWhenOneExistsAndTheirsLacksHangul()
        {
            TMP_FontAsset hudFont = Font("HUD"), korean = Font("Korean", "위");
            TMP_InputField[] fields = new TMP_InputField[3];
            // The first pass has a HUD font; the second has none. Each pass builds new fields, so
            // the fonts from the first pass don't carry over.
            foreach (TMP_FontAsset font in new[] { hudFont, null })
            {
                Hud(font);
                LogPlacementTool tool = new GameObject("Tool").AddComponent<LogPlacementTool>();
                tool.canvas = new GameObject("Canvas").transform;
                for (int index = 0; index < fields.Length; index++)
                {
                    fields[index] = new GameObject("Field").AddComponent<TMP_InputField>();
                    fields[index].transform.parent = tool.canvas;
                    fields[index].textComponent = Text("Field text", "Enter text...");
                }
                // Field 1's font covers Hangul and is kept in both passes. Field 2's font has none
                // and is replaced only when a HUD font exists. Field 0 starts with a null font and
                // takes the HUD font or stays null.
                fields[1].textComponent.font = korean;
                fields[2].textComponent.font = Font("Latin");
                tool.ActivateTool();
                Assert.Equal(font == null ? new[] { null, korean, fields[2].textComponent.font } : new[] { hudFont, korean, hudFont },
                    Array.ConvertAll(fields, field => field.textComponent.font));
            }
        }

        // A label under a root object of the named scene.
        static TextMeshProUGUI Label(string scene, string root, string name, string text)
        {
            // The label's parent is a root object in the named scene. The scene, the root name and
            // the label name together select the table.
            return Text(name, text, new GameObject(root) { scene = new Scene(scene) });
        }

        [Fact]
        public void SceneTextIsKoreanWhenItsSceneLoads()
        {
            TMP_FontAsset hudFont = Font("HUD");
            Hud(hudFont);
            TextMeshProUGUI warning = Label("Level2Flow", "ShipWarningDisplay", "Warning", "!!!WARNING!!!");
            // Loading the scene triggers the plugin's sceneLoaded handler. It translates the label
            // and gives it the HUD font.
            SceneManager.LoadScene("Level2Flow");
            Assert.Equal("!!!경고!!!", warning.text);
            Assert.Same(hudFont, warning.font);
        }

        [Fact]
        public void SceneTextRulesPickTheTableByRootSceneAndLabelName()
        {
            Hud(Font("HUD"));
            // This entry serves only the doorHydraulics label.
            LocalizationApi.StatusText["DOOR POWER:"] = "문 전원:";
            TextMeshProUGUI[] labels = {
                Label("Level2Flow", "ShipWarningDisplay", "Status", "Autopilot status: nominal"),
                Label("OldredScene", "Cube.002", "LogText1", "UNABLE TO START.\r\nPLEASE FIX ISSUES\nPress any key"),
                Label("OldredScene", "Cube.002", "Screen", "UNABLE TO START."),
                Label("OtherScene", "Cube.002", "LogText1", "UNABLE TO START."),
                Label("BerunahScene", "Cutscenestuff", "Line", "I was there"),
                Label("EmpraScene", "Cutscenestuff", "LowO2Warning", "ALERT!"),
                Label("EmpraScene", "Cutscenestuff", "Line", "ALERT!"),
                Label("SpecialPlaceScene", "Environment", "doorHydraulics", "DOOR POWER:"),
                Label("SpecialPlaceScene", "Environment", "Door", "DOOR POWER:") };
            foreach (string scene in new[] { "Level2Flow", "OldredScene", "OtherScene", "BerunahScene", "EmpraScene", "SpecialPlaceScene" })
                SceneManager.LoadScene(scene);
            // Label by label: "Status" stays English. Under "LogText1" in OldredScene only the
            // "PLEASE FIX ISSUES" line changes, and "\r\n" and the other lines stay as they were.
            // The same text under "Screen", or in OtherScene, stays English. BerunahScene's "Line"
            // is translated. In EmpraScene only "LowO2Warning" is translated. In SpecialPlaceScene
            // only "doorHydraulics" is translated.
            Assert.Equal(new[] { "Autopilot status: nominal", "UNABLE TO START.\r\n문제를 해결하십시오.\nPress any key", "UNABLE TO START.", "UNABLE TO START.",
                "나는 거기에 있었다", "경고!", "ALERT!", "문 전원:", "DOOR POWER:" }, Array.ConvertAll(labels, label => label.text));
        }

        [Fact]
        public void OnDestroyStopsTranslatingLoadedScenesAndTurnsTheShipCameraFixOff()
        {
            TextMeshProUGUI alert = Label("EmpraScene", "Cutscenestuff", "LowO2Warning", "ALERT!");
            // Builds a ship camera with one crew member's hat renderer. After the plugin is gone,
            // the first rendered entry must not contain "Hat".
            Camera ship = FixTests.ShipCamera(FixTests.Crew("Alex")[0], ~(1 << 23), out Renderer hat);
            // Destroying the fixture's plugin runs its OnDestroy. Its Harmony patches stay in
            // place for the rest of the process.
            UnityEngine.Object.Destroy(fixture.Plugin);
            try
            {
                SceneManager.LoadScene("EmpraScene");
                Assert.Equal("ALERT!", alert.text);
                Assert.DoesNotContain("Hat", UnityEngine.Rendering.RenderPipelineManager.RenderFrame(ship)[0]);
            }
            finally
            {
                // The plug-in's patches stay for the process; the other tests still need its scene
                // handler and camera fix.
                SceneManager.sceneLoaded += (Action<Scene, LoadSceneMode>)Delegate.CreateDelegate(typeof(Action<Scene, LoadSceneMode>),
                    typeof(ScrapDisplayPlugin).GetMethod("TranslateWesleySceneText", BindingFlags.NonPublic | BindingFlags.Static));
                // The handler and the camera fix are reached by their non-public names. If either
                // method is renamed, GetMethod returns null, and the finally block throws.
                typeof(ScrapDisplayPlugin).Assembly.GetType("DravaTia.GeneralImprovementsCameraFix.InternalCameraFix")
                    .GetMethod("Enable", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new BepInEx.Logging.ManualLogSource("IXRARO") });
                // The round is ended last, after the handler and the camera fix are back.
                FixTests.EndRound();
            }
        }
    }
}
