/*
 * Example host: does the mod loader's part. It puts the plug-ins present into Chainloader.PluginInfos,
 * creates a GameObject and adds ScrapDisplayPlugin, so Unity's Awake runs; then it prints what LCKP
 * answers for the names the plug-in registered, and calls each patched target with English text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AdvancedFeatures;
using AtmosphericOverhaul;
using BepInEx;
using BepInEx.Bootstrap;
using BrutalCompanyMinus;
using ButteryFixes.Patches.General;
using CustomStoryLogs;
using CustomStoryLogs.Tools;
using GameNetcodeStuff;
using GeneralImprovements.Items;
using GeneralImprovements.Patches;
using GeneralImprovements.Utilities;
using Imperium.Core.Lifecycle;
using InteractiveTerminalAPI.UI.Page;
using InteractiveTerminalAPI.UI.Screen;
using InteractiveTerminalAPI.Util;
using IXRARO;
using LCKP;
using LethalHUD.CustomHUD.Refs;
using LethalHUD.HUD;
using LethalHUD.Misc;
using LethalLevelLoader;
using LethalSnapProject.Behaviour;
using LethalLib.Modules;
using MoreCompany.Cosmetics;
using MoreShipUpgrades.UI.Application;
using MoreShipUpgrades.UI.TerminalNodes;
using Poltergeist;
using Poltergeist.GhostInteractibles;
using ShipWindows.ShutterSwitch;
using SpiderCocoon;
using TerminalUtils.Nodes;
using TerminalUtils.Patches;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UsualScrap.Behaviors;
using WesleyMoonScripts.Components;
using WesleysInteriorTools.Features;
using Y4NGZCompany.Contracts;
using Y4NGZCompany.Contracts._Shared;
using Y4NGZCompany.Core.Compat;
using Y4NGZCompany.Experience.UITheme;
using Y4NGZCompany.Facility.Cameras;
using Y4NGZCompany.Facility.Security;
using Y4NGZCompany.Facility.Security.Drone;
using Y4NGZCompany.Facility.Stash;
using Y4NGZCompany.ShipSystems.Surveillance;

/// <summary>
/// Main registers plug-ins and LocalizationApi entries, then adds ScrapDisplayPlugin to a new
/// GameObject, and then calls ten Call methods in a fixed order. Each Call method builds the game
/// and mod objects one group of targets touches, passes English text through them and prints each
/// result with Show. Show quotes its two values and escapes line breaks, so each line reads as
/// label, left value and returned value. The methods share static state: StartOfRound.Instance,
/// HUDManager.Instance, CustomStoryLogs' registries, the LocalizationApi dictionaries and
/// MonitorsHelper's lists. Later methods read what earlier ones left, so the call order in Main
/// can't be shuffled freely.
/// </summary>
public static class Program
{
    /// <summary>
    /// Every Chainloader and LocalizationApi entry made before the ScrapDisplayPlugin AddComponent
    /// has to stay before it, because Awake runs inside that AddComponent call and can only see
    /// what is already registered.
    /// </summary>
    public static void Main()
    {
        // Show prints Korean text as well as English, and a console whose default code page can't
        // hold those characters would print replacement marks without UTF-8 output.
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        // CustomStoryLogs, a soft dependency of the plug-in, loads first.
        Chainloader.PluginInfos["Yorimor.CustomStoryLogs"] = new PluginInfo { Instance = new GameObject("BepInEx_Manager").AddComponent<CustomStoryLogs.CustomStoryLogs>() };
        // LCKP, which the plug-in extends, holds its shared gameplay labels before the plug-in starts.
        LocalizationApi.VanillaGameplayLabels["Dead"] = "사망";
        // The key is the English format string itself, with placeholders and the line break.
        // CallModHudTargets later passes 2, 1 and 40 to the penalty method and puts "2 casualties:
        // -40%\n(1 bodies recovered)" on the left. That is this format with {0} = 2, {1} = 40 and
        // {2} = 1.
        LocalizationApi.VanillaGameplayLabels["{0} casualties: -{1}%\n({2} bodies recovered)"] = "사망자 {0}명: -{1}%\n(시신 {2}구 회수)";
        // The ship door display in CallModHudTargets shows this exact label as one of its two
        // texts. The other text, "100%", gets no entry anywhere in this host.
        LocalizationApi.VanillaGameplayLabels["Door hydraulics:"] = "문 유압:";
        // The moon monitor in CallShipAndMoonTargets prints "ORBITING: 47 Gratar" on its left
        // side, which begins with this key.
        LocalizationApi.StatusText["ORBITING:"] = "궤도:";
        // Contracted and LethalCCTV: the plug-in finds their types on these plug-ins' assembly.
        Chainloader.PluginInfos["com.y4ngz.company"] = new PluginInfo { Instance = new GameObject("BepInEx_Manager").AddComponent<ContractedPlugin>() };
        // Each plug-in gets its own GameObject, even though all of them share the name
        // "BepInEx_Manager". Instance holds the component, whose type leads to the mod's assembly.
        Chainloader.PluginInfos["com.y4ngz.company.lethalcctv"] = new PluginInfo { Instance = new GameObject("BepInEx_Manager").AddComponent<LethalCctvPlugin>() };
        // The loader has loaded every mod's assembly before any plug-in starts; the plug-in finds
        // BaconRPG's among them by name.
        _ = typeof(BaconRPG.SkillMenu).Assembly;
        // GeneralImprovements is loaded, so Awake turns on its internal ship camera fix.
        Chainloader.PluginInfos["ShaosilGaming.GeneralImprovements"] = new PluginInfo();
        // The PluginInfo is made and registered under its GUID before the component exists. During
        // Awake the entry is therefore already in PluginInfos, but its Instance is still unset.
        // Instance is assigned only after AddComponent returns.
        PluginInfo info = new PluginInfo();
        Chainloader.PluginInfos["dravatia.ixraro"] = info;
        // Main keeps info so it can destroy this same component at the end and then show what a
        // later scene load leaves untouched.
        info.Instance = new GameObject("BepInEx_Manager").AddComponent<ScrapDisplayPlugin>();

        // Nothing in this host registers "Unknown gadget", so its line shows what TranslatedName
        // returns for a name it was never given. The other two names are Item objects whose only
        // set field is itemName.
        foreach (string name in new[] { "Polaroid", "Defibrillator", "Unknown gadget" })
            Console.WriteLine(name + " -> " + LocalizationApi.TranslatedName(new Item { itemName = name }));
        // Like the item names above, this is printed with Console.WriteLine rather than Show, so
        // it has no quoting and no escaping of line breaks.
        Console.WriteLine("Fountain (scan) -> " + LocalizationApi.ScanName(new ScanNodeProperties { headerText = "Fountain" }));
        // The order matters. CallExtensionSlots sets StartOfRound.Instance on 47 Gratar, which
        // CallWesleyTargets reads. CallHudTargets sets HUDManager.Instance and its tips panel,
        // which the Wesley, CCTV and fix methods use. CallWesleyTargets gives that HUD the
        // planetInfoHeaderText whose font CallContractedTargets replaces. CallFixTargets nulls
        // StartOfRound.Instance, and CallBaconRpgTargets then creates the round and HUD that
        // CallShipAndMoonTargets uses.
        CallExtensionSlots();
        CallTerminalTargets();
        CallHudTargets();
        CallWesleyTargets();
        CallModHudTargets();
        CallContractedTargets();
        CallCctvTargets();
        CallFixTargets();
        CallBaconRpgTargets();
        CallShipAndMoonTargets();

        // The loader destroys the plug-in when the game quits: scenes loaded after that keep their text.
        GameObject empra = new GameObject("Cutscenestuff") { scene = new Scene("EmpraScene") };
        // The object path EmpraScene, Cutscenestuff, LowO2Warning with "ALERT!" is the same as one
        // row of the scene table in CallWesleyTargets. The only difference from that earlier run
        // is that the plug-in component is gone.
        TextMeshProUGUI alert = Under<TextMeshProUGUI>(empra, "LowO2Warning");
        alert.text = "ALERT!";
        // Destroy comes before LoadScene, so the load happens after the plug-in component was
        // destroyed. With the two calls swapped, this case would repeat the earlier EmpraScene
        // row.
        UnityEngine.Object.Destroy(info.Instance);
        SceneManager.LoadScene("EmpraScene");
        Show("Scene text after OnDestroy", "ALERT!", alert.text);
    }

    // In the game LCKP's own hooks call the slots that Awake filled; here the host does.
    static void CallExtensionSlots()
    {
        // The second input has spaces on both sides, and the last is null, for which Quote prints
        // an unquoted null on the left.
        foreach (string typed in new[] { "업그레이드", " 업글 ", "moons", null })
            Show("Input", typed, LocalizationApi.Input(typed));

        // The triggers and scan nodes made later with Under sit on child objects named "MedStation
        // part" and "ShutterSwitch part". The MedStationItem and ShutterSwitchBehavior components
        // are on the parent of each trigger's object, not on the object itself.
        GameObject medStation = new GameObject("MedStation"), shutter = new GameObject("ShutterSwitch");
        medStation.AddComponent<MedStationItem>();
        shutter.AddComponent<ShutterSwitchBehavior>();
        InteractTrigger heal = Under<InteractTrigger>(medStation), toggle = Under<InteractTrigger>(shutter);
        // This trigger is on a root object with no parent and no item component, and the next four
        // Cursor calls with different texts share it.
        InteractTrigger plain = new GameObject("Door").AddComponent<InteractTrigger>();
        Show("Cursor (med station)", "Heal : [E]", LocalizationApi.Cursor(heal, "Heal : [E]"));
        Show("Cursor (shutter)", "Toggle shutter : [E]", LocalizationApi.Cursor(toggle, "Toggle shutter : [E]"));
        Show("Cursor", "Craft (2/3) [E]", LocalizationApi.Cursor(plain, "Craft (2/3) [E]"));
        Show("Cursor", "Floor 3 : [E]", LocalizationApi.Cursor(plain, "Floor 3 : [E]"));
        // No StartOfRound.Instance has been set by this host yet. This case and the "on Gratar"
        // case after it pass the same trigger and text, and they differ only in whether a round
        // with a current level exists.
        Show("Cursor (no round)", "Confirm : [E]", LocalizationApi.Cursor(plain, "Confirm : [E]"));
        // This round stays StartOfRound.Instance through CallWesleyTargets and the later methods
        // until CallFixTargets replaces it.
        StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
        // The planet name keeps its number prefix. MoonInfoDescriptions below uses the same "47
        // Gratar" key, and the second ExtendedLevel reuses this same SelectableLevel object.
        StartOfRound.Instance.currentLevel = new SelectableLevel { PlanetName = "47 Gratar" };
        Show("Cursor (on Gratar)", "Confirm : [E]", LocalizationApi.Cursor(plain, "Confirm : [E]"));
        // Both the trigger and the text are null, to show how Cursor handles a call with nothing
        // to work on.
        Show("Cursor", null, LocalizationApi.Cursor(null, null));

        // The third text is the last line of the first one, so its result can be set against how
        // that line fares inside the longer warning.
        foreach (string text in new[] { "HEALTH RISK!\n\nForeign matter in the air filter\n\nFilter blockage: 42%", "3 uses left", "Filter blockage: 42%" })
            Show("Gameplay", text, LocalizationApi.Gameplay(text));

        // The second argument says whether the scan detail belongs to an enemy. "[DANGER]" is
        // passed once with true and once with false, and the cause-of-death line is passed with
        // true.
        Show("ScanDetail", "Weight:", LocalizationApi.ScanDetail("Weight:", false));
        Show("ScanDetail (enemy)", "[DANGER]", LocalizationApi.ScanDetail("[DANGER]", true));
        Show("ScanDetail (not an enemy)", "[DANGER]", LocalizationApi.ScanDetail("[DANGER]", false));
        Show("ScanDetail (enemy)", "Cause of death: Unknown", LocalizationApi.ScanDetail("Cause of death: Unknown", true));

        // LCKP holds the Korean lore; the enemy's English node is registered as the game would.
        LocalizationApi.Lore["ShrimpEnemy"] = new[] { "새우", "새우는 굶주린 개처럼 생긴 생물입니다." };
        // RegisterLoreNode links the node carrying the English creature name "Shrimp" to the
        // "ShrimpEnemy" key, and ScanEntity is then called with that English name. "Nobody" has no
        // registration and no lore.
        LocalizationApi.RegisterLoreNode(new TerminalNode { creatureName = "Shrimp" }, "ShrimpEnemy");
        foreach (string name in new[] { "Body of Alex", "Turret", "Shrimp", "Nobody" })
            Show("ScanEntity", name, LocalizationApi.ScanEntity(name));

        // The dotted name is kept as it stands. Under names the cocoon's scan node object
        // "HungToDry.AbandonedCocoon part".
        GameObject cocoon = new GameObject("HungToDry.AbandonedCocoon");
        // The station and shutter scan nodes are siblings of the triggers made earlier, under the
        // same parents that carry the item components. The rock's node is on a root object with no
        // parent.
        ScanNodeProperties cocoonNode = Under<ScanNodeProperties>(cocoon), stationNode = Under<ScanNodeProperties>(medStation),
            shutterNode = Under<ScanNodeProperties>(shutter), plainNode = new GameObject("Rock").AddComponent<ScanNodeProperties>();
        cocoonNode.headerText = "Cocoon"; cocoonNode.subText = "Abandoned";
        stationNode.headerText = "Med Station"; stationNode.subText = "Fully heal yourself";
        shutterNode.headerText = "Shutter Switch"; shutterNode.subText = "Toggles the shutters";
        plainNode.headerText = "Rock"; plainNode.subText = "Just a rock";
        // This prints eight lines: each of the four nodes with header true, then false. The left
        // value is the headerText or subText that matches the flag.
        foreach (ScanNodeProperties node in new[] { cocoonNode, stationNode, shutterNode, plainNode })
            foreach (bool header in new[] { true, false })
                Show("ScanNodeText", header ? node.headerText : node.subText, LocalizationApi.ScanNodeText(node, header));

        // The page goes on to LCKP's own terminal translation, which knows this response.
        LocalizationApi.StatusText["The ship is in orbit."] = "함선이 궤도에 있습니다.";
        Show("TerminalPage", "The ship is in orbit.", LocalizationApi.TerminalPage("The ship is in orbit.", new TerminalNode(), null));
        // The first page is an LGU menu with a "> " selection mark, and the second a numbered list
        // of three lines.
        foreach (string page in new[] { "> LATEGAME UPGRADES\n  Back", "1. Play game\n2. Exit\n3. Quit" })
            Show("TerminalPost", page, LocalizationApi.TerminalPost(page));

        // The first ExtendedLevel has an InfoNode but no SelectableLevel. The second links
        // gratarInfo to the round's current level, whose PlanetName "47 Gratar" is the
        // MoonInfoDescriptions key.
        TerminalNode gratarInfo = new TerminalNode { displayText = "GRATAR\nA moon for crafting." };
        PatchedContent.ExtendedLevels.Add(new ExtendedLevel { InfoNode = new TerminalNode() });
        PatchedContent.ExtendedLevels.Add(new ExtendedLevel { InfoNode = gratarInfo, SelectableLevel = StartOfRound.Instance.currentLevel });
        LocalizationApi.MoonInfoDescriptions["47 Gratar"] = "그라타르\n제작을 위한 위성입니다.";
        Show("MoonInfo", gratarInfo.displayText, LocalizationApi.MoonInfo(gratarInfo.displayText, gratarInfo));
        // This fresh TerminalNode is a different object from both InfoNodes added to
        // PatchedContent, so no ExtendedLevel owns it.
        Show("MoonInfo (node of no level)", "ASSURANCE", LocalizationApi.MoonInfo("ASSURANCE", new TerminalNode()));

        // UnionWith adds each character of the string to the font's character set, so this font
        // holds those two characters and nothing else.
        TMP_FontAsset hudFont = new TMP_FontAsset { name = "HUD font" };
        hudFont.characters.UnionWith("경고");
        HUDManager hud = new GameObject("HUD").AddComponent<HUDManager>();
        hud.planetInfoHeaderText = Under<TextMeshProUGUI>(hud.gameObject);
        hud.planetInfoHeaderText.font = hudFont;
        // The warning label is a root object in the scene "Level10Narcotic", not a child of the
        // HUD. Landing is called with "Gratar" and then with the lower-case "narcotic", and the
        // label is read after each call.
        GameObject warning = new GameObject("Warning") { scene = new Scene("Level10Narcotic") };
        TextMeshProUGUI label = warning.AddComponent<TextMeshProUGUI>();
        label.text = "!!!WARNING!!!";
        LocalizationApi.Landing(hud, "Gratar");
        Show("Landing on Gratar: warning", "!!!WARNING!!!", label.text);
        LocalizationApi.Landing(hud, "narcotic");
        Show("Landing on Narcotic: warning", "!!!WARNING!!!", label.text + " (font " + label.font.name + ")");
    }

    // The TerminalUtils pages, LethalLevelLoader's lore and simulation, and the LGU terminal.
    static void CallTerminalTargets()
    {
        // The keys are the English TerminalUtils commands and options, and the three typed lines
        // below mix them with their Korean values.
        LocalizationApi.TerminalCommands["sort"] = "정렬";
        LocalizationApi.TerminalCommands["filter"] = "필터";
        LocalizationApi.TerminalCommands["preview"] = "미리보기";
        LocalizationApi.TerminalUtilsOptions["name"] = "이름";
        LocalizationApi.TerminalUtilsOptions["weather"] = "날씨";
        LocalizationApi.TerminalUtilsOptions["none"] = "없음";
        LocalizationApi.StatusText["Welcome to the exomoons catalogue."] = "위성 목록입니다.";
        // The TMP_InputField goes on the terminal's own object. The two catalogue levels have no
        // number prefix.
        Terminal terminal = new GameObject("Terminal").AddComponent<Terminal>();
        terminal.screenText = terminal.gameObject.AddComponent<TMP_InputField>();
        terminal.moonsCatalogueList = new[] { new SelectableLevel { PlanetName = "Titan" }, new SelectableLevel { PlanetName = "Experimentation" } };
        // The inputs are a Korean command with a Korean option, an English command with a Korean
        // option, and a Korean command run together with "abc" and no space.
        foreach (string typed in new[] { "정렬 이름", "preview 없음", "정렬abc" })
        {
            // textAdded counts the characters at the end of the screen text that make up the typed
            // line. For the first input that is 5: two characters, a space and two more
            // characters.
            terminal.screenText.text = "\n\n" + typed;
            terminal.textAdded = typed.Length;
            TerminalNode page = null;
            // A false return from the patch is read as the command being handled, following the
            // prefix rule that false skips the game's method. The page it filled is then printed.
            // A true return prints "(left to the game)".
            bool handled = !TerminalParsePlayerSentencePatch.GameMethodPatch(terminal, ref page);
            Show("TerminalUtils command", typed, handled ? page.displayText : "(left to the game)");
        }
        // The catalogue page goes onto the screen first, and the scroll patch's return is shown
        // next to that text.
        terminal.screenText.text = new MoonCatalogue(terminal).GetNodeText(null);
        Show("TerminalUtils scroll stops", terminal.screenText.text, TerminalScrollMousePatch.ScrollMouse_performed(terminal));

        Item flashlight = new Item { itemName = "Flashlight" }, shovel = new Item { itemName = "Shovel" }, radio = new Item { itemName = "Old radio" };
        terminal.buyableItemsList = new[] { flashlight, shovel, radio };
        // Items.shopItems is static, so these entries stay for the rest of the run. The flashlight
        // has no entry, the shovel has one, and the radio has one marked wasRemoved.
        Items.shopItems.Add(new Items.ShopItem { item = shovel });
        Items.shopItems.Add(new Items.ShopItem { item = radio, wasRemoved = true });
        Show("TerminalUtils store (Old radio taken off sale)", "Flashlight, Shovel, Old radio", new StoreCatalogue(terminal).GetNodeText(null));

        // LCKP holds the Korean lore; LethalLevelLoader registers each new entry's English node.
        LocalizationApi.Lore["GiantSnailEnemy"] = new[] { "거대 달팽이", "껍데기가 단단한 느린 생물입니다." };
        LocalizationApi.Lore["SmugglerLog"] = new[] { "밀수업자의 기록", "화물칸은 비어 있었다." };
        LethalLevelLoader.TerminalManager.CreateEnemyTypeTerminalData(new ExtendedEnemyType
            { name = "GiantSnailEnemy", EnemyInfoNode = new TerminalNode { creatureName = "Giant Snail" } });
        LethalLevelLoader.TerminalManager.CreateStoryLogTerminalData(new ExtendedStoryLog { name = "SmugglerLog" });
        // "Unknown Beast" has no lore entry and no registered node.
        foreach (string name in new[] { "Giant Snail", "Unknown Beast" })
            Show("ScanEntity (lore)", name, LocalizationApi.ScanEntity(name));
        // FindLore gets a null first argument and only the story-log key. Its result is joined
        // with " / ".
        Show("FindLore (story log)", "SmugglerLog", string.Join(" / ", LocalizationApi.FindLore(null, "SmugglerLog")));

        // The Korean moon name is keyed by the full "41 Experimentation", which is also this
        // ExtendedLevel's planet name.
        LocalizationApi.terminalMoonNames["41 Experimentation"] = "41 익스페리멘테이션";
        ExtendedLevel experimentation = new ExtendedLevel { SelectableLevel = new SelectableLevel { PlanetName = "41 Experimentation" } };
        experimentation.DungeonRarities["MuseumInteriorFlow"] = 100;
        experimentation.DungeonRarities["SpookyManorFlow"] = 100;
        // The three dungeon weights add up to 400. Facility holds 200 of them, and each of the
        // other two holds 100.
        experimentation.DungeonRarities["Facility"] = 200;
        Show("Simulation", "41 Experimentation", LethalLevelLoader.TerminalManager.GetSimulationResultsText(experimentation));

        BoxedScreen store = new BoxedScreen { Title = "Lategame Upgrades", elements = { "Night Vision ●●○○ $300", "Efficient Engines ●○○○ $450" } };
        BoxedScreen detail = new BoxedScreen { Title = "Night Vision", elements = { "Lets you see in the dark, and longer at each level.", "> Confirm", "Abort" } };
        // The store screen is both the only element of currentPage and currentScreen. Setting
        // currentScreen to the detail screen below leaves currentPage unchanged.
        UpgradeStoreApplication upgrades = new UpgradeStoreApplication { currentPage = new PageCursorElement { elements = new[] { store } }, currentScreen = store };
        Show("LGU store", "Lategame Upgrades", upgrades.GetApplicationText());
        upgrades.currentScreen = detail;
        Show("LGU store (upgrade detail)", "Night Vision", upgrades.GetApplicationText());
        BoxedScreen contracts = new BoxedScreen { Title = "Contracts", elements = { "Exterminator contract on Titan", "> Abort" } };
        // The contracts application gets only a currentScreen, with no page set.
        Show("LGU contracts", "Contracts", new ContractApplication { currentScreen = contracts }.GetApplicationText());
        // The same sentence as the upgrade detail goes through WrapText with width 20, outside any
        // LGU application.
        Show("WrapText outside LGU", "Lets you see in the dark, and longer at each level.", Tools.WrapText("Lets you see in the dark, and longer at each level.", 20));

        TerminalNode help = new TerminalNode { displayText = ">MOONS\nTo see the list of moons the autopilot can route to.\n" };
        // SetupLGUHelpCommand changes the node passed in, so the same node's displayText is
        // printed afterwards. Before the call, the text ends with a line break.
        HelpTerminalNode.SetupLGUHelpCommand(help);
        Show("LGU help", ">MOONS ... > LATEGAME UPGRADES", help.displayText);
        // terminalInUse is set before the submits, and each one prints the screen text and
        // textAdded as they stand after OnSubmit.
        terminal.terminalInUse = true;
        foreach (string typed in new[] { "업글", "업글abc" })
        {
            terminal.screenText.text = "> " + typed;
            // For the two inputs, textAdded is 2 and then 5, the two Korean characters with and
            // without "abc".
            terminal.textAdded = typed.Length;
            terminal.OnSubmit();
            Show("LGU submitted", typed, terminal.screenText.text + " (textAdded " + terminal.textAdded + ")");
        }
    }

    // LethalSnap and held-item control tips, Brutal's HUD, and the story-log page.
    static void CallHudTargets()
    {
        // The chained assignment makes this HUD HUDManager.Instance. It stays so until
        // CallFixTargets replaces it, and the tips panel added below is used by several later
        // methods.
        HUDManager hud = HUDManager.Instance = new GameObject("HUD (control tips)").AddComponent<HUDManager>();
        // All three lines are children named "HUD (control tips) part". They are told apart only
        // by their place in the array.
        hud.controlTipLines = new[] { Under<TextMeshProUGUI>(hud.gameObject), Under<TextMeshProUGUI>(hud.gameObject), Under<TextMeshProUGUI>(hud.gameObject) };
        GrabbableObject camera = new GameObject("Polaroid").AddComponent<PolaroidItem>();
        camera.itemProperties = new Item { itemName = "Polaroid", toolTips = new[] { "Take picture : [LMB]", "Zoom : [Q]", "Flash [F]" } };
        // The item's three tooltips go through SetControlTipsForItem, and each control tip line's
        // text is read back in order.
        camera.SetControlTipsForItem();
        Show("LethalSnap tips", "Take picture : [LMB], Zoom : [Q], Flash [F]", string.Join(", ", Array.ConvertAll(hud.controlTipLines, line => line.text)));

        // The tips here come from other mods' held items, and ChangeControlTipMultiple gets them
        // with true and a null item.
        hud.ChangeControlTipMultiple(new[] { "Press sync to start song : [LMB]", "Remaining Uses - 3", "Stored Gumballs: 2/5" }, true, null);
        Show("Held-item tips", "Press sync to start song : [LMB], Remaining Uses - 3, Stored Gumballs: 2/5", string.Join(", ", Array.ConvertAll(hud.controlTipLines, line => line.text)));
        foreach (string tip in new[] { "Play [E]", "Drink [E]", "Unknown gadget [Q]", null })
        {
            hud.ChangeControlTip(0, tip);
            Show("Held-item tip", tip, hud.controlTipLines[0].text);
        }

        hud.tipsPanelHeader = Under<TextMeshProUGUI>(hud.gameObject);
        hud.tipsPanelBody = Under<TextMeshProUGUI>(hud.gameObject);
        // The same Net sends two tips that differ only in the seconds, and the header and body
        // panels are read after each one.
        Net net = new GameObject("BrutalNet").AddComponent<Net>();
        foreach (string[] tip in new[] { new[] { "BOMBARDMENT IN 15 SECONDS", "TAKE COVER!!!" }, new[] { "BOMBARDMENT IN 30 SECONDS", "TAKE COVER!!!" } })
        {
            net.DisplayTipClientRpc(tip[0], tip[1], true);
            Show("Brutal tip", tip[0] + " / " + tip[1], hud.tipsPanelHeader.text + " / " + hud.tipsPanelBody.text);
        }
        UI panel = new GameObject("BrutalUI").AddComponent<UI>();
        panel.letter = new GameObject("Letter", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        // The key letter's rect is set to 40 by 30 before Start, and fontSize and auto sizing are
        // read after Start.
        panel.letter.rectTransform.rect = new Rect { width = 40f, height = 30f };
        panel.panelText = Under<TextMeshProUGUI>(panel.gameObject);
        // The value is set before Start, so Start can find it. The second value changes with no
        // further call on the panel, so its line shows whether the change reaches the panel by
        // itself.
        net.textUI.Value = "<color=#000000>Events:</color> Bounty";
        panel.Start();
        Show("Brutal key letter (40 by 30)", "font size 0, auto sizing off", "font size " + panel.letter.fontSize + ", auto sizing " + (panel.letter.enableAutoSizing ? "on" : "off"));
        Show("Brutal panel", "<color=#000000>Events:</color> Bounty", panel.panelText.text);
        // The colour tags differ: six hex digits in the first value, eight in this one.
        net.textUI.Value = "<color=#000000ff>Difficulty:</color> <color=#00FF00>Easy</color>";
        Show("Brutal panel (new text)", "<color=#000000ff>Difficulty:</color> <color=#00FF00>Easy</color>", panel.panelText.text);

        // The log page of the game's terminal; CustomStoryLogs adds its unlocked logs' titles below the game's.
        LocalizationApi.StatusText["Smells here!"] = "하수구 냄새";
        LocalizationApi.StatusText["Sound behind the wall"] = "벽 너머의 소리";
        LocalizationApi.StatusText["Golden planet"] = "금빛 행성";
        Terminal terminal = new GameObject("Terminal (logs)").AddComponent<Terminal>();
        terminal.screenText = terminal.gameObject.AddComponent<TMP_InputField>();
        // The three log files go in at indices 0 to 2, and their titles are the StatusText keys
        // above.
        foreach (string title in new[] { "Smells here!", "Sound behind the wall", "Golden planet" })
            terminal.logEntryFiles.Add(new TerminalNode { creatureName = title });
        // Index 7 is unlocked, but no log file exists at that index. Log 1 is also marked newly
        // unlocked.
        terminal.unlockedStoryLogs.AddRange(new[] { 0, 1, 2, 7 });
        terminal.newlyUnlockedStoryLogs.Add(1);
        // Id 100 carries the "2" title and id 101 the "1" title, so sorting by id and sorting by
        // title give opposite orders.
        CustomStoryLogs.CustomStoryLogs.RegisteredLogs[100] = new CustomLogData { LogName = "Archaeology Theory 2" };
        CustomStoryLogs.CustomStoryLogs.RegisteredLogs[101] = new CustomLogData { LogName = "Archaeology Theory 1" };
        CustomStoryLogs.CustomStoryLogs.ReceiveUnlockMsgFromServer(100);
        CustomStoryLogs.CustomStoryLogs.ReceiveUnlockMsgFromServer(101);
        TerminalNode logs = new TerminalNode { name = "LogsHub", displayText = "SIGURD'S LOG ENTRIES\n\n[currentUnlockedLogsList]" };
        // The node's name "LogsHub" and its [currentUnlockedLogsList] placeholder are both set.
        // The screen text after loading is compared with the node's own displayText.
        terminal.LoadNewNode(logs);
        Show("Sigurd list (unknown id 7 left out)", logs.displayText, terminal.screenText.text);
        // Log 101 is opened with its storyLogFileID, and the hub is loaded again, to show whether
        // reading a log changes the list.
        terminal.LoadNewNode(new TerminalNode { name = "Logs101", storyLogFileID = 101, displayText = "Archaeology Theory 1" });
        terminal.LoadNewNode(logs);
        Show("Sigurd list (log 101 read)", logs.displayText, terminal.screenText.text);
    }

    // Wesley's story logs through CustomStoryLogs, the autopsy and log-placement screens, and scene text.
    static void CallWesleyTargets()
    {
        // This is the HUD from CallHudTargets. It gets a header text here whose font holds no
        // characters, unlike the font set up in CallExtensionSlots. CallContractedTargets later
        // swaps this header's font.
        HUDManager hud = HUDManager.Instance;
        hud.planetInfoHeaderText = Under<TextMeshProUGUI>(hud.gameObject);
        hud.planetInfoHeaderText.font = new TMP_FontAsset { name = "HUD font" };
        // The registries are cleared so the ids 100 and 101 left by CallHudTargets don't appear
        // among these logs.
        CustomStoryLogs.CustomStoryLogs.RegisteredLogs.Clear();
        CustomStoryLogs.CustomStoryLogs.UnlockedLogs.Clear();
        string[][] wesley = {
            new[] { "Archaeology Theory 1", "<b>Archaeology Theory 1</b>\nThis drawing holds the mad thoughts of beasts that sat at a dashboard some fifteen thousand years ago, working its settings.\nI think they looked like this.\n\n" },
            new[] { "Archaeology Theory 2", "<b>Archaeology Theory 2</b>\nThe old writers thought this drawing mattered.\n\n" },
            new[] { "Lost Notes", "Nobody kept these.\n\n" } };
        // The logs take ids 200, 201 and 202 in table order, all under the same ModGUID.
        for (int index = 0; index < wesley.Length; index++)
            CustomStoryLogs.CustomStoryLogs.RegisteredLogs[200 + index] = new CustomLogData { ModGUID = "Wesley.StoryLogs", LogName = wesley[index][0], LogText = wesley[index][1] };
        Terminal terminal = new GameObject("Terminal (Wesley logs)").AddComponent<Terminal>();
        terminal.screenText = terminal.gameObject.AddComponent<TMP_InputField>();
        // Start runs after the three logs are registered. The loop below indexes this terminal's
        // logEntryFiles 0 to 2, and nothing in this host adds to that list, so those entries are
        // whatever Start put there.
        terminal.Start();
        foreach (int id in new[] { 200, 202 })
        {
            // Ids 200 and 202 are unlocked, and 201 stays locked. The title is found by id minus
            // 200, so 202 gives table row 2, "Lost Notes".
            CustomStoryLogs.CustomStoryLogs.ReceiveUnlockMsgFromServer(id);
            Show("Unlock tip", "Found '" + wesley[id - 200][0] + "'", hud.tipsPanelBody.text);
        }
        for (int index = 0; index < wesley.Length; index++)
        {
            // The screen is reset before each load, so text left by the previous log can't pass
            // for this one's result.
            terminal.screenText.text = "(terminal home)";
            terminal.LoadNewNode(terminal.logEntryFiles[index]);
            Show("Story log " + (index == 1 ? "(locked) " : "") + wesley[index][0], wesley[index][1], terminal.screenText.text);
        }
        // This node carries the English text directly with id 200, and no log file from the list
        // is used.
        terminal.LoadNewNode(new TerminalNode { storyLogFileID = 200, displayText = wesley[0][1] });
        Show("Story log node with English text", wesley[0][1], terminal.screenText.text);
        terminal.LoadNewNode(new TerminalNode { name = "LogsHub", displayText = "SIGURD'S LOG ENTRIES\n\n[currentUnlockedLogsList]" });
        Show("Log page", "SIGURD'S LOG ENTRIES\n\n[currentUnlockedLogsList]", terminal.screenText.text);

        AutopsyObjective autopsy = new GameObject("Autopsy").AddComponent<AutopsyObjective>();
        for (int index = 0; index < 2; index++)
        {
            autopsy.NameTexts.Add(Under<TextMeshProUGUI>(autopsy.gameObject));
            autopsy.MorgueNameTexts.Add(Under<TextMeshProUGUI>(autopsy.gameObject));
        }
        // The organ names are in different cases, all capitals and then a capital first letter.
        // The first name label's font is printed with them.
        autopsy.SetupAutopsyValuesClientRpc(new[] { "HEART", "Spleen" });
        Show("Autopsy names", "HEART, Spleen", string.Join(", ", autopsy.NameTexts.ConvertAll(label => label.text)) + " (morgue " + string.Join(", ", autopsy.MorgueNameTexts.ConvertAll(label => label.text)) + ", font " + autopsy.NameTexts[0].font.name + ")");
        AutopsyHint hint = new GameObject("Autopsy hint").AddComponent<AutopsyHint>();
        hint.text = Under<TextMeshProUGUI>(hint.gameObject);
        // The second hint is the empty string.
        foreach (string text in new[] { "TAKE THE ORGANS TO THE MORGUE", "" })
        {
            hint.SetText(text);
            Show("Autopsy hint", text, hint.text.text);
        }
        TextMeshProUGUI display = new GameObject("Dungeon display").AddComponent<TextMeshProUGUI>();
        display.text = "REPLY BACK";
        // The dungeon display is a root object with no connection to the RoundManager. It is read
        // after GeneratedFloorPostProcessing.
        new GameObject("RoundManager").AddComponent<RoundManager>().GeneratedFloorPostProcessing();
        Show("Dungeon display after floor generation", "REPLY BACK", display.text);

        LogPlacementTool tool = new GameObject("Log placement tool").AddComponent<LogPlacementTool>();
        GameObject canvas = new GameObject("Placement canvas");
        canvas.transform.parent = tool.transform;
        // The canvas is inactive before ActivateTool. Because of that, reading its labels below
        // needs GetComponentsInChildren with true, which includes inactive objects. Without true,
        // nothing would be found.
        canvas.SetActive(false);
        tool.canvas = canvas.transform;
        // Each caption gets its own child label, in array order. The first caption holds two tab
        // characters.
        string[] captions = { "CustomStoryLogs Placement Tool\nAlt+L: Toggle Menu\t\tAlt+K: Toggle Edit", "Moon", " Save to Json ", "Undo" };
        foreach (string caption in captions) Under<TextMeshProUGUI>(canvas).text = caption;
        TMP_InputField field = Under<TMP_InputField>(canvas);
        field.textComponent = Under<TextMeshProUGUI>(canvas);
        // The placeholder goes on the field's text component, and that component's font name is
        // printed with the labels.
        field.textComponent.text = "Enter text...";
        tool.ActivateTool();
        Show("Placement tool", string.Join(" | ", captions) + " | Enter text...", string.Join(" | ", Array.ConvertAll(canvas.GetComponentsInChildren<TMP_Text>(true), label => label.text)) + " (field font " + field.textComponent.font.name + ")");
        LogPlacementUI placement = new GameObject("Log placement UI").AddComponent<LogPlacementUI>();
        placement.statusText = Under<TextMeshProUGUI>(placement.gameObject);
        foreach (bool inShip in new[] { true, false })
        {
            // The landed case puts the round's planet name on the left, "47 Gratar", set in
            // CallExtensionSlots.
            StartOfRound.Instance.inShipPhase = inShip;
            placement.Update();
            Show("Placement status (" + (inShip ? "in the ship" : "landed") + ")", inShip ? "Not on a moon!" : StartOfRound.Instance.currentLevel.PlanetName, placement.statusText.text);
        }
        // Scenes that the game loads, each with its labels; LCKP holds the door status.
        LocalizationApi.StatusText["DOOR POWER:"] = "문 전원:";
        // Each row lists the scene, the root object's name, the label's name and its English text.
        // The two SpecialPlaceScene rows differ only in the root's name.
        string[][] scenes = {
            new[] { "Level2Flow", "ShipWarningDisplay", "Warning", "!!!WARNING!!!" },
            new[] { "Level2Flow", "ShipWarningDisplay", "Status", "Autopilot status: nominal" },
            new[] { "OldredScene", "Cube.002", "LogText1", "UNABLE TO START.\nPLEASE FIX ISSUES\nPress any key" },
            new[] { "BerunahScene", "Cutscenestuff", "Line", "I was there" },
            new[] { "EmpraScene", "Cutscenestuff", "LowO2Warning", "ALERT!" },
            new[] { "SpecialPlaceScene", "Environment", "doorHydraulics", "DOOR POWER:" },
            new[] { "SpecialPlaceScene", "Lobby", "doorHydraulics", "DOOR POWER:" } };
        foreach (string[] scene in scenes)
        {
            // The label is made in its scene before LoadScene runs, so it already exists during
            // the load. Rows sharing a root name still get separate objects.
            TextMeshProUGUI label = Under<TextMeshProUGUI>(new GameObject(scene[1]) { scene = new Scene(scene[0]) }, scene[2]);
            label.text = scene[3];
            SceneManager.LoadScene(scene[0]);
            Show("Scene " + scene[0] + "/" + scene[1] + "/" + scene[2], scene[3], label.text);
        }
    }

    // Other mods' HUD text, rewritten by the patches that Awake put on their methods.
    static void CallModHudTargets()
    {
        SpectatorCamController ghost = new GameObject("Ghost camera").AddComponent<SpectatorCamController>();
        ghost.UpdateControlText();
        Show("Ghost controls", "Next player\nPrevious player\nExit ghost mode", ghost.controlText);
        ghost.TeleportToPlayer("Alice");
        Show("Ghost teleport", "Teleported to Alice", ghost.messageText);
        GhostDoor door = new GameObject("Ghost door").AddComponent<GhostDoor>();
        ghost.hovered = door;
        // The left value is the door's own GetTipText, called after LateUpdate. It can therefore
        // show either plain text or a countdown, for lock times of 0 and 3 seconds.
        foreach (int seconds in new[] { 0, 3 })
        {
            door.lockSeconds = seconds;
            ghost.LateUpdate();
            Show("Ghost cursor", door.GetTipText(), ghost.tipText);
        }
        // With nothing hovered, the left value is the empty string.
        ghost.hovered = null;
        ghost.LateUpdate();
        Show("Ghost cursor on nothing", "", ghost.tipText);

        PlayerHPDisplay health = new GameObject("LethalHUD health").AddComponent<PlayerHPDisplay>();
        LHHealthBarRefs bar = new GameObject("LethalHUD health bar").AddComponent<LHHealthBarRefs>();
        foreach (int value in new[] { 80, 0 })
        {
            health.UpdateNumber(value);
            bar.UpdateHealthUI(value);
            // The left side has two spaces after the bar because it is built as the health text
            // plus " | " plus the bar label. At 0 the bar label is expected as " DEAD ", with a
            // space on each side.
            Show("LethalHUD health and bar at " + value, value > 0 ? value + " HP | Health" : "DEAD |  DEAD ", health.text + " | " + bar.label);
        }
        ScrapValueDisplay total = new GameObject("LethalHUD total").AddComponent<ScrapValueDisplay>();
        total.UpdateInventoryTotal(120);
        Show("LethalHUD inventory total", "Total: $120", total.text);
        ClockController clock = new GameObject("LethalHUD clock").AddComponent<ClockController>();
        clock.TryOverrideClock(true);
        Show("LethalHUD clock in the ship", "In ship", clock.text);
        StatsDisplay stats = new GameObject("LethalHUD stats").AddComponent<StatsDisplay>();
        stats.UpdateStatsText(2);
        Show("LethalHUD stats", "Deaths: 2", stats.text);
        LootInfoManager loot = new GameObject("LethalHUD loot").AddComponent<LootInfoManager>();
        // Only the first MoveNext runs, so the loot text is read after the coroutine's first step.
        IEnumerator popup = loot.DisplayCoroutine(35);
        popup.MoveNext();
        Show("LethalHUD loot pop-up", "Loot: $35", loot.text);

        // scannedValue is a static field set directly before each Update. 0 puts "Nothing scanned"
        // on the left, and 250 puts "Scanned: $250".
        foreach (int value in new[] { 0, 250 })
        {
            HUDManagerPatch.scannedValue = value;
            HUDManagerPatch.Update();
            Show("GeneralImprovements scan total", value > 0 ? "Scanned: $" + value : "Nothing scanned", HUDManagerPatch.scrapText);
        }
        // The left value is chosen from the health alone: 100 is over 50 and gives "Healthy", 30
        // gives "Injured", and 0 gives "Dead".
        foreach (int value in new[] { 100, 30, 0 })
            Show("GeneralImprovements health of " + value + "/100", value > 50 ? "Healthy" : value > 0 ? "Injured" : "Dead",
                ObjectHelper.GetEntityHealthDescription(value, 100));

        // LCKP holds the end-of-round report's labels and causes of death.
        LocalizationApi.ReportLabels["Most Profitable"] = "최고 수익";
        LocalizationApi.ReportLabels["Notes:\nThe laziest employee."] = "특이 사항:\n가장 게으른 직원.";
        // The cause passed below is "Crushed " with a trailing space, while this key has none.
        LocalizationApi.DeathReasons["Crushed"] = "압사";
        GameObject endscreen = Endscreen.Container = new GameObject("Endscreen");
        // The container is inactive, so reading it below needs GetComponentsInChildren with true.
        endscreen.SetActive(false);
        // "Sunny\\nday" holds a backslash and an n, not a line break.
        string[] labels = { "Deceased", "Missing", "Most Profitable", "Sunny\\nday" };
        foreach (string label in labels) Under<TextMeshProUGUI>(endscreen, label).text = label;
        Transform[] rows = Array.ConvertAll(new[] { "Player notes", "Dead notes", "Missing notes" }, name => new GameObject(name).transform);
        foreach (Transform row in rows) row.parent = endscreen.transform;
        Endscreen.PlayerNoteContainer = rows[0];
        Endscreen.DeadNoteContainer = rows[1];
        Endscreen.MissingNoteContainer = rows[2];
        EndOfGameStatUIElements report = new GameObject("Stats").AddComponent<EndOfGameStatUIElements>();
        string[] notes = { "Notes:\nThe laziest employee.", "Notes:\nMost paranoid." };
        report.playerNotesText = Array.ConvertAll(notes, note => Under<TextMeshProUGUI>(report.gameObject));
        for (int index = 0; index < notes.Length; index++) report.playerNotesText[index].text = notes[index];
        // Two deceased notes are added before Open, and the labels, the two player notes and these
        // notes are read together from the container.
        Endscreen.AddDeceasedNote(1, "Alice", "Crushed ");
        Endscreen.AddDeceasedNote(2, "Bob", "Struck by lightning");
        Endscreen.Open(report);
        Show("End screen", string.Join(" | ", labels) + " | " + string.Join(" | ", notes) + " | Alice: Crushed  | Bob: Struck by lightning",
            string.Join(" | ", Array.ConvertAll(endscreen.GetComponentsInChildren<TMP_Text>(true), label => label.text)));
        TextMeshProUGUI heading = new GameObject("Endscreen heading").AddComponent<TextMeshProUGUI>();
        // The heading is printed at every step of the animation, with "Loading report..." on the
        // left, and once more after the coroutine ends.
        IEnumerator menu = Endscreen.AnimateMenu(heading);
        while (menu.MoveNext()) Show("End screen heading", "Loading report...", heading.text);
        Show("End screen heading", "Performance Report", heading.text);

        Cocoon cocoon = new Cocoon();
        cocoon.UpdateRescue(12);
        Show("Cocoon rescue", "Rescue in 12s", cocoon.rescueText);
        SpiderPet pet = new SpiderPet();
        pet.Rename("Fluffy");
        Show("Pet spider", "Renamed to Fluffy | Fluffy (pet)", pet.status + " | " + pet.Label());
        pet.Died();
        Show("Pet spider died", "Dead", pet.status);
        string[] tips = { "The host has Hung to Dry 1.12.3 and you have 1.12.0. Everyone in the lobby needs the same version.",
            "Alice has an older Hung to Dry (before 1.12.0). Everyone in the lobby needs the same version.", "Unknown version." };
        foreach (string tip in tips)
        {
            VersionCheck.Tip(tip);
            Show("Hung to Dry version tip", tip, VersionCheck.lastTip);
        }

        // The penalty method gets the casualties, the bodies recovered and the percent, in that
        // order, and its text is read from the static penaltyText.
        HUDManagerPatches.HUDManager_Post_ApplyPenalty(2, 1, 40);
        Show("ButteryFixes penalty", "2 casualties: -40%\n(1 bodies recovered)", HUDManagerPatches.penaltyText);

        HangarShipDoor shipDoor = new GameObject("Ship door").AddComponent<HangarShipDoor>();
        shipDoor.hydraulicsDisplay = new GameObject("Hydraulics display");
        string[] hydraulics = { "Door hydraulics:", "100%" };
        foreach (string label in hydraulics) Under<TextMeshProUGUI>(shipDoor.hydraulicsDisplay).text = label;
        // Both labels are children of the hydraulics display. Only "Door hydraulics:" has an
        // entry, which Main added.
        shipDoor.SetScreenDisplay();
        Show("Ship door display", string.Join(" | ", hydraulics), string.Join(" | ", Array.ConvertAll(shipDoor.hydraulicsDisplay.GetComponentsInChildren<TMP_Text>(true), label => label.text)));
    }

    // Contracted's ship monitor, HUD card and rows, terminal catalogue and planet info, and its report.
    static void CallContractedTargets()
    {
        // The font holds exactly the characters of "한계". It replaces the header font that
        // CallWesleyTargets set, and the contract HUD font is printed further on.
        TMP_FontAsset korean = new TMP_FontAsset { name = "Korean HUD font" };
        korean.characters.UnionWith("한계");
        HUDManager.Instance.planetInfoHeaderText.font = korean;
        LocalizationApi.terminalMoonNames["47 Gratar"] = "그라타르";
        LocalizationApi.VanillaGameplayLabels["Landed"] = "착륙함";
        LocalizationApi.WeatherLabels["Weather: Rainy"] = "날씨: 비";
        Show("Contract monitor", "Gratar, Survive wave 3, Landed, Rainy, $300", MoonContractShipMonitorText.Build("Gratar", "Survive wave 3", "Landed", "Rainy", "$300"));
        // "Waiting" and "Foggy" have no entries. The fifth argument, "$120", isn't on the left
        // side of this line.
        Show("Contract monitor (unknown status and weather)", "Gratar, Trap and contain 4 specimens, Waiting, Foggy", MoonContractShipMonitorText.Build("Gratar", "Trap and contain 4 specimens", "Waiting", "Foggy", "$120"));
        MoonContractShipMonitor monitor = new GameObject("Contract monitor").AddComponent<MoonContractShipMonitor>();
        // The second refresh passes null for the objective.
        foreach (string objective in new[] { "Load $120/$400 scrap into the chamber", null })
        {
            monitor.Refresh(objective);
            Show("Contract monitor screen", objective, monitor.screen.text);
        }

        ContractHUDManager card = new GameObject("Contract HUD").AddComponent<ContractHUDManager>();
        card.ApplyLiveTitle("Gratar");
        card.ApplyObjectiveText("Optional objectives: 1 of 3 completed");
        card.BuildStatusText(false);
        card.RebuildSideText(120, 400);
        Show("Contract HUD", "Contract · Gratar | Optional objectives: 1 of 3 completed | Status: In progress | COLLECTED: $120/$400",
            card.title.text + " | " + card.objective.text + " | " + card.status.text + " | " + card.side.text + " (font " + card.title.font.name + ")");
        // The loop's body is empty, so the typewriter coroutine runs to its end before the
        // objective text is read.
        IEnumerator typing = card.TypewriterText(card.objective, "Survive wave 2");
        while (typing.MoveNext()) { }
        Show("Contract HUD typed", "Survive wave 2", card.objective.text);
        Show("Contract card", "Contract, day 3, Survive wave 3, In progress, Reward: $300",
            ContractHudCardSource.Write("Contract", 3, 120, 400, 2, 0, 95, "Survive wave 3", "In progress", "Reward: $300"));
        List<HudCheckRow> rows = new List<HudCheckRow> { ContractHudCardRows.Row("Objective", true) };
        ContractHudCardRows.AppendLive(rows, "Survive wave 4");
        foreach (HudCheckRow row in rows) Show("Contract card row", "Objective", row.Label + " / " + row.Value);

        Show("Contract tag", "[Contract]", MoonContractCatalogueFormatter.FormatContractTag(true));
        Show("Contract line", "Gratar, Survive wave 3, $300", MoonContractCatalogueFormatter.FormatContractLine("Gratar", "Survive wave 3", 300));
        Show("Contracts command (none)", "", MoonContractCatalogueFormatter.FormatContractsCommand(new List<string>()));
        foreach (string objective in new[] { "Survive wave 3", null })
        {
            // The page is built again on each pass, so the null case doesn't see the contract text
            // the first call added through ref.
            string page = "GRATAR\nWeather: Rainy\n";
            MoonContractTerminalTextPatch.AppendPlanetInfoContract(ref page, objective);
            Show("Planet info contract", objective, page);
        }

        ContractPerformanceReportUi report = new GameObject("Contract report").AddComponent<ContractPerformanceReportUi>();
        report.ApplyPrefabReport();
        // The label shows IsPerformanceReportTitleCandidate for the title, and the line after
        // ShowStagedReport shows IsContractTitle for the new text.
        Show("Report title (recognised: " + ContractPerformanceReportUi.IsPerformanceReportTitleCandidate(report.title) + ")", "PERFORMANCE REPORT", report.title.text);
        report.ShowStagedReport("SUCCESS");
        Show("Report outcome (recognised: " + ContractPerformanceReportUi.IsContractTitle(report.title.text) + ")", "CONTRACT · SUCCESS", report.title.text);
        report.ShowFooterTexts(450, "A");
        // The collected text goes through NormalizeCollectedText, and that result is printed in
        // the label.
        Show("Report footer (amount read back: " + ContractPerformanceReportUi.NormalizeCollectedText(report.collected.text) + ")", "COLLECTED: $450 | GRADE: A", report.collected.text + " | " + report.grade.text);
        List<HudRoundEndFooterCell> cells = new List<HudRoundEndFooterCell>();
        // The cells list starts empty, and each cell FillRoundEndFooterCells adds is printed as
        // its caption and value.
        ContractPerformanceReportUi.FillRoundEndFooterCells(cells, 450, "A");
        foreach (HudRoundEndFooterCell cell in cells) Show("Report footer cell", cell.Caption, cell.Caption + " " + cell.Value);
        report.reportFont = new TMP_FontAsset { name = "Report font" };
        report.ApplyReportFont(report.grade);
        Show("Report font", "Report font", report.grade.font.name);
    }

    // LethalCCTV's monitors and controls, store row, mainframe terminal, facility scan nodes, stash keypads and vault.
    static void CallCctvTargets()
    {
        Show("CCTV product", "CCTV Terminal", LocalizationApi.TranslatedName(new Item { itemName = "CCTV Terminal" }));
        // ItemProperties and Prefab are read from static members. This host sets neither one.
        Show("CCTV note tips (registered)", "Read note, Drop", string.Join(", ", CCTVStickyNoteItem.ItemProperties.toolTips));
        Show("CCTV note scan (registered)", "Sticky note", CCTVStickyNoteItem.Prefab.GetComponent<ScanNodeProperties>().headerText);
        Show("CCTV controls", "CCTV controls ...", CCTVFocusControlsOverlay.BuildText());
        CCTVFocusControlsOverlay overlay = new GameObject("CCTV overlay").AddComponent<CCTVFocusControlsOverlay>();
        foreach (string text in new[] { "SIGNAL LOST - CAM 2", "RISK B", "Not a status" })
        {
            overlay.SetText(text);
            // The null-conditional leaves the font part empty when the label has no font, because
            // concatenating null adds nothing. The third text is not a status.
            Show("CCTV overlay", text, overlay.label.text + " (font " + overlay.label.font?.name + ")");
        }
        CCTVVanillaMonitorDisplay display = new GameObject("CCTV display").AddComponent<CCTVVanillaMonitorDisplay>();
        display.CreateLeftSignalLostPlate();
        // SignalLostTextMatches is asked about the plate's own text.
        Show("CCTV signal-lost plate (matched: " + display.SignalLostTextMatches(display.left.text) + ")", "SIGNAL LOST - CAM 1", display.left.text);
        display.target = "Alice";
        display.SyncRightMonitor();
        display.SetCctvModeActive(false);
        Show("CCTV radar and mode", "RADAR / Alice | Ship monitor", display.right.text + " | " + display.mode);
        CCTVVanillaMonitorButtons buttons = new GameObject("CCTV buttons").AddComponent<CCTVVanillaMonitorButtons>();
        buttons.RefreshHoverTips();
        Show("CCTV monitor buttons", "Next camera | Previous camera", buttons.nextTip + " | " + buttons.previousTip);
        CCTVTerminalUnlockable.AnnounceVanillaStoreInstall();
        Show("CCTV install tip", "CCTV Terminal / Installed", HUDManager.Instance.tipsPanelHeader.text + " / " + HUDManager.Instance.tipsPanelBody.text);
        ScanNodeProperties access = CCTVAccessButton.BuildScanNode(new GameObject("CCTV access button"));
        Show("CCTV access scan", "CCTV Terminal / Ship surveillance", access.headerText + " / " + access.subText);
        // The same store page and row are passed with installed true and then false.
        foreach (bool installed in new[] { true, false })
            Show("CCTV store row (installed " + installed + ")", "* CCTV 단말기  가격: $300",
                VanillaStoreRows.Apply("함선 설비:\n* CCTV 단말기  가격: $300\n", "* CCTV 단말기  가격: $300", installed));

        QuadMonitor quad = new GameObject("CCTV quad").AddComponent<QuadMonitor>();
        quad.UpdatePageIndicator(2, 3);
        // The chrome text is placed at 0,0 with size 200 by 40 and font size 18, using a
        // Latin-only font and a null last argument.
        TMP_Text chrome = QuadMonitor.CreateFocusChromeText(quad.gameObject, "Title", "CCTV controls", 0, 0, 200, 40, 18, new TMP_FontAsset { name = "Latin font" }, null);
        Show("CCTV page and chrome", "PAGE 2/3 | CCTV controls", quad.page.text + " | " + chrome.text + " (font " + chrome.font.name + ")");
        MonitorFocus focus = new GameObject("CCTV focus").AddComponent<MonitorFocus>();
        Show("CCTV feed label (none)", "NO FEED", focus.GetActiveFeedLabel());
        foreach (string command in new[] { "exit", "dance" })
        {
            // The reply comes back through out. "dance" is not a CCTV command.
            focus.TryExecuteCommand(command, out string reply);
            Show("CCTV command", command, reply);
        }
        // The markers are three anonymous objects with only a Label property, passed as plain
        // objects.
        Show("CCTV objective markers", "BREAKER 2, Survive wave 3, SURVEY",
            string.Join(", ", CctvTargetCache.CollectObjectiveMarkers(new object[] { new { Label = "BREAKER 2" }, new { Label = "Survive wave 3" }, new { Label = "SURVEY" } })));
        TMP_Text radar = new GameObject("CCTV radar label").AddComponent<TextMeshProUGUI>();
        VanillaRadarFeed.DrawStyledLabel(radar, "alice");
        Show("CCTV radar label", "alice", radar.text);

        MainframeTerminalPages pages = new GameObject("Mainframe").AddComponent<MainframeTerminalPages>();
        pages.flow.ResultText = "> ABCD 3/5 correct.";
        pages.flow.Notice = "STASHES OPENED 3";
        pages.Render();
        // The page is read from a TMP_InputField on the Mainframe object, so Render is expected to
        // have put one there.
        TMP_InputField field = pages.GetComponent<TMP_InputField>();
        Show("Mainframe page", "COMPANY MAINFRAME ...", field.text + " (font " + field.textComponent.font.name + ")");
        // Setting Locked and rendering again reuses the same flow, with its result and notice
        // still set.
        pages.flow.Locked = true;
        pages.Render();
        Show("Mainframe page (locked)", "COMPANY MAINFRAME\nACCESS LOCKED ...", field.text);
        StringBuilder codes = new StringBuilder();
        MainframeTerminalScreens.AppendCodes(codes, new MainframeTerminalFlow { Codes = { "NEED 2 MORE", "TOTAL VALUE $450", "1234" } });
        Show("Mainframe codes", "NEED 2 MORE, TOTAL VALUE $450, 1234", codes.ToString());
        Show("Mainframe PA line", "PA SYSTEM ONLINE", MainframeTerminalScreens.PaStatusLine(true));
        MainframeInteractionController controller = new GameObject("Mainframe console").AddComponent<MainframeInteractionController>();
        controller.Activate();
        Show("Mainframe prompt", "Access mainframe | Mainframe active", controller.CurrentPrompt() + " | " + controller.status);
        CctvPlanetCardSession session = new CctvPlanetCardSession();
        session.Refresh(3);
        MainframeProtocolDirector.Announce(true);
        Show("Security card and announcement", "SECURITY CAMERAS | MAINFRAME / Lockdown engaged",
            session.header + " | " + HUDManager.Instance.tipsPanelHeader.text + " / " + HUDManager.Instance.tipsPanelBody.text);
        SecurityMarkHud mark = new GameObject("Security mark").AddComponent<SecurityMarkHud>();
        mark.seconds = 3.5f;
        mark.LateUpdate();
        Show("Security mark", "MARKED 3.5s", mark.label.text);

        CCTVCamera camera = new GameObject("Security camera").AddComponent<CCTVCamera>();
        camera.EnsureCameraScanNode();
        camera.UpdateCameraScanNodeStatus(false);
        GameObject drone = new GameObject("Security drone");
        SecurityDroneAssets.AddDroneScanNode(drone);
        Show("Camera and drone scans", "Security camera / Offline | Security drone / Hostile", camera.scanNode.headerText + " / " + camera.scanNode.subText +
            " | " + drone.GetComponent<ScanNodeProperties>().headerText + " / " + drone.GetComponent<ScanNodeProperties>().subText);
        CompanyStashController stash = new GameObject("Company stash").AddComponent<CompanyStashController>();
        stash.EnsureScanNodes(2);
        // Only locker 1 is marked open, and locker 0 is left as EnsureScanNodes made it. That
        // gives "Locked, Opened" on the left.
        stash.UpdateLockerScanNode(1, true);
        stash.keypadEnabled = true;
        Show("Stash lockers and keypad", "Company stash / Locked, Opened | Press [5] | Keypad disabled", stash.lockers[0].headerText + " / " + stash.lockers[0].subText + ", " +
            stash.lockers[1].subText + " | " + stash.GetKeypadButtonTip("5") + " | " + stash.GetKeypadDisabledTip());
        CompanyStashKeypadInteractor keypad = new GameObject("Stash keypad").AddComponent<CompanyStashKeypadInteractor>();
        foreach (string code in new[] { "12", "1234" })
        {
            keypad.SetDisplayText(code);
            Show("Stash keypad display", code, keypad.display.text);
        }
        Show("Stash keypad button", "Press [Enter]", keypad.ButtonLabel("Enter"));
        CompanyStashKeypadButton button = new GameObject("Stash button").AddComponent<CompanyStashKeypadButton>();
        button.RefreshState();
        VaultInteractor vault = new GameObject("Vault").AddComponent<VaultInteractor>();
        vault.SetControlPromptVisible(true);
        Show("Stash button and vault prompt", "Keypad disabled | Open vault", button.hoverTip + " | " + vault.prompt);
        VaultKeypadOverlay overlayKeypad = new GameObject("Vault keypad").AddComponent<VaultKeypadOverlay>();
        overlayKeypad.Open();
        // Buttons 4 and 5 are read as the clear and enter keys.
        Show("Vault keypad", "VAULT KEYPAD | ENTER CODE | CLEAR, ENTER", overlayKeypad.title + " | " + overlayKeypad.display.text + " | " + overlayKeypad.buttons[4].text + ", " + overlayKeypad.buttons[5].text);
        // Four digits are pressed before the submit. After the clear, the submit gets an empty
        // code.
        foreach (int digit in new[] { 1, 2, 3, 4 }) overlayKeypad.OnDigitPressed(digit);
        overlayKeypad.OnSubmitPressed();
        Show("Vault code 1234", "ACCESS GRANTED", overlayKeypad.display.text);
        overlayKeypad.OnClearPressed();
        overlayKeypad.OnSubmitPressed();
        Show("Vault empty code", "ACCESS DENIED", overlayKeypad.display.text);
    }

    // The compatibility fixes: each shows the state that it changes, before and after.
    static void CallFixTargets()
    {
        // This round replaces the one from CallExtensionSlots, so its 47 Gratar level can no
        // longer be reached through StartOfRound.Instance.
        StartOfRound round = StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
        round.allPlayerScripts = new[] { "Alex", "Bea", "Cai", "Dee" }.Select(name => new GameObject(name).AddComponent<PlayerControllerB>()).ToArray();
        // Each username is copied from the object's name, and all four players are marked as
        // controlled.
        foreach (PlayerControllerB player in round.allPlayerScripts) { player.playerUsername = player.name; player.isPlayerControlled = true; }
        PlayerControllerB local = round.allPlayerScripts[0];
        GameNetworkManager.Instance = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
        // The first player is the local player, whose camera, model, cursor and revive are tested
        // below.
        GameNetworkManager.Instance.localPlayerController = local;

        // Atmospheric Overhaul gives the gameplay camera back when the window is focused again; a
        // dead player's camera (off while spectating) stays off.
        local.gameplayCamera = Under<Camera>(local.gameObject, "MainCamera");
        AtmosphereAndFX atmosphere = new GameObject("Atmosphere").AddComponent<AtmosphereAndFX>();
        // In each pass the window loses focus, the camera state is noted, and then focus returns.
        // The left value is the state while unfocused, and the right value is the state after
        // focus returns.
        foreach (bool dead in new[] { false, true })
        {
            local.isPlayerDead = dead;
            atmosphere.windowFocused = false;
            // HUDManager.Instance here is still the HUD from CallHudTargets, and the same call
            // serves both the unfocused and the refocused step.
            atmosphere.ThrottleWhenUnfocused(HUDManager.Instance);
            string unfocused = "camera " + (local.gameplayCamera.enabled ? "on" : "off");
            atmosphere.windowFocused = true;
            atmosphere.ThrottleWhenUnfocused(HUDManager.Instance);
            Show("Window focused again (" + (dead ? "dead" : "living") + " player)", unfocused, "camera " + (local.gameplayCamera.enabled ? "on" : "off"));
        }
        // The player is reset to living because the ship-camera part below starts with a living
        // local player.
        local.isPlayerDead = false;

        // GeneralImprovements' internal ship camera: the local body (a shadow in first person, on
        // layer 23, which no camera draws) and the MoreCompany hat show on that camera alone.
        GameObject model = new GameObject("ScavengerModel");
        model.transform.parent = local.transform;
        local.thisPlayerModel = Under<SkinnedMeshRenderer>(model, "Body");
        // The body's layer and shadow mode are set by hand here, to match the game's first-person
        // state.
        local.thisPlayerModel.gameObject.layer = 23;
        local.thisPlayerModel.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
        CosmeticApplication cosmetics = Under<CosmeticApplication>(model, "metarig");
        Renderer hat = Under<Renderer>(cosmetics.gameObject, "Hat");
        // The hat starts inactive and is listed in spawnedCosmetics, so the dead-player frame
        // shows whether it gets turned on.
        hat.gameObject.SetActive(false);
        cosmetics.spawnedCosmetics.Add(hat);
        round.elevatorTransform = new GameObject("HangarShip").transform;
        GameObject cameras = new GameObject("Cameras");
        cameras.transform.parent = round.elevatorTransform;
        Camera shipCamera = Under<Camera>(cameras, "ShipCamera");
        // Both cameras draw every layer but 23. 1 << 23 is 8388608, and ~ clears only that bit.
        shipCamera.cullingMask = local.gameplayCamera.cullingMask = ~(1 << 23);
        // RenderFrame returns one list per camera, with index 0 for the ship camera and index 1
        // for the gameplay camera.
        List<string>[] drawn = RenderPipelineManager.RenderFrame(shipCamera, local.gameplayCamera);
        Show("Ship camera draws", "nothing of the local player", string.Join(", ", drawn[0]));
        Show("Gameplay camera draws", "nothing of the local player", string.Join(", ", drawn[1]));
        // The shadow mode is read after the frame, to show that the body is back to shadows only.
        Show("Body after the frame", "shadows only", "shadows " + local.thisPlayerModel.shadowCastingMode);
        local.isPlayerDead = true;
        drawn = RenderPipelineManager.RenderFrame(shipCamera, local.gameplayCamera);
        // DefaultIfEmpty prints "nothing" for an empty list. In the mask test, << binds tighter
        // than &, so it checks bit 23 alone.
        Show("Ship camera draws (local player dead)", "Body, Hat", string.Join(", ", drawn[0].DefaultIfEmpty("nothing")) + "; hat " + (hat.gameObject.activeSelf ? "shown" : "hidden")
            + " on layer " + hat.gameObject.layer + ", layer 23 " + ((shipCamera.cullingMask & 1 << 23) != 0 ? "in" : "out of") + " the mask");
        local.isPlayerDead = false;

        // UsualScrap's defibrillator revives Cai: the trace goes to the log, and Cai's spectator
        // box leaves the HUD, the boxes below it moving up; a revive of a living player changes nothing.
        HUDManager hud = HUDManager.Instance = new GameObject("HUD (spectators)").AddComponent<HUDManager>();
        // Players at indices 1 to 3 die, and the spectator boxes are built from that state.
        foreach (PlayerControllerB player in round.allPlayerScripts.Skip(1)) player.isPlayerDead = true;
        hud.UpdateBoxesSpectateUI();
        // playerObjectId 2 is the third player, whose body the defibrillator is used on.
        new GameObject("Body of Cai").AddComponent<DeadBodyInfo>().playerObjectId = 2;
        DefibrillatorScript defibrillator = new GameObject("Defibrillator").AddComponent<DefibrillatorScript>();
        defibrillator.IsOwner = true;
        defibrillator.insertedBattery = new Battery { empty = true };
        // The battery is empty before ChargeBatteries, and IsOwner is set before it.
        defibrillator.ChargeBatteries();
        string before = SpectatorBoxes();
        defibrillator.ItemActivate(true, true);
        // Two ItemActivate calls are made, the first with buttonDown true and the second with
        // false.
        defibrillator.ItemActivate(true, false);
        Show("Spectator boxes after Cai's revive", before, SpectatorBoxes());
        // Index 0 is the local player, who is alive, so this revive is the case with nothing to
        // change.
        defibrillator.RevivePlayer(0, new Vector3());
        Show("Spectator boxes after a living player's revive", before, SpectatorBoxes());
        // The third player dies again, and the boxes are rebuilt to compare with the snapshot
        // taken before the revive.
        round.allPlayerScripts[2].isPlayerDead = true;
        hud.UpdateBoxesSpectateUI();
        Show("Spectator boxes after Cai dies again", before, SpectatorBoxes());

        // Imperium hides the cursor with the HUD; showing the HUD again brings it back, but only
        // when Imperium hid it.
        local.cursorTip = Under<TextMeshProUGUI>(local.gameObject, "CursorTip");
        local.cursorIcon = Under<Image>(local.gameObject, "CursorIcon");
        PlayerManager imperium = new PlayerManager();
        imperium.ToggleHUD(true);
        // The hidden state is recorded after Imperium hides the HUD. It becomes the left value
        // once Imperium shows the HUD again.
        string hidden = Cursor(local);
        imperium.ToggleHUD(false);
        Show("Imperium shows the HUD again", hidden, Cursor(local));
        // The tip is hidden by hand before the game's HideHUD(false), so Imperium had no part in
        // hiding it.
        local.cursorTip.gameObject.SetActive(false);
        hud.HideHUD(false);
        Show("The game shows its HUD (Imperium hid nothing)", "tip hidden, icon shown", Cursor(local));
        // Clearing the round leaves CallBaconRpgTargets to create a fresh one.
        StartOfRound.Instance = null;
    }

    // BaconRPG's skill menu and level-up tip, through the text writes that Awake redirected: a
    // player's name and an unknown skill keep their English.
    static void CallBaconRpgTargets()
    {
        StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
        // The round has one player, whose username is the second heading below.
        StartOfRound.Instance.allPlayerScripts = new[] { new GameObject("Alex").AddComponent<PlayerControllerB>() };
        StartOfRound.Instance.allPlayerScripts[0].playerUsername = "Alex";
        BaconRPG.SkillMenu menu = new GameObject("Skill menu").AddComponent<BaconRPG.SkillMenu>();
        menu.title = Under<TextMeshProUGUI>(menu.gameObject, "Title");
        menu.level = Under<TextMeshProUGUI>(menu.gameObject, "Level");
        menu.points = Under<TextMeshProUGUI>(menu.gameObject, "Points");
        menu.skills = Under<TextMeshProUGUI>(menu.gameObject, "Skills");
        foreach (string heading in new[] { "Skill Tree", "Alex" })
        {
            // The player-name heading goes with an all-capitals skill and a skill the plug-in may
            // not know. The "Skill Tree" heading goes with two other skills.
            string[] skills = heading == "Alex" ? new[] { "STAMINA", "Fishing" } : new[] { "Strength", "Agility" };
            menu.Refresh(heading, 5, 3, skills);
            Show("BaconRPG skill menu", heading + " | Level 5 | <color=yellow>Skill points: 3</color> | 1. " + skills[0] + "\n2. " + skills[1],
                menu.title.text + " | " + menu.level.text + " | " + menu.points.text + " | " + menu.skills.text);
        }
        HUDManager hud = HUDManager.Instance = new GameObject("HUD (tips)").AddComponent<HUDManager>();
        hud.tipsPanelHeader = Under<TextMeshProUGUI>(hud.gameObject);
        hud.tipsPanelBody = Under<TextMeshProUGUI>(hud.gameObject);
        // The level-up tip goes to this new HUD's panels, which CallShipAndMoonTargets later reads
        // for the cassette tip.
        BaconShared.Notifications.LevelUp(6);
        Show("BaconRPG level-up tip", "LEVEL UP! / You reached level 6", hud.tipsPanelHeader.text + " / " + hud.tipsPanelBody.text);
    }

    // GrabToSell's sell hint, GeneralImprovements' ship monitors and Wesley's moons: the crafting
    // station (Korean on the crafting moons only), the level cassette and the distress countdown.
    static void CallShipAndMoonTargets()
    {
        // This round was made in CallBaconRpgTargets.
        StartOfRound round = StartOfRound.Instance;
        foreach (string[] level in new[] { new[] { "71 Gordion", "CompanyBuilding" }, new[] { "Galetry", "MusemaScene" }, new[] { "41 Experimentation", "Level1Experimentation" } })
        {
            round.currentLevel = new SelectableLevel { PlanetName = level[0], sceneName = level[1] };
            GrabToSell.HUDPatch.Postfix();
            // Each level sets both a planet name and a scene name, and only the hint's shown flag
            // is printed.
            Show("GrabToSell hint at " + level[0], level[1], GrabToSell.HUDPatch.hintShown ? "shown" : "hidden");
        }

        round.currentLevel = new SelectableLevel { PlanetName = "47 Gratar", sceneName = "Level7Gratar" };
        GameObject monitors = new GameObject("Ship monitors");
        // MonitorsHelper's lists are static and get one label each here. Calling this method again
        // would add a second label to each list.
        MonitorsHelper._moonMonitorTexts.Add(Under<TextMeshProUGUI>(monitors, "Moon"));
        MonitorsHelper._weatherMonitorTexts.Add(Under<TextMeshProUGUI>(monitors, "Weather"));
        MonitorsHelper._fancyWeatherMonitorTexts.Add(Under<TextMeshProUGUI>(monitors, "Fancy weather"));
        MonitorsHelper._profitQuotaTexts.Add(Under<TextMeshProUGUI>(monitors, "Quota"));
        MonitorsHelper._deadlineTexts.Add(Under<TextMeshProUGUI>(monitors, "Deadline"));
        LocalizationApi.VanillaGameplayLabels["PROFIT QUOTA"] = "할당량";
        LocalizationApi.VanillaGameplayLabels["DEADLINE"] = "마감";
        MonitorsHelper.UpdateMoonMonitors();
        Show("Moon monitor", "ORBITING: 47 Gratar", MonitorsHelper._moonMonitorTexts[0].text);
        foreach (string weather in new[] { "Rainy", "Flooded" })
        {
            MonitorsHelper.UpdateWeatherMonitors(weather);
            Show("Weather monitor", "Weather: " + weather, MonitorsHelper._weatherMonitorTexts[0].text);
        }
        // The string holds a literal backslash and a line break, and the label's word-wrapping
        // setting is printed with it.
        MonitorsHelper.UpdateFancyWeatherMonitors(" \\ /\n--o--");
        Show("Fancy weather monitor (wrapping " + MonitorsHelper._fancyWeatherMonitorTexts[0].enableWordWrapping + ")", " \\ /\n--o--", MonitorsHelper._fancyWeatherMonitorTexts[0].text);
        MonitorsHelper.CopyProfitQuotaAndDeadlineTexts("PROFIT QUOTA:\n$130 / $300", "DEADLINE:\n3 DAYS");
        Show("Quota monitors", "PROFIT QUOTA:\n$130 / $300 | DEADLINE:\n3 DAYS", MonitorsHelper._profitQuotaTexts[0].text + " | " + MonitorsHelper._deadlineTexts[0].text);

        GameObject factory = new GameObject("Crafting station") { scene = new Scene("MusemaScene") };
        FactoryCraftingStation station = factory.AddComponent<FactoryCraftingStation>();
        station.recipeText = Under<TextMeshProUGUI>(factory, "Recipe");
        station.promptText = Under<TextMeshProUGUI>(factory, "Prompt");
        station.materialsText = Under<TextMeshProUGUI>(factory, "Materials");
        // Ingredients and Amounts are parallel arrays. The Boombox needs 2 of ingredient 0 and 1
        // of ingredient 3. Stock holds 3 and 1 of those, so both amounts are covered. The Jetpack
        // needs 5 of ingredient 1, and that stock is never set.
        station.Recipes.Add(new CraftableItem { Name = "Boombox 1x", Ingredients = new[] { 0, 3 }, Amounts = new[] { 2, 1 } });
        station.Recipes.Add(new CraftableItem { Name = "Jetpack 1x", Ingredients = new[] { 1 }, Amounts = new[] { 5 } });
        station.Stock[0] = 3;
        station.Stock[3] = 1;
        foreach (string[] level in new[] { new[] { "Galetry", "MusemaScene" }, new[] { "41 Experimentation", "Level1Experimentation" } })
        {
            round.currentLevel = new SelectableLevel { PlanetName = level[0], sceneName = level[1] };
            // OnNetworkSpawn runs again for each level, and each recipe is selected and checked,
            // to compare a crafting moon with a moon that isn't one.
            station.OnNetworkSpawn();
            Show("Crafting materials at " + level[0], "MATERIALS\n> Plastic stock - 3\n> Copper wiring - 1", station.materialsText.text);
            for (int recipe = 0; recipe < station.Recipes.Count; recipe++)
            {
                station.UpdateSelectedItemClientRpc(recipe);
                station.CheckIfEnoughItems();
                Show("Crafting recipe at " + level[0], station.Recipes[recipe].Name + " | prompt", station.recipeText.text + " | " + station.promptText.text);
            }
        }

        foreach (string moon in new[] { "Galetry", null })
        {
            // A new cassette is made on each pass. The second pass has a null levelName.
            LevelCassetteLoader cassette = new GameObject("Level cassette").AddComponent<LevelCassetteLoader>();
            cassette.levelName = moon;
            cassette.TapeEnded();
            Show("Cassette route tip", "Route Discovered! / Location: " + moon, HUDManager.Instance.tipsPanelHeader.text + " / " + HUDManager.Instance.tipsPanelBody.text);
        }

        DayCounterEvent dayCounter = new GameObject("Day counter").AddComponent<DayCounterEvent>();
        dayCounter.countdownText = Under<TextMeshProUGUI>(dayCounter.gameObject, "Countdown");
        foreach (int[] warning in new[] { new[] { 29, 0 }, new[] { 3, 1 } })
        {
            dayCounter.PlayWarningClientRpc(warning[0], warning[1]);
            // The left suffix depends on the second number: 0 gives " DAYS" and 1 gives " HELP".
            Show("Distress countdown", warning[0] + (warning[1] == 0 ? " DAYS" : " HELP"), dayCounter.countdownText.text);
        }
        // The round is cleared last, so that Main's later scene load happens with no round in
        // place.
        StartOfRound.Instance = null;
    }

    static string SpectatorBoxes()
    {
        // "Spectate box: " is 14 characters long, which is why Substring(14) leaves only the
        // player's part of the name. Inactive Animators are included.
        return string.Join(", ", UnityEngine.Object.FindObjectsOfType<Animator>(true).Where(box => box.name.StartsWith("Spectate box: "))
            .Select(box => box.name.Substring(14) + " at " + ((RectTransform)box.transform).anchoredPosition.y));
    }

    /// <summary>
    /// This reads only whether each cursor object is active, not its text or sprite.
    /// </summary>
    static string Cursor(PlayerControllerB player)
    {
        return "tip " + (player.cursorTip.gameObject.activeSelf ? "shown" : "hidden") + ", icon " + (player.cursorIcon.gameObject.activeSelf ? "shown" : "hidden");
    }

    /// <summary>
    /// Printing slot, left value and returned value on one line lets each target's before and after
    /// be read side by side.
    /// </summary>
    static void Show(string slot, object input, object output)
    {
        Console.WriteLine(slot + ": " + Quote(input) + " -> " + Quote(output));
    }

    static string Quote(object value)
    {
        // Null prints as an unquoted null. Line breaks are escaped so each Show stays on one
        // console line, while quote marks inside the value are left as they are.
        return value == null ? "null" : "\"" + value.ToString().Replace("\n", "\\n") + "\"";
    }

    // A new game object under parent, holding a new T.
    static T Under<T>(GameObject parent, string name = null) where T : Component
    {
        // ?? binds looser than +, so an unnamed child takes the parent's name plus " part". A
        // parent "MedStation" gives "MedStation part".
        GameObject child = new GameObject(name ?? parent.name + " part");
        // The parent is set before AddComponent, so the component is already under its parent when
        // it is created.
        child.transform.parent = parent.transform;
        return child.AddComponent<T>();
    }
}
