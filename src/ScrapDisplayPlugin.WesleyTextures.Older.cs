/*
 * Translates text and textures from another mod's interior objects, its story-log placement tool
 * and generated dungeons into Korean, by patching methods found through reflection.
 * PatchWesleySceneUi attaches Harmony postfixes and transpilers only to methods that resolve, so
 * absent optional mods are skipped quietly. Label text is swapped through exact-match lookup
 * tables, using the HUD header font, while materials go through shared material-translation
 * helpers and an embedded registry. The registry is read once, during static initialisation, so a
 * malformed resource stops the whole class from initialising.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace IXRARO
{
    // Dependencies without flags are hard requirements, so BepInEx will not load the plugin unless
    // they are present. Soft dependencies only make those plugins load first when they are
    // installed. The incompatibility entry stops this plugin from loading alongside that GUID.
    [BepInPlugin("dravatia.ixraro", "IXRARO", "1.1.3")]
    [BepInDependency("dravatia.lckp", "1.0.1")]
    [BepInDependency("SoftDiamond.BrutalCompanyMinusExtraReborn",BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("imabatby.lethallevelloader")]
    [BepInDependency("MagicWesley.WesleysInteriorTools",BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("Yorimor.CustomStoryLogs",BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("baconterminal",BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("TestAccount666.ShipWindows",BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("mrov.TerminalUtils",BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("ShaosilGaming.GeneralImprovements",BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.example.Advancedfeatures",BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("coderCleric.Poltergeist",BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("LethalHUD",BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("giosuel.Imperium",BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.malco.lethalcompany.moreshipupgrades",BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("LethalSnapReborn",BepInDependency.DependencyFlags.SoftDependency)]
    [BepInIncompatibility("wesley.korean.scrapdisplay")]
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        static MethodInfo subtitleCutsceneInstance;
        static MethodInfo subtitleCutsceneCamera;
        static MethodInfo subtitleCutscenePlaying;
        FieldInfo cassetteScreenPlayer;
        static FieldInfo brutalHudKeyLetter;
        GameObject subtitleCanvas;
        GameObject subtitlePanel;
        TMPro.TextMeshProUGUI subtitleLabel;
        string videoSubtitleStatus;
        bool videoSubtitleHudTickStarted;
        float nextRouteSourceScan;
        static bool baconTerminalInstalled;
        static Func<bool> baconModernPages;
        static Dictionary<string, string> baconTerminalText;
        static Regex baconTerminalPhrases;
        static readonly Regex BaconTextRuns;
        static readonly Dictionary<string, string> BaconSettingValues;
        static Type shipMedStationType;
        static Type shipWindowShutterType;
        static GameNetcodeStuff.PlayerControllerB imperiumHiddenCursorOwner;
        static FieldInfo fancyWeatherMonitorTexts;
        static FieldInfo terminalStoreEntryItem;
        static FieldInfo terminalShopRegistrations;
        static FieldInfo terminalShopItem;
        static FieldInfo terminalShopWasRemoved;
        // ThreadStatic gives each thread its own copy of this counter, and each copy starts at
        // zero.
        [ThreadStatic]
        static int lguTerminalRenderDepth;
        static readonly Regex LguLayoutTags;
        static readonly Regex LguMenuColumns;
        static readonly Regex LguHelpHeading;
        static readonly Dictionary<string, string> LethalSnapControlText;
        static readonly Dictionary<string, string> RecipeNames;
        static readonly Dictionary<string, string> CraftingText;
        static readonly Dictionary<string, string> RouteDiscoveryText;
        static readonly Dictionary<string, string> DistressSignalText;
        static readonly Dictionary<string, string> OldredScreenText;
        static readonly Dictionary<string, string> BerunahCutsceneText;
        static ScrapDisplayPlugin instance;
        static readonly Dictionary<string, string> SimulationDungeonNames;
        static readonly Regex SimulationDestination;
        static readonly Regex SimulationStructure;
        static readonly Dictionary<string, string> WesleyTerminalLines;
        static readonly Regex TerminalLine;
        static readonly Dictionary<string, string> WesleyStoryLogTitles;
        static readonly Regex InteractionKeySuffix;
        static readonly Regex InteractionProgressSuffix;
        static readonly Regex NumberedInteraction;
        static readonly Dictionary<string, string> WesleyScanLabels;
        static readonly Dictionary<string, string> ScanEntityAliases;
        static readonly Dictionary<string, string> WesleySceneLabels;
        static readonly Dictionary<string, string> PlacementLabels;
        const string PlacementOffMoonText = "위성에 착륙하지 않았습니다!";
        // Keys use ordinal comparison, so they must match the interaction body exactly, in case
        // and spacing, once the key and progress suffixes are stripped.
        static readonly Dictionary<string, string> WesleyInteractionNames = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["FACILITATE"] = "주입소 연구 시작", ["TOGGLE_DISPOSAL"] = "역결합기 처분 모드 전환",
            ["TOGGLE_REANIMATOR"] = "재활성기 설정 모드 전환", ["TOGGLE_RELOCATOR"] = "역재배치기 배치 모드 전환",
            ["AUTOPSY"] = "부검대 열기", ["WORKING_ON_SAMPLE"] = "부검 진행", ["SEARCH_BODY"] = "시신 수색",
            ["START_TRIAL"] = "시험 진행", ["BIOCHEMICAL_TIER_1"] = "1단계 생화학적 재구성 추출",
            ["BIOCHEMICAL_TIER_2"] = "2단계 생화학적 재구성 추출", ["BIOCHEMICAL_TIER_3"] = "3단계 생화학적 재구성 추출",
            ["BODY_TIER_1"] = "1단계 신체 재구성 추출", ["BODY_TIER_2"] = "2단계 신체 재구성 추출",
            ["BODY_TIER_3"] = "3단계 신체 재구성 추출", ["COGNITIVE_TIER_1"] = "1단계 인지적 재구성 추출",
            ["COGNITIVE_TIER_2"] = "2단계 인지적 재구성 추출", ["COGNITIVE_TIER_3"] = "3단계 인지적 재구성 추출",
            ["DELETE_GHOST"] = "인격 교육 파괴", ["INITIALIZE_RECONSTRUCTION"] = "재구성 초기화",
            ["PLACE_DEVICE"] = "장치 배치", ["INSERT_DEVICE"] = "기계에 장치 주입", ["REMOVE_DEVICE"] = "기계에서 장치 제거",
            ["RETURN_ITEM"] = "아이템 반환", ["INITIALIZE_LACK"] = "포착 해제 초기화", ["CLEAR_LACK_TARGET"] = "포착 목표 제거",
            ["SET_LACK_PRIORITY"] = "포착 우선 설정", ["TOGGLE_LACK_PRIORITY"] = "포착 설정 전환",
            ["SCAN_TARGET"] = "섹터 정보 가져오기", ["START_LEVEL"] = "레벨 시작", ["CONNECT_DOOR"] = "관문 연결",
            ["INITIALIZE_DISPOSAL"] = "후송 시작", ["INITIALIZE_STOCKPILE"] = "비축 시작", ["INITIALIZE_RESOURCE"] = "자원 취합 시작",
            ["OPEN_CABINET"] = "진열장 열기", ["CLOSE_CABINET"] = "진열장 닫기", ["INITIALIZE_TEAM"] = "팀 작업 시작",
            ["STOP_CURRENT"] = "현재 작업 중지", ["SET_INTERVAL"] = "생성 주기 설정", ["INCREASE_QUANTITY"] = "생산량 +5",
            ["DECREASE_QUANTITY"] = "생산량 -5", ["STORE_ITEM"] = "아이템 보관", ["SYNTHESIZE_SEQUENCE"] = "생체 조작",
            ["ENCODE_SEQUENCE"] = "생체 조작 저장", ["EXTRACT_SEQUENCE"] = "생체 조작 추출", ["INJECT_SEQUENCE"] = "생체 조작 주입",
            ["DELETE_SEQUENCE"] = "생체 조작 삭제", ["MOVE_SEQUENCE"] = "생체 조작 이동", ["SYNTHESIZE_BIU"] = "PAYROLL 생산",
            ["DROP_CIK"] = "CIK 투하", ["INITIALIZE_COLLECTION"] = "수거 시작",
            ["START_SPORE"] = "포자 흡수 시작", ["PLACE_ILR"] = "ILR 배치", ["ACTIVATE_ILR"] = "ILR 활성화",
            ["REMOVE_ILR"] = "ILR 제거", ["PLACE_CESSATION"] = "중지 공급 배치", ["ACTIVATE_CESSATION"] = "중지 공급 활성화",
            ["PLACE_MIGRATION_PACKAGE"] = "마이그레이션 패키지 배치", ["PLACE_INTERCEPT_PACKAGE"] = "요격 패키지 배치",
            ["SET_INTERCEPT_PRIORITY"] = "요격 우선 설정", ["NAVIGATE_BRIDGE"] = "입구 검문소 브릿지 이동",
            ["NAVIGATE_DUNGEONS"] = "키네틱 선제공격 캠페인 시뮬레이션 서버 연결",
            ["NAVIGATE_ISOLATION_CHAMBER"] = "자율 기반 품질 관리 섹터 이동",
            ["NAVIGATE_NEUROLOGICAL_SCAN"] = "고위험도 조건 신경학적 처리 미해독: 256.74.27-H",
            ["NAVIGATE_CONFERENCE"] = "전략적 안와 반응 조작 프로그램 회의", ["NAVIGATE_ACTIVATION_POWER"] = "활성화 전력 설정 호스트",
            ["NAVIGATE_ANTIMATTER"] = "야간 중화 운송 선단 입구 격벽",
            ["NAVIGATE_SECTOR_IDX_13"] = "physical hazard 22: Search and Secure", ["NAVIGATE_BALCONY_ESCARPMENT"] = "소개: 감옥 지형 X-3251B",
            ["NAVIGATE_SECTOR_IDX_15"] = "감염 탐지 전략 - Version 1.2 - krill",
            ["NAVIGATE_SECTOR_IDX_16"] = "physical hazard 28: Sewer Maintenance",
            ["NAVIGATE_SECTOR_IDX_18"] = "physical hazard 34: Liquid Toxins",
            ["NAVIGATE_SECTOR_IDX_19"] = "physical hazard 38: Spy Network",
            ["NAVIGATE_PABS"] = "목표 프로세스가 선택 메카시스를 처리하는 방식을 시뮬레이션",
            ["NAVIGATE_EXT_OUTERPOST"] = "SELF EVAC",
        };
        // Borrows the planet info header's font so swapped labels can draw Korean glyphs. Returns
        // null before the HUD exists or when the header is missing, and callers must accept a null
        // font.
        static TMPro.TMP_FontAsset GetWesleyHudFont()
        {
            var hud = HUDManager.Instance;
            return hud == null || hud.planetInfoHeaderText == null ? null : hud.planetInfoHeaderText.font;
        }

        // Splits the prompt into body, progress suffix and key suffix, translates only the body,
        // then adds both suffixes back in their original order.
        static string TranslateWesleyInteraction(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // Everything from the key-suffix match onward is cut away. Only the matched text
            // itself is added back at the end.
            var keyMatch = InteractionKeySuffix.Match(text);
            string body = (keyMatch.Success ? text.Substring(0, keyMatch.Index) : text).Trim();
            var progressMatch = InteractionProgressSuffix.Match(body);
            var progress = progressMatch.Success ? progressMatch.Value : "";
            if (progressMatch.Success)
                body = body.Substring(0, progressMatch.Index);
            string translated;
            // A body missing from the table is tried against the numbered pattern. The action word
            // decides the form: "insert" and "floor" have their own templates, and any other
            // action is treated as a wave start.
            if (!WesleyInteractionNames.TryGetValue(body, out translated))
            {
                var numbered = NumberedInteraction.Match(body);
                // Returns the untouched original string, with its suffixes, rather than a partly
                // rebuilt one.
                if (!numbered.Success) return text;
                var number = numbered.Groups["number"].Value;
                switch (numbered.Groups["action"].Value.ToLowerInvariant())
                {
                    case "insert": translated = number + " 입력"; break;
                    case "floor": translated = number + "층"; break;
                    default: translated = "웨이브 " + number + " 시작"; break;
                }
            }
            // For example, a table hit T with progress suffix P and key suffix K returns T + P +
            // K. An empty progress string adds nothing.
            return translated + progress + (keyMatch.Success ? keyMatch.Value : "");
        }

        // Corpse names keep the player name after the prefix, compared without regard to case, so
        // "Body of Sam" becomes the Korean corpse label followed by "Sam". Otherwise the code
        // tries an alias table on the trimmed name, then a lore entry's Title, and finally returns
        // the name unchanged.
        static string TranslateScanEntityName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return name;
            if (name.StartsWith("Body of ", StringComparison.OrdinalIgnoreCase))
                return "시신: " + name.Substring("Body of ".Length);
            string translated;
            if (ScanEntityAliases.TryGetValue(name.Trim(), out translated)) return translated;
            var entry = FindLoreEntry(null, name);
            return entry == null ? name : entry.Title;
        }

        // The general label table is checked first for every scan node. The danger tag,
        // unknown-entity text and cause-of-death handling apply only when isEnemy is true.
        static string TranslateWesleyScanDetail(string detail, bool isEnemy)
        {
            if (string.IsNullOrEmpty(detail))
                return detail;
            string translated;
            if (WesleyScanLabels.TryGetValue(detail.Trim(), out translated))
                return translated;
            if (!isEnemy)
                return detail;
            if (string.Equals(detail.Trim(), "[DANGER]", StringComparison.OrdinalIgnoreCase)) return "[위험]";
            if (string.Equals(detail.Trim(), "Unknown Entity", StringComparison.OrdinalIgnoreCase)) return "정체불명의 개체";
            // The prefix test runs on the untrimmed detail, unlike the equality checks above.
            // Everything after the colon, including any leading space, is passed to the
            // death-reason translator.
            if (detail.StartsWith("Cause of death:", StringComparison.OrdinalIgnoreCase))
                return "사망 원인:" + TranslateDeathReason(detail.Substring("Cause of death:".Length));
            return detail;
        }

        // Each target is resolved by type and method name and patched only when found, so a
        // missing mod or a renamed method skips that one patch and the rest still apply.
        void PatchWesleySceneUi(Harmony harmony)
        {
            var floorPostProcessing = AccessTools.Method(typeof(RoundManager), nameof(RoundManager.GeneratedFloorPostProcessing));
            if (floorPostProcessing != null)
                harmony.Patch(floorPostProcessing, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateDungeonDisplays)));
            var autopsyType = AccessTools.TypeByName("WesleysInteriorTools.Features.AutopsyObjective");
            var autopsySetup = autopsyType == null ? null : AccessTools.Method(autopsyType, "SetupAutopsyValuesClientRpc");
            // The autopsy setup gets two patches: a transpiler that reroutes its texture
            // assignments, and a postfix that translates the name labels after they are filled.
            if (autopsySetup != null)
                harmony.Patch(autopsySetup, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateAutopsyNames)),
                    transpiler: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(AutopsyTextureTranspiler)));
            var autopsyHintType = AccessTools.TypeByName("WesleysInteriorTools.Features.AutopsyHint");
            var autopsyHint = autopsyHintType == null ? null : AccessTools.Method(autopsyHintType, "SetText", new[] { typeof(string) });
            if (autopsyHint != null)
                harmony.Patch(autopsyHint, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateAutopsyHint)));
            var placementType = AccessTools.TypeByName("CustomStoryLogs.Tools.LogPlacementTool");
            var placementCanvas = placementType == null ? null : AccessTools.Method(placementType, "ActivateTool");
            if (placementCanvas != null)
                harmony.Patch(placementCanvas, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslatePlacementCanvas)));
            var placementUiType = AccessTools.TypeByName("CustomStoryLogs.Tools.LogPlacementUI");
            // The placement UI's Update is handed to the class's Patch helper together with the
            // transpiler that wraps its status text.
            if (placementUiType != null)
                Patch(harmony, AccessTools.Method(placementUiType, "Update"), nameof(PlacementStatusTranspiler));
        }

        // Harmony fills the triple-underscore parameters from the tool's private canvas and
        // isToolActive fields. Nothing happens while the tool is inactive or has no canvas.
        static void TranslatePlacementCanvas(Transform ___canvas, bool ___isToolActive)
        {
            if (!___isToolActive || ___canvas == null) { return; }
            var font = GetWesleyHudFont();
            // The search includes inactive children, so labels on hidden panels are translated
            // before they are first shown.
            foreach (var label in ___canvas.GetComponentsInChildren<TMP_Text>(true))
            {
                string translation;
                if (label.text != null && PlacementLabels.TryGetValue(label.text.Trim(), out translation)) { SetWesleySceneText(label, translation, font); }
            }
            // Label swaps still run with a null font, but input fields are only re-fonted when
            // there is a replacement to give them.
            if (font == null) return;
            foreach (var input in ___canvas.GetComponentsInChildren<TMP_InputField>(true))
            {
                var text = input.textComponent;
                // HasCharacter searches fallback fonts and does not add the glyph. An input keeps
                // its font when it or a fallback already covers this Korean character.
                if (text != null && (text.font == null || !text.font.HasCharacter('위', true, false))) text.font = font;
            }
        }

        // Puts a call to TranslatePlacementStatus just before each TMP_Text.SetText(string) call,
        // so the string on the stack is replaced by its translation. The IL stays valid only if
        // that method takes one string and returns one.
        static IEnumerable<CodeInstruction> PlacementStatusTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            var setText = AccessTools.Method(typeof(TMP_Text), "SetText", new[] { typeof(string) });
            var translate = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslatePlacementStatus));
            foreach (var instruction in instructions)
            {
                if (setText != null && instruction.Calls(setText))
                    yield return new CodeInstruction(OpCodes.Call, translate);
                yield return instruction;
            }
        }

        // Runs after the floor finishes generating. It sweeps every text object and every loaded
        // material, inactive and asset-only ones included, then handles the dungeon's own
        // renderers.
        static void TranslateDungeonDisplays(RoundManager __instance)
        {
            foreach (var label in FindObjectsOfType<TMP_Text>(true)) { TranslateWesleySceneLabel(label); }
            foreach (var material in Resources.FindObjectsOfTypeAll<Material>()) { TranslateLocalizedMaterial(material, ""); }
            var root = __instance.dungeonGenerator == null ? null : __instance.dungeonGenerator.Root;
            if (root == null) return;
            // Renderers share materials, and shared materials are edited in place, so the set
            // makes sure each one goes through the texture translator only once per floor.
            var translatedMaterials = new HashSet<Material>();
            foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
                foreach (var material in renderer.sharedMaterials)
                    if (material != null && translatedMaterials.Add(material)) TranslateWesleyTextureMaterial(material, true);
        }

        // Swaps each Material.SetTexture(string, Texture) instance call for a static call with the
        // same stack shape: material, property name, then texture.
        static IEnumerable<CodeInstruction> AutopsyTextureTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            var target = AccessTools.Method(typeof(Material), "SetTexture", new[] { typeof(string), typeof(Texture) });
            var replacement = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(SetAutopsyTexture));
            foreach (var instruction in instructions)
                yield return instruction.Calls(target) ? new CodeInstruction(OpCodes.Call, replacement) : instruction;
        }

        // Only Texture2D objects whose names start with "Autopsy" are candidates. A texture named
        // "AutopsyChart" would be looked up as "RubberRooms.AutopsyChart.png". When loading fails,
        // the original texture is assigned, so the setup behaves as it did before the patch.
        static void SetAutopsyTexture(Material material, string property, Texture texture)
        {
            var original = texture as Texture2D;
            Texture2D korean;
            if (original != null && original.name.StartsWith("Autopsy", StringComparison.Ordinal) &&
                TryLoadTranslatedTexture(original, "RubberRooms." + original.name + ".png", out korean))
                texture = korean;
            material.SetTexture(property, texture);
        }

        // Harmony injects both private label lists. A null list is skipped, and each label goes
        // through the exact-match scene label table.
        static void TranslateAutopsyNames(List<TMP_Text> ___NameTexts, List<TMP_Text> ___MorgueNameTexts)
        {
            if (___NameTexts != null) foreach (var label in ___NameTexts) TranslateWesleySceneLabel(label);
            if (___MorgueNameTexts != null) foreach (var label in ___MorgueNameTexts) TranslateWesleySceneLabel(label);
        }

        static void TranslateAutopsyHint(TMP_Text ___text) { TranslateWesleySceneLabel(___text); }

        // Only text that matches a table key exactly once trimmed is replaced. Null labels, empty
        // text and unknown text are left as they are.
        static void TranslateWesleySceneLabel(TMP_Text label)
        {
            string translation;
            if (label == null || string.IsNullOrEmpty(label.text) ||
                !WesleySceneLabels.TryGetValue(label.text.Trim(), out translation))
                return;
            SetWesleySceneText(label, translation, GetWesleyHudFont());
        }

        // Holds one row of the embedded texture registry: the path, texture name, positive pixel
        // size, and whether the row is scoped to the toy store or is global.
        sealed class TextureRegistration
        {
            public string Path, Texture;
            public int Width, Height;
            public bool ToyStore;
        }

        // Initialised when the class is first used. Any exception from ReadTextureRegistry becomes
        // a TypeInitializationException, and the class then stays unusable.
        static readonly Dictionary<string, TextureRegistration> WesleyTextureMaterials = ReadTextureRegistry();
        static readonly Dictionary<string, Texture2D> TranslatedTextures = new Dictionary<string, Texture2D>(StringComparer.Ordinal);

        static Dictionary<string, TextureRegistration> ReadTextureRegistry()
        {
            var result = new Dictionary<string, TextureRegistration>(StringComparer.Ordinal);
            // A missing resource gives a null stream, and the StreamReader constructor then
            // throws.
            using (var stream = typeof(ScrapDisplayPlugin).Assembly.GetManifestResourceStream("WesleyTextureMaterials.tsv"))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only truly empty lines and lines starting with '#' are skipped. A line
                    // holding only spaces fails validation below.
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    var fields = line.Split(new[] { '\t' });
                    int width, height;
                    // Each line needs exactly six tab-separated fields: key, path, texture, width,
                    // height and scope. For example, "Mat\tp\tTex\t512\t256\tglobal" yields Width
                    // 512, Height 256 and ToyStore false. Any other shape, a non-positive size or
                    // an unknown scope throws.
                    if (fields.Length != 6 || !int.TryParse(fields[3], out width) ||
                        !int.TryParse(fields[4], out height) || width <= 0 || height <= 0 ||
                        (fields[5] != "global" && fields[5] != "toystore"))
                        throw new InvalidDataException("Invalid texture registration: " + line);
                    // Add throws on a repeated key, so every material key may appear only once in
                    // the resource.
                    result.Add(fields[0], new TextureRegistration { Path = fields[1], Texture = fields[2],
                        Width = width, Height = height, ToyStore = fields[5] == "toystore" });
                }
            }
            return result;
        }

        // Has the shape of a Harmony patch on a grabbable item: the patched instance's whole
        // object hierarchy goes through the crafting-board translator.
        static void TranslateSpawnedItemLabels(GrabbableObject __instance)
        {
            if (__instance != null)
                TranslateCraftingBoards(__instance.gameObject);
        }

        // Walks every renderer under root, inactive ones included, and passes each shared material
        // to the localized-material translator. Unlike the dungeon sweep, a material shared by
        // several renderers is passed once per use.
        static void TranslateCraftingBoards(GameObject root)
        {
            if (root == null)
                return;
            foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
                foreach (var material in renderer.sharedMaterials)
                    TranslateLocalizedMaterial(material, "");
        }
    }
}
