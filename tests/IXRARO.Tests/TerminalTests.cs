/*
 * Drives the terminal patches by building a bare Terminal whose screen ends with what the player
 * typed, and whose textAdded gives that text's length. Each fact then calls a patched entry point
 * directly and reads the page, the screen or the return value. Parsing runs through TerminalUtils'
 * game-method patch, which either builds the page itself or leaves the sentence to the game.
 * Upgrade store facts wrap one or two BoxedScreens in an application and compare its rendered
 * text. Each fact fills the LocalizationApi tables it needs before use.
 */
using System;
using InteractiveTerminalAPI.UI.Page;
using InteractiveTerminalAPI.UI.Screen;
using InteractiveTerminalAPI.Util;
using LCKP;
using LethalLevelLoader;
using LethalLib.Modules;
using MoreShipUpgrades.UI.Application;
using MoreShipUpgrades.UI.TerminalNodes;
using TerminalUtils.Nodes;
using TerminalUtils.Patches;
using TMPro;
using UnityEngine;
using Xunit;

namespace IXRARO.Tests
{
    // The TerminalUtils pages, LethalLevelLoader's lore and simulation, and the LGU terminal.
    [Collection("Plugin")]
    public sealed class TerminalTests
    {
        /// <summary>
        /// Taking the fixture makes xUnit start the shared plugin first.
        /// </summary>
        public TerminalTests(PluginFixture fixture) { }

        /// <summary>
        /// textAdded counts the typed characters at the end of screen. For example, "&gt; 정렬 이름"
        /// with 5 covers "정렬 이름", and "&gt; 업글" with 2 covers "업글".
        /// </summary>
        static Terminal Typing(string screen, int textAdded)
        {
            Terminal terminal = new GameObject("Terminal").AddComponent<Terminal>();
            terminal.screenText = terminal.gameObject.AddComponent<TMP_InputField>();
            terminal.screenText.text = screen;
            terminal.textAdded = textAdded;
            return terminal;
        }

        /// <summary>
        /// The page starts as null and comes back through ref. False means the patch built the page
        /// itself; true means the sentence was left to the game's parser.
        /// </summary>
        static bool LeftToTheGame(Terminal terminal, out TerminalNode page)
        {
            page = null;
            return TerminalParsePlayerSentencePatch.GameMethodPatch(terminal, ref page);
        }

        /// <summary>
        /// page is the only element under the page cursor, and shown is the screen on display.
        /// Passing the same screen for both renders the store's main list; a different shown screen
        /// renders a detail page.
        /// </summary>
        static UpgradeStoreApplication Store(BoxedScreen page, BoxedScreen shown)
        {
            return new UpgradeStoreApplication { currentPage = new PageCursorElement { elements = new[] { page } }, currentScreen = shown };
        }

        [Fact]
        public void TerminalUtilsTakesKoreanCommandsTranslatesTheMoonsPageAndHidesRemovedStoreItems()
        {
            LocalizationApi.TerminalCommands["sort"] = "정렬";
            LocalizationApi.TerminalCommands["filter"] = "필터";
            LocalizationApi.TerminalUtilsOptions["name"] = "이름";
            // The Korean "sort by name" is accepted, and the moons are listed Assurance before
            // Titan although the catalogue holds them the other way round. The filter line is also
            // Korean.
            Terminal terminal = Typing("> 정렬 이름", 5);
            terminal.moonsCatalogueList = new[] { new SelectableLevel { PlanetName = "Titan" }, new SelectableLevel { PlanetName = "Assurance" } };
            Assert.False(LeftToTheGame(terminal, out TerminalNode page));
            Assert.Contains("\n정렬: 이름\n\n* Assurance\n* Titan\n", page.displayText);
            Assert.Contains("\n필터: ", page.displayText);

            terminal.screenText.text = "위성 목록\n\n정렬: 이름";
            // The scroll patch has to recognise the Korean moons page from the screen text alone.
            Assert.Equal(2, TerminalScrollMousePatch.ScrollMouse_performed(terminal));

            Item kept = new Item { itemName = "Walkie-talkie" }, removed = new Item { itemName = "Spray paint" }, unregistered = new Item { itemName = "Jetpack" };
            terminal.buyableItemsList = new[] { kept, removed, unregistered };
            Items.shopItems.Add(new Items.ShopItem { item = kept });
            Items.shopItems.Add(new Items.ShopItem { item = removed, wasRemoved = true });
            // LethalLib's list holds a null entry that must be skipped. The item marked wasRemoved
            // is dropped, and "Jetpack", which was never registered there, is kept in the
            // terminal's order.
            Items.shopItems.Add(null);
            Assert.Equal(new[] { kept, unregistered }, TerminalUtils.TerminalManager.GetCurrentStoreItems(terminal).ConvertAll(entry => entry.Item));
        }

        [Fact]
        public void AKoreanVerbNeedsASpaceAfterItAndAnOptionIsTranslatedOnlyAsAWholeWord()
        {
            LocalizationApi.TerminalUtilsOptions["name"] = "이름";
            // Without a space after the verb, the game parses "정렬이름". "이름들" isn't the whole word
            // "이름", so the sort takes the raw text.
            Assert.True(LeftToTheGame(Typing("정렬이름", 4), out _));
            Assert.False(LeftToTheGame(Typing("정렬 이름들", 6), out _));
            Assert.Equal("이름들", MoonCatalogue.Sort);
        }

        [Fact]
        public void LoreThatLethalLevelLoaderRegistersIsFoundByItsEnglishTitle()
        {
            // Lore is keyed by the registered asset name and holds the title, then the body. Once
            // LethalLevelLoader has created the terminal data, the enemy is found by its English
            // creature name "Boom Slug".
            LocalizationApi.Lore["BoomSlugEnemy"] = new[] { "폭발 민달팽이", "건드리면 터집니다." };
            LocalizationApi.Lore["CaptainLog"] = new[] { "선장의 기록", "마지막 항해." };
            LethalLevelLoader.TerminalManager.CreateEnemyTypeTerminalData(new ExtendedEnemyType
                { name = "BoomSlugEnemy", EnemyInfoNode = new TerminalNode { creatureName = "Boom Slug" } });
            LethalLevelLoader.TerminalManager.CreateStoryLogTerminalData(new ExtendedStoryLog { name = "CaptainLog" });
            Assert.Equal("폭발 민달팽이", LocalizationApi.ScanEntity("Boom Slug"));
            Assert.Equal("선장의 기록", LocalizationApi.FindLore(null, "CaptainLog")[0]);
        }

        [Fact]
        public void SimulationResultsGetTheKoreanMoonSentencesAndKnownInteriors()
        {
            LocalizationApi.terminalMoonNames["8 Titan"] = "8 타이탄";
            ExtendedLevel titan = new ExtendedLevel { SelectableLevel = new SelectableLevel { PlanetName = "8 Titan" } };
            // The weights 1 and 3 sum to 4, so Toy Store gets 1/4 = 25% and Level2Flow gets 3/4 =
            // 75%. Toy Store has a Korean name; Level2Flow is shown as is.
            titan.DungeonRarities["Toy Store"] = 1;
            titan.DungeonRarities["Level2Flow"] = 3;
            Assert.Equal("착륙 시뮬레이션: 8 타이탄\n지표의 구조물 흔적을 분석합니다.\n구조물별 등장 확률을 표시합니다.\n\n" +
                "등장 가능한 구조물:\n* 장난감 가게   // 25%\n* Level2Flow   // 75%\n",
                LethalLevelLoader.TerminalManager.GetSimulationResultsText(titan));

            // With translateMoonNames off, the moon name stays English while the sentence stays
            // Korean. The finally block restores the setting for later facts.
            LocalizationApi.translateMoonNames.Value = false;
            try { Assert.StartsWith("착륙 시뮬레이션: 8 Titan\n", LethalLevelLoader.TerminalManager.GetSimulationResultsText(titan)); }
            finally { LocalizationApi.translateMoonNames.Value = true; }
        }

        [Fact]
        public void LguScreensLoseTheirBoxAndLineUpTheirColumnsUnwrapped()
        {
            // The box is dropped and the single element is split into name, level dots and price
            // at 2%, 56% and 72%. Newlines are normalised because GetApplicationText uses
            // Environment.NewLine.
            BoxedScreen store = new BoxedScreen { Title = "Lategame Upgrades", elements = { "Better Scanner and Wider Range ●○○ $650" } };
            Assert.Equal("\n\nLategame Upgrades\n\n<pos=2%>Better Scanner and Wider Range<pos=56%>●○○<pos=72%>$650\n",
                Store(store, store).GetApplicationText().Replace(Environment.NewLine, "\n"));
        }

        [Fact]
        public void AnUpgradeDetailGetsThreeTopLinesAndOnlyABareConfirmOrAbortIsTranslated()
        {
            BoxedScreen store = new BoxedScreen { Title = "Lategame Upgrades" };
            // A detail screen opens with three newlines instead of two. Only the bare "> Confirm"
            // and "abort" are translated, while "Confirm to buy" keeps its English.
            // ContractApplication keeps two newlines.
            BoxedScreen detail = new BoxedScreen { Title = "Hunter", elements = { "Confirm to buy", "> Confirm", "abort" } };
            Assert.Equal("\n\n\nHunter\n\nConfirm to buy\n> 확인\n취소\n", Store(store, detail).GetApplicationText().Replace(Environment.NewLine, "\n"));
            Assert.StartsWith("\n\nHunter", new ContractApplication { currentScreen = detail }.GetApplicationText());
        }

        [Fact]
        public void WrapTextWrapsOutsideAnLguRenderEvenAfterARenderThrew()
        {
            // After a render throws, WrapText must still wrap normally: "two words" at width 5
            // gives two lines.
            Assert.Throws<NullReferenceException>(() => new TradePlayerCreditsApplication().GetApplicationText());
            Assert.Equal("two\nwords\n", Tools.WrapText("two words", 5, "", "", false));
        }

        [Fact]
        public void ASubmittedKoreanAliasBecomesTheLguCommandAndTheHelpHeadingIsTranslated()
        {
            // Submitted while the terminal is in use, "업글" becomes "lgu". textAdded changes from 2
            // to 3 (the length of "lgu"), and the caret moves to 5, the length of "> lgu".
            Terminal terminal = Typing("> 업글", 2);
            terminal.terminalInUse = true;
            terminal.OnSubmit();
            Assert.Equal("> lgu", terminal.screenText.text);
            Assert.Equal(3, terminal.textAdded);
            Assert.Equal(5, terminal.screenText.stringPosition);

            TerminalNode help = new TerminalNode { displayText = "" };
            HelpTerminalNode.SetupLGUHelpCommand(help);
            Assert.StartsWith("\n>업그레이드 [LGU]\n", help.displayText);
        }

        [Fact]
        public void AnAliasIsLeftAloneWhenTheTerminalIsIdleTheNodeTakesFreeTextOrTheCountIsWrong()
        {
            // Each terminal breaks one condition. The first is not in use, the second's node
            // accepts free text, and the third has textAdded 0 against the two typed characters.
            Terminal idle = Typing("> 업글", 2), answering = Typing("> 업글", 2), miscounted = Typing("> 업글", 0);
            answering.terminalInUse = miscounted.terminalInUse = true;
            answering.currentNode = new TerminalNode { acceptAnything = true };
            foreach (Terminal terminal in new[] { idle, answering, miscounted })
            {
                string before = terminal.screenText.text;
                terminal.ParsePlayerSentence();
                Assert.Equal(before, terminal.screenText.text);
            }
        }
    }
}
