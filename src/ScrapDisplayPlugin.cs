/*
 * Shows English on-screen text from other game mods in Korean by patching their methods with
 * Harmony, and also widens a sell check and hooks a defibrillator item. Static dictionaries map
 * exact strings to Korean, and regular expressions handle strings built from a fixed pattern plus
 * a number, key or progress count. The installers find most targets by type and method name and
 * attach a patch only when the lookup succeeds, so absent mods are skipped. Held-item tips are
 * rewritten as arguments before the HUD sees them, while scene labels are rewritten in place on
 * TextMeshPro components. Some static reflection fields are filled by installers and read later by
 * hooks.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using GameNetcodeStuff;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Text.RegularExpressions;
using LethalLevelLoader;
using TMPro;
using System.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace IXRARO
{
    // Soft dependencies only make this plugin load after those plugins when they are present. The
    // level loader is a hard dependency, so without it the plugin does not load. The entry with a
    // version string uses the constructor that makes a hard dependency with a minimum version. The
    // incompatibility attribute stops BepInEx from loading this plugin next to the named one.
    [BepInPlugin("dravatia.ixraro", "IXRARO", "1.3.17")]
    [BepInDependency("TestAccount666.ShipWindows", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("imabatby.lethallevelloader", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("nexor.GrabToSell", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.y4ngz.company", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.y4ngz.company.lethalcctv", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("Emil.UsualScrap", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("dravatia.gicamerafix", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.mavka.AtmosphericOverhaul", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("dravatia.atmosphericcamerafix", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("me.swipez.melonloader.morecompany", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("MagicWesley.WesleysInteriorTools", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("Yorimor.CustomStoryLogs", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("baconrpg", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("LethalSnapReborn", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("mrov.TerminalUtils", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("ShaosilGaming.GeneralImprovements", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.example.Advancedfeatures", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("coderCleric.Poltergeist", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("dravatia.lckp", "1.0.12")]
    [BepInDependency("giosuel.Imperium", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.malco.lethalcompany.moreshipupgrades", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("LethalHUD", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("SoftDiamond.BrutalCompanyMinusExtraReborn", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInIncompatibility("wesley.korean.scrapdisplay")]
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        private const string PlacementOffMoonText = "위성에 착륙하지 않았습니다!";
        // The leading space keeps the coloured tag apart from the title it is appended to, and the
        // hex colour is applied through TextMeshPro rich text.
        private const string SigurdNewLabel = " <color=#FFD166>(New!)</color>";
        private static FieldInfo fancyWeatherMonitorTexts;
        // Set to the plugin's Logger in PatchUsualScrapDefibrillator, so it stays null until that
        // installer has run with the defibrillator type present.
        private static ManualLogSource defibrillatorLog;
        // These three handles name private HUDManager fields by string. Each is null if the game
        // has no field by that name.
        private static FieldInfo defibrillatorSpectateBoxes;
        private static FieldInfo defibrillatorSpectateOffset;
        private static FieldInfo defibrillatorSpectateCount;
        private static FieldInfo terminalStoreEntryItem;
        private static FieldInfo terminalShopRegistrations;
        private static FieldInfo terminalShopItem;
        private static FieldInfo terminalShopWasRemoved;
        // ThreadStatic gives each thread its own counter, which starts at 0 on every thread, so a
        // depth counted on one thread does not affect another.
        [ThreadStatic] private static int lguTerminalRenderDepth;
        private static FieldInfo brutalHudKeyLetter;
        private static FieldInfo brutalHudPanelText;
        private static Type shipMedStationType;
        private static Type shipWindowShutterType;
        private static MethodInfo sigurdUnlockedCustom;
        private static FieldInfo sigurdCustomRegistry;
        private static FieldInfo sigurdCustomTitle;
        private static FieldInfo sigurdCustomHidden;
        private static FieldInfo storyBodyGuid;
        private static FieldInfo storyBodyName;
        private static FieldInfo storyBodyText;
        private static FieldInfo storyBodyRegistry;
        // Holds a player object reference across calls, which is kept until it is overwritten.
        private static PlayerControllerB imperiumHiddenCursorOwner;
        private static ScrapDisplayPlugin instance;

        // Both patches are prefixes that replace string arguments, so ChangeControlTip and
        // ChangeControlTipMultiple only ever get the translated text. The signatures given pick
        // one overload each.
        private static void PatchHeldItemControls(Harmony harmony)
        {
            harmony.Patch(AccessTools.Method(typeof(HUDManager), nameof(HUDManager.ChangeControlTip), new[] { typeof(int), typeof(string), typeof(bool) }),
                prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateHeldItemControlTip)));
            harmony.Patch(AccessTools.Method(typeof(HUDManager), nameof(HUDManager.ChangeControlTipMultiple), new[] { typeof(string[]), typeof(bool), typeof(Item) }),
                prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateHeldItemControlTips)));
        }

        // Harmony binds __1 to the second argument of ChangeControlTip, the tip text. Through ref,
        // the new value reaches the original method.
        private static void TranslateHeldItemControlTip(ref string __1)
        {
            __1 = TranslateHeldItemControlText(__1);
        }

        // Copy-on-write: the caller's array is cloned only at the first entry that changes, so it
        // is never changed in place. If nothing is translated, the original reference is passed
        // on. With ["Use [E]", "Drop [G]"], the clone is made at index 0 and index 1 is copied as
        // is.
        private static void TranslateHeldItemControlTips(ref string[] __0)
        {
            if (__0 == null)
                return;
            string[] translated = null;
            for (int i = 0; i < __0.Length; i++)
            {
                string value = TranslateHeldItemControlText(__0[i]);
                if (value == __0[i])
                    continue;
                if (translated == null)
                    translated = (string[])__0.Clone();
                translated[i] = value;
            }
            if (translated != null)
                __0 = translated;
        }

        // The order matters: a trailing key suffix is checked first, so text with one never
        // reaches the count patterns. The key regex runs on untrimmed text, which it allows for
        // with a trailing \s*, while the count patterns run on trimmed text. Null or empty input
        // is returned unchanged.
        private static string TranslateHeldItemControlText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            Match key = InteractionKeySuffix.Match(text);
            if (key.Success)
            {
                // "Press E to revive a dead body [E]" gives action "Press E to revive a dead
                // body", and the result is the table value followed by " [E]".
                string action = text.Substring(0, key.Index).Trim();
                if (HeldItemControlText.TryGetValue(action, out string translated))
                    return translated + key.Value;
                // Only actions in the gate set go on to the interaction table. Other keyed tips
                // come back unchanged.
                return WesleyHeldItemControls.Contains(action) ? TranslateWesleyInteraction(text) : text;
            }
            Match count = HeldItemRemainingUses.Match(text.Trim());
            if (count.Success)
                return "남은 사용 횟수: " + count.Groups["count"].Value;
            Match stock = HeldItemStoredGumballs.Match(text.Trim());
            return stock.Success ? "보관 중인 껌 사탕: " + stock.Groups["stock"].Value : text;
        }

        // Peels off the key suffix and then the progress suffix, translates the bare action, and
        // puts the parts back together. "Craft (2/3) [E]" gives key " [E]", progress " (2/3)" and
        // action "Craft", so the result is "제작 (2/3) [E]". A failed match has an empty Value, so a
        // missing suffix adds nothing.
        private static string TranslateWesleyInteraction(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            Match key = InteractionKeySuffix.Match(text);
            string action = (key.Success ? text.Substring(0, key.Index) : text).Trim();
            Match progress = InteractionProgressSuffix.Match(action);
            if (progress.Success)
                action = action.Substring(0, progress.Index);
            // When the name table has no entry, the numbered pattern is the fallback. If neither
            // matches, the original text is returned with its suffixes in place.
            if (!WesleyInteractionNames.TryGetValue(action, out string translated))
            {
                Match numbered = NumberedInteraction.Match(action);
                if (!numbered.Success)
                    return text;
                string number = numbered.Groups["number"].Value;
                // The regex only captures the three exact words, so lowercasing them gives
                // "insert", "floor" or "wave", and the default branch is reached only by "wave".
                // "Floor 3" becomes "3층" and "Wave 2 [E]" becomes "웨이브 2 시작 [E]".
                switch (numbered.Groups["action"].Value.ToLowerInvariant())
                {
                    case "insert": translated = number + " 입력"; break;
                    case "floor": translated = number + "층"; break;
                    default: translated = "웨이브 " + number + " 시작"; break;
                }
            }
            return translated + progress.Value + key.Value;
        }

        // Tries three steps in order: a "Body of " prefix, matched in any case; then the exact
        // alias table with the name trimmed; then the lore-entry search, whose Title is used when
        // an entry is found. "Body of X" becomes "시신: X", and the part after the prefix is not
        // translated.
        private static string TranslateScanEntityName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return name;
            const string bodyPrefix = "Body of ";
            if (name.StartsWith(bodyPrefix, StringComparison.OrdinalIgnoreCase))
                return "시신: " + name.Substring(bodyPrefix.Length);
            if (ScanEntityAliases.TryGetValue(name.Trim(), out string directTranslation))
                return directTranslation;
            TerminalLoreEntry matched = FindLoreEntry(null, name);
            return matched != null ? matched.Title : name;
        }

        // The label table applies to every scan node, while "[DANGER]", "Unknown Entity" and
        // cause-of-death lines are translated only when isEnemy is true. The prefix check runs on
        // untrimmed text, so a line with a leading space keeps its English. The text after the
        // colon, including any leading space, is passed to TranslateDeathReason.
        private static string TranslateWesleyScanDetail(string detail, bool isEnemy)
        {
            if (string.IsNullOrEmpty(detail))
                return detail;
            if (WesleyScanLabels.TryGetValue(detail.Trim(), out string label))
                return label;
            if (!isEnemy)
                return detail;
            if (string.Equals(detail.Trim(), "[DANGER]", StringComparison.OrdinalIgnoreCase))
                return "[위험]";
            if (string.Equals(detail.Trim(), "Unknown Entity", StringComparison.OrdinalIgnoreCase))
                return "정체불명의 개체";
            return detail.StartsWith("Cause of death:", StringComparison.OrdinalIgnoreCase)
                ? "사망 원인:" + TranslateDeathReason(detail.Substring("Cause of death:".Length))
                : detail;
        }

        // Every target is found by name, and a null type or method skips that single patch, so
        // each feature is added only when its mod is loaded. The last one goes through the shared
        // Patch helper with a transpiler name instead of a postfix.
        private void PatchWesleySceneUi(Harmony harmony)
        {
            MethodInfo postFloor = AccessTools.Method(typeof(RoundManager), "GeneratedFloorPostProcessing");
            if (postFloor != null)
                harmony.Patch(postFloor, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateDungeonDisplays)));

            Type autopsyType = AccessTools.TypeByName("WesleysInteriorTools.Features.AutopsyObjective");
            MethodInfo autopsyRpc = autopsyType == null ? null
                : AccessTools.Method(autopsyType, "SetupAutopsyValuesClientRpc");
            if (autopsyRpc != null)
                harmony.Patch(autopsyRpc, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateAutopsyNames)));

            Type hintType = AccessTools.TypeByName("WesleysInteriorTools.Features.AutopsyHint");
            MethodInfo setText = hintType == null ? null
                : AccessTools.Method(hintType, "SetText", new Type[] { typeof(string) });
            if (setText != null)
                harmony.Patch(setText, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateAutopsyHint)));

            Type placementToolType = AccessTools.TypeByName("CustomStoryLogs.Tools.LogPlacementTool");
            MethodInfo activateTool = placementToolType == null ? null
                : AccessTools.Method(placementToolType, "ActivateTool");
            if (activateTool != null)
                harmony.Patch(activateTool, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslatePlacementCanvas)));

            Type placementUiType = AccessTools.TypeByName("CustomStoryLogs.Tools.LogPlacementUI");
            if (placementUiType != null)
                Patch(harmony, AccessTools.Method(placementUiType, "Update"), "PlacementStatusTranspiler");
        }

        // Harmony fills ___canvas and ___isToolActive from the tool's private fields, and nothing
        // is done when the tool is inactive. The child search includes inactive objects, so labels
        // that are hidden at that moment are translated too. Labels are replaced even when no font
        // is found, but input fields are changed only when a font exists.
        private static void TranslatePlacementCanvas(Transform ___canvas, bool ___isToolActive)
        {
            if (!___isToolActive || ___canvas == null)
                return;
            TMP_FontAsset font = GetWesleyHudFont();
            TMP_Text[] labels = ___canvas.GetComponentsInChildren<TMP_Text>(true);
            foreach (TMP_Text label in labels)
            {
                if (label.text != null && PlacementLabels.TryGetValue(label.text.Trim(), out string translation))
                    SetWesleySceneText(label, translation, font);
            }
            if (font == null)
                return;
            TMP_InputField[] inputs = ___canvas.GetComponentsInChildren<TMP_InputField>(true);
            foreach (TMP_InputField input in inputs)
            {
                TMP_Text text = input.textComponent;
                // HasCharacter with searchFallbacks true and tryAddCharacter false checks the font
                // and its fallbacks for a Hangul glyph without adding one. The font is replaced
                // only when that glyph is missing or the field has no font.
                if (text != null && (text.font == null || !text.font.HasCharacter('위', true, false)))
                    text.font = font;
            }
        }

        // Runs after floor generation and scans every TMP_Text in loaded scenes, inactive ones
        // included, so labels created while the dungeon was built are caught. The cost grows with
        // the number of text objects in the scene.
        private static void TranslateDungeonDisplays(RoundManager __instance)
        {
            TMP_Text[] labels = UnityEngine.Object.FindObjectsOfType<TMP_Text>(true);
            foreach (TMP_Text label in labels)
                TranslateWesleySceneLabel(label);
        }

        // The two private lists are read through Harmony's ___ injection and checked for null one
        // by one. Null labels inside a list are handled by TranslateWesleySceneLabel.
        private static void TranslateAutopsyNames(List<TMP_Text> ___NameTexts, List<TMP_Text> ___MorgueNameTexts)
        {
            if (___NameTexts != null)
                foreach (TMP_Text label in ___NameTexts)
                    TranslateWesleySceneLabel(label);
            if (___MorgueNameTexts != null)
                foreach (TMP_Text label in ___MorgueNameTexts)
                    TranslateWesleySceneLabel(label);
        }

        private static void TranslateAutopsyHint(TMP_Text ___text)
        {
            TranslateWesleySceneLabel(___text);
        }

        // Returns early for a null label, empty text, or text whose trimmed whole value is not a
        // key. The HUD font is fetched once for each label that matches.
        private static void TranslateWesleySceneLabel(TMP_Text label)
        {
            if (label == null || string.IsNullOrEmpty(label.text) ||
                !WesleySceneLabels.TryGetValue(label.text.Trim(), out string translated))
                return;
            SetWesleySceneText(label, translated, GetWesleyHudFont());
        }

        // Borrows the font of the HUD planet header label and returns null before HUDManager or
        // that label exists.
        private static TMP_FontAsset GetWesleyHudFont()
        {
            HUDManager hud = HUDManager.Instance;
            return hud == null || hud.planetInfoHeaderText == null
                ? null : hud.planetInfoHeaderText.font;
        }

        // Acts only when the list is the very object stored in the static field that
        // fancyWeatherMonitorTexts names, compared by reference. Otherwise it returns false and
        // leaves the text alone. Wrapping and auto-sizing are turned off, and the text is wrapped
        // in monospace and line-height tags, so each line of character art keeps its columns.
        private static bool PrepareFancyWeatherArt(List<TextMeshProUGUI> labels, ref string text)
        {
            if (fancyWeatherMonitorTexts == null ||
                !ReferenceEquals(fancyWeatherMonitorTexts.GetValue(null), labels))
                return false;
            foreach (TextMeshProUGUI label in labels)
            {
                if (label == null)
                    continue;
                label.richText = true;
                label.enableWordWrapping = false;
                label.enableAutoSizing = false;
            }
            text = "<mspace=0.54em><line-height=1.09em>" + text + "</line-height></mspace>";
            return true;
        }

        // Calls each mod's HUD installer in turn, then sends one named method to the shared Patch
        // helper with a transpiler name.
        private void PatchModHud(Harmony harmony)
        {
            PatchPoltergeistHud(harmony);
            PatchLethalHud(harmony);
            PatchGeneralImprovementsHud(harmony);
            PatchAdvancedFeaturesHud(harmony);
            PatchShipInteractionUi(harmony);
            PatchHungToDryHud(harmony);
            PatchModHudMethods(harmony, "ButteryFixesPenaltyTranspiler", "ButteryFixes.Patches.General.HUDManagerPatches",
                "HUDManager_Post_ApplyPenalty");
        }

        // Returns quietly when the type is not loaded. Each method name is resolved and passed to
        // Patch, even when the lookup gives null.
        private void PatchModHudMethods(Harmony harmony, string transpiler, string typeName, params string[] methods)
        {
            Type type = AccessTools.TypeByName(typeName);
            if (type == null)
                return;
            foreach (string method in methods)
                Patch(harmony, AccessTools.Method(type, method), transpiler);
        }

        private static void PatchGrabToSell(Harmony harmony)
        {
            Type hudPatch = AccessTools.TypeByName("GrabToSell.HUDPatch");
            if (hudPatch == null)
                return;
            // The transpiler is attached only when the found Postfix is static, has no parameters
            // and returns void, so it runs on a method of the expected shape.
            MethodInfo postfix = AccessTools.DeclaredMethod(hudPatch, "Postfix", Type.EmptyTypes);
            if (postfix == null || !postfix.IsStatic || postfix.ReturnType != typeof(void))
                return;
            harmony.Patch(postfix, transpiler: new HarmonyMethod(
                typeof(ScrapDisplayPlugin), nameof(AllowGrabToSellAtGaletry)));
        }

        // Looks for the exact sequence of loading SelectableLevel.sceneName, loading the
        // "CompanyBuilding" string and calling string inequality. If it appears once, the call
        // operand is swapped for IsOutsideGrabToSellLocation, which takes the same two strings and
        // returns bool, so the evaluation stack is unchanged. With zero matches, or a second
        // match, the instructions are returned unchanged.
        private static IEnumerable<CodeInstruction> AllowGrabToSellAtGaletry(
            IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> codes = instructions.ToList();
            FieldInfo sceneName = AccessTools.Field(typeof(SelectableLevel), nameof(SelectableLevel.sceneName));
            MethodInfo textNotEqual = AccessTools.Method(typeof(string), "op_Inequality",
                new[] { typeof(string), typeof(string) });
            int conditionIndex = -1;
            // The loop starts at 2 so that i - 2 and i - 1 are always valid indexes.
            for (int i = 2; i < codes.Count; i++)
            {
                if (codes[i - 2].opcode != OpCodes.Ldfld || !object.Equals(codes[i - 2].operand, sceneName) ||
                    codes[i - 1].opcode != OpCodes.Ldstr || !object.Equals(codes[i - 1].operand, "CompanyBuilding") ||
                    codes[i].opcode != OpCodes.Call || !object.Equals(codes[i].operand, textNotEqual))
                    continue;
                if (conditionIndex >= 0)
                    return codes;
                conditionIndex = i;
            }
            if (conditionIndex >= 0)
                codes[conditionIndex].operand = AccessTools.Method(typeof(ScrapDisplayPlugin),
                    nameof(IsOutsideGrabToSellLocation));
            return codes;
        }

        // True only when the scene is neither the company scene nor "MusemaScene". A level named
        // "MusemaScene" gives false, so it takes the same branch as the company building in the
        // patched check.
        private static bool IsOutsideGrabToSellLocation(string sceneName, string companyScene)
        {
            return sceneName != companyScene && sceneName != "MusemaScene";
        }

        // Needs the type to exist and derive from GrabbableObject, and otherwise leaves everything
        // alone. The logger and three HUDManager field handles are stored in statics for the
        // hooks. DeclaredMethod finds only methods declared on the type itself, not inherited
        // ones, and each method is patched only when its exact signature is found.
        private void PatchUsualScrapDefibrillator(Harmony harmony)
        {
            Type type = AccessTools.TypeByName("UsualScrap.Behaviors.DefibrillatorScript");
            if (type == null || !typeof(GrabbableObject).IsAssignableFrom(type))
                return;
            defibrillatorLog = Logger;
            defibrillatorSpectateBoxes = AccessTools.Field(typeof(HUDManager), "spectatingPlayerBoxes");
            defibrillatorSpectateOffset = AccessTools.Field(typeof(HUDManager), "yOffsetAmount");
            defibrillatorSpectateCount = AccessTools.Field(typeof(HUDManager), "boxesAdded");
            MethodInfo useItem = AccessTools.DeclaredMethod(type, "ItemActivate",
                new Type[] { typeof(bool), typeof(bool) });
            // ItemActivate is patched only when the type also has fields named useLimit and
            // ReadyingDefib. AccessTools.Field looks through base types as well.
            if (useItem != null && AccessTools.Field(type, "useLimit") != null &&
                AccessTools.Field(type, "ReadyingDefib") != null)
                harmony.Patch(useItem, postfix: UsualScrapDefibrillatorHook(nameof(TraceDefibrillatorInput)));
            MethodInfo charge = AccessTools.DeclaredMethod(type, "ChargeBatteries", Type.EmptyTypes);
            if (charge != null)
                harmony.Patch(charge, postfix: UsualScrapDefibrillatorHook(nameof(TraceDefibrillatorCharge)));
            MethodInfo findBody = AccessTools.DeclaredMethod(type, "FindBody", Type.EmptyTypes);
            // FindBody gets a prefix and a transpiler in one Patch call, so both are applied
            // together to the same original.
            if (findBody != null)
                harmony.Patch(findBody, prefix: UsualScrapDefibrillatorHook(nameof(BeforeDefibrillatorBodySearch)),
                    transpiler: UsualScrapDefibrillatorHook(nameof(TraceDefibrillatorBodySearch)));

            MethodInfo revive = AccessTools.DeclaredMethod(type, "RevivePlayer",
                new Type[] { typeof(int), typeof(Vector3) });
            // RevivePlayer(int, Vector3) is wrapped with a prefix and a postfix, which run just
            // before and just after the original body.
            if (revive != null)
                harmony.Patch(revive,
                    prefix: UsualScrapDefibrillatorHook(nameof(BeforeUsualScrapRevive)),
                    postfix: UsualScrapDefibrillatorHook(nameof(AfterUsualScrapRevive)));
        }

        // Builds a HarmonyMethod for a method of this class by name. Callers use nameof, so a
        // renamed hook causes a compile error instead of a failed lookup at run time.
        private static HarmonyMethod UsualScrapDefibrillatorHook(string name)
        {
            return new HarmonyMethod(typeof(ScrapDisplayPlugin), name);
        }
    }
}
