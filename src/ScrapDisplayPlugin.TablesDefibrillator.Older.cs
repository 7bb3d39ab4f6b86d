/*
 * Holds English-to-Korean lookup tables and pattern matchers for interface text from the game and
 * several optional mods, plus the Harmony routines that hook that text. Each patch routine
 * resolves its target type or method by name with AccessTools and attaches a postfix or transpiler
 * only when the lookup succeeds, so absent mods are skipped. Postfixes read private fields through
 * Harmony's triple-underscore parameters, swap matching labels for table entries and lend them the
 * HUD header font. A transpiler redirects one GrabToSell scene check. Logging hooks trace a
 * revival item through a logger that PatchUsualScrapDefibrillator stores, so that method has to
 * run before they fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using GameNetcodeStuff;
using Unity.Netcode;
using LethalLevelLoader;
using OpCodes = System.Reflection.Emit.OpCodes;

namespace IXRARO
{
    // Soft dependencies only make BepInEx load this plugin after those mods when they are
    // installed. LethalLevelLoader is required, and so is dravatia.lckp at version 1.0.12 or newer.
    // BepInEx refuses to load this plugin alongside wesley.korean.scrapdisplay.
    [BepInDependency("LethalHUD", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("imabatby.lethallevelloader", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("nexor.GrabToSell", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("Emil.UsualScrap", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("dravatia.gicamerafix", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("me.swipez.melonloader.morecompany", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("MagicWesley.WesleysInteriorTools", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("Yorimor.CustomStoryLogs", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("baconrpg", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("TestAccount666.ShipWindows", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("mrov.TerminalUtils", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("ShaosilGaming.GeneralImprovements", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.example.Advancedfeatures", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("coderCleric.Poltergeist", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInIncompatibility("wesley.korean.scrapdisplay")]
    [BepInDependency("giosuel.Imperium", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.malco.lethalcompany.moreshipupgrades", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("LethalSnapReborn", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("SoftDiamond.BrutalCompanyMinusExtraReborn", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("dravatia.lckp", "1.0.12")]
    [BepInPlugin("dravatia.ixraro", "IXRARO", "1.3.9")]
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        private const string PlacementOffMoonText = "위성에 착륙하지 않았습니다!";

        // Keys are whole interaction phrases, left after TranslateWesleyInteraction strips any key
        // hint and progress suffix. Lookup ignores case, so "open door" and "OPEN DOOR" both give
        // 문 열기. Only full phrases match, so "LOCK" never catches "UNLOCK".
        private static readonly Dictionary<string, string> WesleyInteractionNames =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "READY TO START", "시작 준비" },
                { "READY UP", "준비" },
                { "START GAME", "게임 시작" },
                { "OPEN DOOR", "문 열기" },
                { "CLOSE DOOR", "문 닫기" },
                { "TURN ON", "켜기" },
                { "TURN OFF", "끄기" },
                { "UNLOCK", "잠금 해제" },
                { "LOCK", "잠그기" },
                { "START", "시작" },
                { "STOP", "중지" },
                { "ACTIVATE", "작동" },
                { "READ", "읽기" },
                { "LOGIN", "로그인" },
                { "LOGOUT", "로그아웃" },
                { "LOG OUT", "로그 아웃" },
                { "ELEVATOR CONTROLS", "승강기 조작" },
                { "PRODUCTION TERMINAL", "생산 단말기" },
                { "WEAPONS RACK", "무기 보관대" },
                { "SHIP CLEANING TOOLS", "선내 청소 도구" },
                { "MAINTENANCE CALL", "정비 요청" },
                { "TOMB VAULT", "묘실 금고" },
                { "ENEMY VENT", "괴물 환기구" },
                { "ENEMY VENT CONTROL", "괴물 환기구 제어" },
                { "NEW CREW", "새 승무원" },
                { "OPEN CLOSET", "옷장 열기" },
                { "CLOSE CLOSET", "옷장 닫기" },
                { "Swap Top Hat", "장식품 교체 (1/2)" },
                { "Swap Adorn", "장식품 교체 (2/2)" },
                { "CLOSE BRIDGE FOR", "간이 다리 닫기" },
                { "HIDE", "숨기" }
            };

        // Matches one trailing bracketed or parenthesized group together with its leading spaces,
        // such as " [E]" in "OPEN DOOR [E]" or " (45%)" in "START (45%)". The match keeps the
        // spaces so they are restored on output.
        private static readonly Regex InteractionKeySuffix =
            new Regex(@"\s*(?:\[[^\]]+\]|\([^)]+\))\s*$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // Matches a trailing percentage such as " (50%)". It is only tried after the key hint has
        // been removed, so "READ (50%) [E]" yields both suffixes.
        private static readonly Regex InteractionProgressSuffix =
            new Regex(@"\s*\(\d+%\)\s*$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // Matches generated phrases such as "Wave 3 Insert", ignoring case, and captures the
        // number and one of three action words.
        private static readonly Regex NumberedInteraction =
            new Regex(@"^Wave\s+(?<number>\d+)\s+(?<action>Start|Insert|Floor)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // Scan subtext translated for any scanned object. TranslateWesleyScanDetail checks this
        // table before its enemy-only cases, so these two exact cause-of-death lines win over the
        // generic prefix handling.
        private static readonly Dictionary<string, string> WesleyScanLabels =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "On Fire!", "화재 발생!" },
                { "Locked", "잠김" },
                { "Unlocked", "잠금 해제됨" },
                { "Added back by Admin", "관리자에 의해 복구됨" },
                { "Found Dead", "사망한 채 발견됨" },
                { "Starving", "굶주림" },
                { "Cause of death: Strangulation", "사망 원인: 교살" },
                { "Cause of death: Decapitation", "사망 원인: 참수" },
                { "Cause of death: Coercion", "사망 원인: 강제" },
                { "Bees of Frendui", "프렌두이의 벌" },
                { "Destructive > Tasty > Careful", "파괴적 > 맛있음 > 조심" },
                { "2 Hands, 30 Lbs", "양손, 13.6kg" },
                { "Power Generator", "발전기" },
                { "Very Likely", "매우 높음" },
                { "Likely", "높음" },
                { "Maybe", "보통" },
                { "Scary Sound", "위험한 소리" },
                { "Hides in closet", "옷장에 숨는 습성" },
                { "Bee Swarm", "벌 떼" }
            };

        // Checked before the lore lookup in TranslateScanEntityName, on the trimmed name, ignoring
        // case.
        private static readonly Dictionary<string, string> ScanEntityAliases =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "ManEater", "식인꽃" },
                { "Searcher", "수색자" },
                { "RadMech", "레드매치" },
                { "Blarg", "블라르그" }
            };

        // Whole-label matches for scene text. Labels are trimmed before lookup, so copies padded
        // with spaces still match.
        private static readonly Dictionary<string, string> WesleySceneLabels =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Dungeon Instructions", "던전 안내" },
                { "Objective Completed!", "임무 완료!" },
                { "Remaining Labs:", "남은 실험로:" },
                { "Activation Verified", "작동 확인됨" },
                { "Defective", "불량" },
                { "Finalize Analysis", "분석 완료" },
                { "Time Remaining:", "남은 시간:" },
                { "In Progress...", "진행 중..." },
                { "Monitor Short", "모니터 단락" },
                { "Serious", "심각" }
            };

        // Labels on the log placement tool canvas, which TranslatePlacementCanvas matches whole
        // after trimming.
        private static readonly Dictionary<string, string> PlacementLabels =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Place Mode: Clear Preview (Moon ref)", "배치 모드: 위성 기준 미리보기 해제" },
                { "Place Mode: Manual Preview (Moon ref)", "배치 모드: 위성 기준 수동 미리보기" },
                { "Place Mode: Auto-Snap Preview (Ship floor)", "배치 모드: 우주선 바닥 자동 맞춤 미리보기" },
                { "Spawning: Auto-Snap (Ship floor)", "생성 위치: 우주선 바닥 자동 맞춤" },
                { "Spawning: Manual (Moon ref)", "생성 위치: 위성 기준 수동" },
                { "Greenlit spawn", "설치 가능" },
                { "Blocked spawn", "설치 불가" },
                { "Drag-to-rotate: ON", "드래그 회전: 켜짐" },
                { "Drag-to-rotate: OFF", "드래그 회전: 꺼짐" },
                { "Click sound: ON", "클릭 소리: 켜짐" },
                { "Click sound: OFF", "클릭 소리: 꺼짐" },
                { "Adjust position", "위치 조정" },
                { "Confirm spawn", "생성 확인" },
                { "Cancel placement", "배치 취소" },
                { "Position Increment", "위치 조정 단위" },
                { "Rotation Increment", "회전 조정 단위" },
                { "Rotate", "회전" }
            };

        // Reflected static field whose current value PrepareFancyWeatherArt compares by reference.
        // While this handle is null, no list is treated as the weather monitor.
        private static FieldInfo fancyWeatherMonitorTexts;
        // Captured from the plugin's Logger in PatchUsualScrapDefibrillator so the static
        // defibrillator hooks can write to it. It stays null until that method gets past its type
        // checks.
        private static BepInEx.Logging.ManualLogSource defibrillatorLog;
        // Reflected HUDManager fields for the spectator box list, its vertical offset and the box
        // count, resolved together when the defibrillator hooks are installed.
        private static FieldInfo defibrillatorSpectateBoxes;
        private static FieldInfo defibrillatorSpectateOffset;
        private static FieldInfo defibrillatorSpectateCount;

        // Finds letter-only tokens between percent signs, such as %NAME%, or the literal [CD].
        // Matching is case-sensitive.
        private static readonly Regex BaconRpgPlaceholder =
            new Regex(@"%[A-Za-z]+%|\[CD\]", RegexOptions.Compiled);

        // Matches the whole two-line ghost tip, e.g. "[Interact] Boo! Scare X\n5s until you can
        // scare.", and captures the target and the cooldown seconds. \z forbids any trailing
        // newline or text.
        private static readonly Regex GhostInteractionTip =
            new Regex(@"^\[Interact\]\s*Boo!\s*Scare\s+(?<target>.+)\n(?<cooldown>\d+)s until you can scare\.\z", RegexOptions.Compiled);

        // Matches a lone timer such as "[Locked for: 12s]" and captures 12.
        private static readonly Regex GhostLockTimer =
            new Regex(@"^\[Locked for: (?<seconds>\d+)s\]$", RegexOptions.Compiled);

        private static FieldInfo terminalStoreEntryItem;
        private static FieldInfo terminalShopRegistrations;
        private static FieldInfo terminalShopItem;
        private static FieldInfo terminalShopWasRemoved;

        // ThreadStatic gives each thread its own counter, which starts at zero on every thread, so
        // a nesting count kept on one thread is never seen by another.
        [ThreadStatic]
        private static int lguTerminalRenderDepth;

        // Matches opening and closing line-height and mspace tags with or without a value, e.g.
        // "<mspace=0.54em>" and "</mspace>". These are the same tags PrepareFancyWeatherArt wraps
        // around weather art.
        private static readonly Regex LguLayoutTags =
            new Regex(@"</?(?:line-height|mspace)(?:=[^>]+)?>", RegexOptions.Compiled);

        // Splits a line like "  * Disc: 25% off" into prefix "  * ", percent 25 and suffix "off",
        // so the label can be replaced while the number and spacing stay.
        private static readonly Regex LguDiscountLabel =
            new Regex(@"^(?<prefix>\s*\*\s*)Disc:\s*(?<percent>\d+)\s*%\s*(?<suffix>.*)$", RegexOptions.Compiled);

        // Matches a menu row whose category is either a starred name or an upper-case name ending
        // in a colon. It must be followed by at least two spaces, a quantity and a signed price in
        // parentheses. For example, "SPEED:  2 (+100 credits)" gives quantity 2 and price +100.
        // The .+ needs at least one character after the number, so a bare "(+100)" does not match.
        private static readonly Regex LguMenuColumns =
            new Regex(@"^(?<category>\s*(?:\*\s*[^:\n]+:|[A-Z0-9][A-Z0-9 /&'-]+:))\s{2,}(?<quantity>\d+)\s+\((?<price>[+-]\d+).+\)$", RegexOptions.Compiled);

        // Matches a line holding only a starred upper-case heading such as "* SPEED:". Surrounding
        // spaces are kept in their own groups.
        private static readonly Regex LguHelpHeading =
            new Regex(@"^(?<leading>\s*)(?<name>\*\s*[A-Z0-9 /&'-]+:)(?<trailing>\s*)$", RegexOptions.Compiled);

        // Keys are exact-case. The {0} and {1} holes stay in the Korean values so formatted
        // arguments land in the translated sentence.
        private static readonly Dictionary<string, string> LethalSnapControlText =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { "You can't combine two mouths.", "두 개의 입을 합칠 수는 없습니다." },
                { "This mouth can't accept food right now.", "이 입은 지금 음식을 받을 수 없습니다." },
                { "Nothing disappeared. Try again.", "사라진 물건이 없습니다. 다시 시도하세요." },
                { "No direct route from {0} to {1}.", "{0}에서 {1}까지 직접 경로가 없습니다." }
            };

        private static FieldInfo brutalHudKeyLetter;
        private static FieldInfo brutalHudPanelText;
        private static Type shipMedStationType;
        private static Type shipWindowShutterType;

        // Keyed by log identifier rather than by English text. Values carry TextMeshPro bold tags
        // and line breaks.
        private static readonly Dictionary<string, string> StoryLogBodies =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { "ArchaeologyTheory1", "<b>고고학 '이론' 1호</b>\n이 도면은 약 1만 5천 년 전 계기판 앞에 걸터앉아 설정 사항을 조작하던 짐승들의 정신나간 생각을 담고 있습니다.\n나는 그들의 모습이 아래와 같았다고 생각합니다."},
                { "ArchaeologyTheory2", "<b>고고학 '이론' 2호</b>\n고대 작성자들은 이 도면이 중요하다고 생각했습니다. 시각적으로든 상징적으로든 말이죠. 컴퓨터 설정을 결정하는 모습만이 아니라 그것이 모든 것을 위태롭게 할 수 있다는 묵직한 깨달음과 함께요.\n나는 그들이 그 느낌을 다음과 같이 나타냈다고 생각합니다."},
            };

        private static FieldInfo storyBodyGuid;
        private static FieldInfo storyBodyName;
        private static FieldInfo storyBodyText;
        private static FieldInfo storyBodyRegistry;

        
        private static PlayerControllerB imperiumHiddenCursorOwner;

        // Recipe names are matched ignoring case, so "Security Recorder" also hits "security
        // recorder".
        private static readonly Dictionary<string, string> RecipeNames =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Lucky", "행운" },
                { "LuckyPainting", "행운의 그림" },
                { "gc_MaskDecoy1", "MKII" },
                { "Baseball bat: PipeMk2", "야구 방망이: PipeMk2" },
                { "Gripped Knife", "손잡이 칼" },
                { "Baton", "경찰봉" },
                { "Wifi transmitter", "무선 신호 송신기" },
                { "Hallucinator", "착각기" },
                { "Dastardly Mask", "악당 마스크" },
                { "security recorder", "보안 기록기" },
                { "Lantern Key", "등불 열쇠" },
                { "Cool Cowboy Hat", "멋진 카우보이 모자" },
                { "Forever Lantern", "영원한 등불" },
                { "Gas Inhaler", "가스 흡입기" },
                { "Backup Lever", "예비 레버" },
                { "F. weird wires", "이상한 전선" },
                { "Comedy/Tragedy", "희극/비극" },
                { "Inverse Teleporter", "역 순간이동기" },
                { "Tragedy", "비극의 가면" },
                { "Comedy", "희극의 가면" },
                { "Ember Vessel", "불씨 그릇" },
                { "Shrouding", "베일" },
                { "Sprinting Vitamins", "달리기 비타민" },
                { "Shocking System", "충격 시스템" }
            };

        // Exact-case crafting prompts, matched exactly as written. {0} survives in the values for
        // the item name.
        private static readonly Dictionary<string, string> CraftingText =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { "Select recipe", "레시피 선택" },
                { "No crate present", "용기가 없습니다" },
                { "Specifc crate required", "특정 용기가 필요합니다" },
                { "Not enough space in crate.", "용기 공간이 부족합니다." },
                { "Not enough {0}!", "{0}이(가) 부족합니다!" },
                { "Craft {0}!", "{0} 제작!" }
            };

        // Keys are exact-case. The last key includes its trailing newline, so it only matches text
        // that carries that newline.
        private static readonly Dictionary<string, string> RouteDiscoveryText =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { "Enemy Infestation Revealed", "적 서식 정보가 공개되었습니다" },
                { "Enemy Spawn Rates Revealed", "적 출현 확률이 공개되었습니다" },
                { "Potential Objective Scrap Revealed", "임무 회수품 후보가 공개되었습니다" },
                { "Spawn rates revealed", "출현 확률 공개" },
                { "Entity spawn rates:\n", "개체 출현 확률:\n" }
            };

        // Exact-case fragments whose trailing spaces, as in "Item pricing is ", are part of the
        // key.
        private static readonly Dictionary<string, string> DistressSignalText =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { "distress signal", "조난 신호" },
                { "Sommelier", "솜멜리에" },
                { "sorry", "죄송합니다" },
                { "They are sick", "이 사람은 아파요" },
                { "Item pricing is ", "물건 가격에 " },
                { "based on their health.", "건강 상태가 반영됩니다." }
            };

        // Exact-case screen strings. The connecting-message keys end in three periods, while their
        // values use the single ellipsis character.
        private static readonly Dictionary<string, string> OldredScreenText =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { "ONLINE", "온라인" },
                { "OFFLINE", "오프라인" },
                { "UNSAFE", "위험" },
                { "WARNING", "경고" },
                { "ENTITIES DETECTED", "개체 감지" },
                { "No current threats!", "위협 없음" },
                { "Local Entity Threat Level", "지역 개체 위협 수준" },
                { "FIRE REPORTED", "화재 보고" },
                { "Daily Objectives Complete!", "일일 임무가 완료되었습니다!" },
                { "Oldred Systems", "올드레드 시스템" },
                { "TIP OF THE DAY", "오늘의 팁" },
                { "SPECIAL TIP OF THE DAY", "특별 오늘의 팁" },
                { "New Tip: Check local entity threat level in the terminal!", "새 팁: 단말기에서 지역 개체 위협 수준을 확인하세요!" },
                { "New Tip: Use # for faster startup time!", "새 팁: 빠른 시작을 위해 #를 사용하세요!" },
                { "CONNECT TO PLANET SCANNER", "행성 스캐너에 연결" },
                { "CONNECT TO FANCY WEATHER", "화려한 기상 시스템에 연결" },
                { "CONNECTED TO DDO SYSTEM", "DDO 시스템에 연결됨" },
                { "Connecting to planet scanner...", "행성 스캐너에 연결 중…" },
                { "Connecting to fancy weather...", "화려한 기상 시스템에 연결 중…" },
                { "Connecting to daily objectives...", "일일 임무에 연결 중…" },
                { "Connected!", "연결됨" },
                { "Planet Scanner Connected!", "행성 스캐너에 연결되었습니다!" },
                { "Fancy Weather Connected!", "화려한 기상 시스템에 연결되었습니다!" },
                { "Daily Objectives Connected!", "일일 임무에 연결되었습니다!" },
                { "Failed to connect to planet scanner.", "행성 스캐너 연결에 실패했습니다." },
                { "Failed to connect to fancy weather.", "화려한 기상 시스템 연결에 실패했습니다." },
                { "Failed to connect to daily objectives.", "일일 임무 연결에 실패했습니다." }
            };

        // Keys end with the single ellipsis character, so text written with three periods does not
        // match.
        private static readonly Dictionary<string, string> BerunahCutsceneText =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { "They call my name…", "그들이 제 이름을 부릅니다…" },
                { "They call to me from below.", "그들이 저 아래에서 저를 부릅니다." },
                { "Maybe they need my help…", "아마도 그들이 제 도움을 필요로 하는 것 같아요…" },
                { "Berunah follows.\n", "베루나가 따라갑니다.\n" }
            };

        private static ScrapDisplayPlugin instance;

        private static readonly Dictionary<string, string> SimulationDungeonNames;
        private static readonly Regex SimulationDestination;
        private static readonly Regex SimulationStructure;
        private static readonly Dictionary<string, string> WesleyTerminalLines;
        private static readonly Regex TerminalLine;
        private static readonly Dictionary<string, string> WesleyStoryLogTitles;

        // Strips a trailing key hint, then a progress suffix, looks up the bare phrase, and
        // reattaches both suffixes in their original order. Unknown phrases come back unchanged,
        // suffixes included.
        private static string TranslateWesleyInteraction(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;

            // The key hint is stripped first because its pattern also accepts a parenthesized
            // group. For "START (45%)", " (45%)" is taken here as the key match, and the progress
            // pattern then finds nothing.
            var keyMatch = InteractionKeySuffix.Match(text);
            string phrase = (keyMatch.Success ? text.Substring(0, keyMatch.Index) : text).Trim();
            var progressMatch = InteractionProgressSuffix.Match(phrase);
            if (progressMatch.Success) phrase = phrase.Substring(0, progressMatch.Index);

            // The lookup uses the stripped phrase, e.g. "READ (50%) [E]" gives the phrase "READ".
            if (!WesleyInteractionNames.TryGetValue(phrase, out string translated))
            {
                var numbered = NumberedInteraction.Match(phrase);
                // When neither the table nor the pattern fits, the caller gets its original text
                // back, suffixes included.
                if (!numbered.Success) return text;

                string number = numbered.Groups["number"].Value;
                // Trace: "Wave 3 Insert" gives "3 입력" and "Wave 2 Floor" gives "2층". "Wave 1
                // Start" falls to the default arm and gives "웨이브 1 시작".
                translated = numbered.Groups["action"].Value.ToLowerInvariant() switch
                {
                    "insert" => number + " 입력",
                    "floor" => number + "층",
                    _ => "웨이브 " + number + " 시작"
                };
            }

            // A failed Match has an empty Value, so missing suffixes add nothing. "READ (50%) [E]"
            // becomes "읽기 (50%) [E]" with its original spacing.
            return translated + progressMatch.Value + keyMatch.Value;
        }

        // Tries three sources in order: the "Body of " prefix, the alias table, then a lore entry
        // looked up by name. The name is returned untouched when none of them applies.
        private static string TranslateScanEntityName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return name;
            // The prefix check ignores case, but the rest is copied verbatim, so "Body of X"
            // becomes "시신: X".
            if (name.StartsWith("Body of ", StringComparison.OrdinalIgnoreCase))
                return "시신: " + name.Substring("Body of ".Length);
            // The alias lookup trims the name, while FindLoreEntry below receives it untrimmed.
            if (ScanEntityAliases.TryGetValue(name.Trim(), out string alias)) return alias;

            var entry = FindLoreEntry(null, name);
            return entry == null ? name : entry.Title;
        }

        // The shared label table applies to every scanned object. The danger tag, the
        // unknown-entity line and the open-ended cause-of-death prefix are only translated when
        // isEnemy is true.
        private static string TranslateWesleyScanDetail(string detail, bool isEnemy)
        {
            if (string.IsNullOrEmpty(detail)) return detail;
            if (WesleyScanLabels.TryGetValue(detail.Trim(), out string translated)) return translated;
            if (!isEnemy) return detail;
            if (string.Equals(detail.Trim(), "[DANGER]", StringComparison.OrdinalIgnoreCase)) return "[위험]";
            if (string.Equals(detail.Trim(), "Unknown Entity", StringComparison.OrdinalIgnoreCase)) return "정체불명의 개체";
            // Keeps the text after the colon, leading space included, and passes it to
            // TranslateDeathReason. "Cause of death: X" becomes "사망 원인:" plus the translation of "
            // X". The two exact causes in WesleyScanLabels return earlier and never reach this
            // branch.
            if (detail.StartsWith("Cause of death:", StringComparison.OrdinalIgnoreCase))
                return "사망 원인:" + TranslateDeathReason(detail.Substring("Cause of death:".Length));
            return detail;
        }

        // Each target is resolved by name and patched only when found, so a missing mod or renamed
        // method skips just its own hook. The placement UI's Update goes through Patch with the
        // PlacementStatusTranspiler name instead of a postfix.
        private void PatchWesleySceneUi(Harmony harmony)
        {
            // This postfix on RoundManager's floor post-processing step rescans all text objects
            // each time that step runs.
            var generatedFloor = AccessTools.Method(typeof(RoundManager), "GeneratedFloorPostProcessing");
            if (generatedFloor != null) harmony.Patch(generatedFloor, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateDungeonDisplays)));

            var autopsy = AccessTools.TypeByName("WesleysInteriorTools.Features.AutopsyObjective");
            var setup = autopsy == null ? null : AccessTools.Method(autopsy, "SetupAutopsyValuesClientRpc");
            if (setup != null) harmony.Patch(setup, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateAutopsyNames)));

            var autopsyHint = AccessTools.TypeByName("WesleysInteriorTools.Features.AutopsyHint");
            // Only the SetText overload that takes a single string is hooked.
            var showHint = autopsyHint == null ? null : AccessTools.Method(autopsyHint, "SetText", new[] { typeof(string) });
            if (showHint != null) harmony.Patch(showHint, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateAutopsyHint)));

            var placementTool = AccessTools.TypeByName("CustomStoryLogs.Tools.LogPlacementTool");
            var activate = placementTool == null ? null : AccessTools.Method(placementTool, "ActivateTool");
            if (activate != null) harmony.Patch(activate, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslatePlacementCanvas)));

            var placementUi = AccessTools.TypeByName("CustomStoryLogs.Tools.LogPlacementUI");
            if (placementUi != null)
                Patch(harmony, AccessTools.Method(placementUi, "Update"), "PlacementStatusTranspiler");
        }

        // Harmony fills ___canvas and ___isToolActive from the tool's private fields of those
        // names. Nothing happens while the tool is inactive.
        private static void TranslatePlacementCanvas(Transform ___canvas, bool ___isToolActive)
        {
            if (!___isToolActive || ___canvas == null) return;

            var font = GetWesleyHudFont();
            // The true argument includes inactive children, so hidden panels are translated before
            // they are shown.
            foreach (var label in ___canvas.GetComponentsInChildren<TMP_Text>(true))
                if (label.text != null && PlacementLabels.TryGetValue(label.text.Trim(), out string translated))
                    SetWesleySceneText(label, translated, font);

            // Without a HUD font there is nothing to lend the input fields, so they keep their
            // own.
            if (font == null) return;
            foreach (var field in ___canvas.GetComponentsInChildren<TMP_InputField>(true))
            {
                var text = field.textComponent;
                // Replaces the font only when it is missing, or when it lacks the Hangul glyph 위
                // even after its fallbacks are searched. Fields that already render Korean keep
                // their font.
                if (text != null && (text.font == null || !text.font.HasCharacter('위', true))) text.font = font;
            }
        }

        private static void TranslateDungeonDisplays(RoundManager __instance)
        {
            // The true argument also returns inactive objects, so every loaded text object is
            // checked, not just the visible ones.
            foreach (var text in UnityEngine.Object.FindObjectsOfType<TMP_Text>(true))
                TranslateWesleySceneLabel(text);
        }

        // Both lists come from the autopsy objective's private fields. Either may be null, and a
        // null list is skipped.
        private static void TranslateAutopsyNames(
            List<TMP_Text> ___NameTexts,
            List<TMP_Text> ___MorgueNameTexts)
        {
            if (___NameTexts != null)
                foreach (var label in ___NameTexts) TranslateWesleySceneLabel(label);
            if (___MorgueNameTexts != null)
                foreach (var label in ___MorgueNameTexts) TranslateWesleySceneLabel(label);
        }

        private static void TranslateAutopsyHint(TMP_Text ___text) => TranslateWesleySceneLabel(___text);

        // Does nothing for a null label, empty text, or text with no exact trimmed entry in
        // WesleySceneLabels.
        private static void TranslateWesleySceneLabel(TMP_Text label)
        {
            if (label == null || string.IsNullOrEmpty(label.text) ||
                !WesleySceneLabels.TryGetValue(label.text.Trim(), out string translated)) return;
            SetWesleySceneText(label, translated, GetWesleyHudFont());
        }

        // Borrows the font of the HUD's planet info header. Returns null while the HUD or that
        // label does not exist; TranslatePlacementCanvas tests for this, and the scene-label path
        // passes it on as is.
        private static TMP_FontAsset GetWesleyHudFont()
        {
            var hud = HUDManager.Instance;
            return hud == null || hud.planetInfoHeaderText == null ? null : hud.planetInfoHeaderText.font;
        }

        // Acts only on the one list object held in fancyWeatherMonitorTexts, compared by
        // reference. Any other list, or an unresolved field, returns false and leaves the text
        // untouched. On a match it wraps the text in monospace and line-height tags and returns
        // true.
        private static bool PrepareFancyWeatherArt(List<TextMeshProUGUI> labels, ref string text)
        {
            if (fancyWeatherMonitorTexts == null || !ReferenceEquals(fancyWeatherMonitorTexts.GetValue(null), labels))
                return false;

            
            foreach (var label in labels)
                if (label != null)
                {
                    // Rich text must be on, or the mspace and line-height tags would print as
                    // literal text. Turning off wrapping and auto-sizing keeps long art lines on
                    // one row at a fixed size.
                    label.richText = true;
                    label.enableWordWrapping = false;
                    label.enableAutoSizing = false;
                }

            // The 0.54em monospace gives every character the same advance, so columns of art line
            // up. The closing tags are nested in reverse order of the opening ones.
            text = "<mspace=0.54em><line-height=1.09em>" + text + "</line-height></mspace>";
            return true;
        }

        // Patches the HUDs of several mods in a fixed sequence. It ends with ButteryFixes' penalty
        // postfix, which is handed to the named transpiler.
        private void PatchModHud(Harmony harmony)
        {
            PatchPoltergeistHud(harmony);
            PatchLethalHud(harmony);
            PatchGeneralImprovementsHud(harmony);
            PatchAdvancedFeaturesHud(harmony);
            PatchShipInteractionUi(harmony);
            PatchHungToDryHud(harmony);
            PatchModHudMethods(
                harmony,
                "ButteryFixesPenaltyTranspiler",
                "ButteryFixes.Patches.General.HUDManagerPatches",
                "HUDManager_Post_ApplyPenalty");
        }

        // Resolves typeName once, then hands every listed method name, together with the
        // transpiler name, to Patch. An unknown type patches nothing.
        private void PatchModHudMethods(Harmony harmony, string transpiler, string typeName, params string[] methods)
        {
            var type = AccessTools.TypeByName(typeName);
            if (type == null) return;
            foreach (string method in methods)
                Patch(harmony, AccessTools.Method(type, method), transpiler);
        }

        // Requires a declared, static, parameterless void Postfix on GrabToSell.HUDPatch before
        // attaching the transpiler. Any other signature leaves the mod alone.
        private static void PatchGrabToSell(Harmony harmony)
        {
            var type = AccessTools.TypeByName("GrabToSell.HUDPatch");
            if (type == null) return;

            var method = AccessTools.DeclaredMethod(type, "Postfix", Type.EmptyTypes);
            if (method == null || !method.IsStatic || method.ReturnType != typeof(void)) return;

            // GrabToSell only refreshed its hint after entering CompanyBuilding.
            harmony.Patch(
                method,
                transpiler: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(AllowGrabToSellAtGaletry)));
        }

        // Looks for the sequence: load the sceneName field, load "CompanyBuilding", call string
        // inequality. It then swaps that call for IsOutsideGrabToSellLocation. The replacement
        // takes the same two strings and returns bool, so the stack stays balanced and the branch
        // after it is untouched.
        private static IEnumerable<CodeInstruction> AllowGrabToSellAtGaletry(IEnumerable<CodeInstruction> instructions)
        {
            var code = instructions.ToList();
            var sceneName = AccessTools.Field(typeof(SelectableLevel), "sceneName");
            var changed = AccessTools.Method(typeof(string), "op_Inequality", new[] { typeof(string), typeof(string) });
            int comparison = -1;

            // Starts at 2 so the two preceding instructions can be inspected.
            for (int i = 2; i < code.Count; i++)
            {
                if (code[i - 2].opcode != OpCodes.Ldfld || !Equals(code[i - 2].operand, sceneName) ||
                    code[i - 1].opcode != OpCodes.Ldstr || !Equals(code[i - 1].operand, "CompanyBuilding") ||
                    code[i].opcode != OpCodes.Call || !Equals(code[i].operand, changed)) continue;

                // There must be exactly one target. Never guess if Harmony sees another shape.
                if (comparison >= 0) return code;
                // Records the index of the call, which is the last of the three instructions.
                comparison = i;
            }

            // With no match the method stays as it was. With one match only the operand changes,
            // so labels and the instruction count stay the same.
            if (comparison >= 0)
                code[comparison].operand = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(IsOutsideGrabToSellLocation));

            return code;
        }

        // For example, scene "MusemaScene" with "CompanyBuilding" gives false here, where the
        // original inequality gave true, so that scene is treated like the company scene.
        private static bool IsOutsideGrabToSellLocation(string sceneName, string companyScene)
        {
            return sceneName != companyScene && sceneName != "MusemaScene";
        }

        // Installs logging hooks on the UsualScrap defibrillator. It stops unless the type exists
        // and derives from GrabbableObject, because every hook takes the instance as
        // GrabbableObject.
        private void PatchUsualScrapDefibrillator(Harmony harmony)
        {
            var defibType = AccessTools.TypeByName("UsualScrap.Behaviors.DefibrillatorScript");
            if (defibType == null || !typeof(GrabbableObject).IsAssignableFrom(defibType)) return;

            // Set before any patch is applied, so the hooks never run with a null logger.
            defibrillatorLog = Logger;
            defibrillatorSpectateBoxes = AccessTools.Field(typeof(HUDManager), "spectatingPlayerBoxes");
            defibrillatorSpectateOffset = AccessTools.Field(typeof(HUDManager), "yOffsetAmount");
            defibrillatorSpectateCount = AccessTools.Field(typeof(HUDManager), "boxesAdded");

            var activate = AccessTools.DeclaredMethod(defibType, "ItemActivate", new[] { typeof(bool), typeof(bool) });
            // Harmony throws when a ___ parameter names a field that does not exist. The input
            // hook is therefore attached only when both fields it reads are present.
            if (activate != null && AccessTools.Field(defibType, "useLimit") != null &&
                AccessTools.Field(defibType, "ReadyingDefib") != null)
            {
                harmony.Patch(activate, postfix: UsualScrapDefibrillatorHook(nameof(TraceDefibrillatorInput)));
            }

            var charge = AccessTools.DeclaredMethod(defibType, "ChargeBatteries", Type.EmptyTypes);
            if (charge != null)
                harmony.Patch(charge, postfix: UsualScrapDefibrillatorHook(nameof(TraceDefibrillatorCharge)));

            var findBody = AccessTools.DeclaredMethod(defibType, "FindBody", Type.EmptyTypes);
            if (findBody != null)
            {
                // TraceDefibrillatorBodySearch is passed as this target's transpiler, alongside
                // the logging prefix.
                harmony.Patch(
                    findBody,
                    prefix: UsualScrapDefibrillatorHook(nameof(BeforeDefibrillatorBodySearch)),
                    transpiler: UsualScrapDefibrillatorHook(nameof(TraceDefibrillatorBodySearch)));
            }

            var revive = AccessTools.DeclaredMethod(
                defibType,
                "RevivePlayer",
                new[] { typeof(int), typeof(Vector3) });
            if (revive != null)
            {
                // Harmony carries the __state value set by the prefix into the postfix of the same
                // patch.
                harmony.Patch(
                    revive,
                    prefix: UsualScrapDefibrillatorHook(nameof(BeforeUsualScrapRevive)),
                    postfix: UsualScrapDefibrillatorHook(nameof(AfterUsualScrapRevive)));
            }
        }

        private static HarmonyMethod UsualScrapDefibrillatorHook(string name)
        {
            return new HarmonyMethod(typeof(ScrapDisplayPlugin), name);
        }

        // __1 is the second argument of ItemActivate and is logged as press when true and release
        // when false. ___useLimit and ___ReadyingDefib are read from the item's fields.
        private static void TraceDefibrillatorInput(
            GrabbableObject __instance,
            bool __1,
            int ___useLimit,
            bool ___ReadyingDefib)
        {
            if (!__instance.IsOwner) return;
            defibrillatorLog.LogInfo(
                $"[UsualScrap Defib] {(__1 ? "press" : "release")} battery={DescribeDefibrillatorBattery(__instance)}, uses={___useLimit}, readying={___ReadyingDefib}");
        }

        // Logs after every ChargeBatteries call, with no owner check, unlike the input hook.
        private static void TraceDefibrillatorCharge(GrabbableObject __instance)
        {
            defibrillatorLog.LogInfo(
                $"[UsualScrap Defib] charge sync battery={DescribeDefibrillatorBattery(__instance)}");
        }

        // Formats charge with the P1 specifier, so 0.5 shows as 50.0 with the culture's percent
        // sign, followed by the empty flag. With no battery the result is "none".
        private static string DescribeDefibrillatorBattery(GrabbableObject defibrillator)
        {
            var battery = defibrillator.insertedBattery;
            return battery == null ? "none" : $"{battery.charge:P1}, empty={battery.empty}";
        }

        private static void TraceDefibrillatorReviveRequest()
        {
            defibrillatorLog.LogInfo("[UsualScrap Defib] sending revive request");
        }

        private static void BeforeDefibrillatorBodySearch(GrabbableObject __instance)
        {
            defibrillatorLog.LogInfo(
                $"[UsualScrap Defib] body search started, battery={DescribeDefibrillatorBattery(__instance)}");
        }

        // Takes the same inputs and gives the same result as hit.TryGetComponent<DeadBodyInfo>(out
        // body), and adds a log line for each body found. A miss is returned without logging.
        private static bool TraceDefibrillatorCandidate(Transform hit, out DeadBodyInfo body)
        {
            bool found = hit.TryGetComponent<DeadBodyInfo>(out body);
            if (found)
            {
                // The dead and heldObject flags fall back to false when the slot has no player, so
                // an out-of-range id still produces a log line.
                var player = UsualScrapRevivePlayer(body.playerObjectId);
                defibrillatorLog.LogInfo(
                    $"[UsualScrap Defib] candidate slot={body.playerObjectId}, dead={player != null && player.isPlayerDead}, " +
                    $"heldObject={player != null && player.currentlyHeldObject != null}, " +
                    $"detachedHead={body.detachedHead || body.detachedHeadObject != null}");
            }
            return found;
        }

        // Returns null when StartOfRound or its player array is missing, or when the index is
        // outside 0 to Length - 1, e.g. -1 or Length itself.
        private static PlayerControllerB UsualScrapRevivePlayer(int index)
        {
            var round = StartOfRound.Instance;
            var players = round == null ? null : round.allPlayerScripts;
            return players == null || index < 0 || index >= players.Length ? null : players[index];
        }

        // __0 is the player slot. __state keeps the player only if that player was dead on entry,
        // so the postfix receives null for a living or unknown slot.
        private static void BeforeUsualScrapRevive(int __0, out PlayerControllerB __state)
        {
            var player = UsualScrapRevivePlayer(__0);
            __state = player != null && player.isPlayerDead ? player : null;
            defibrillatorLog.LogInfo(
                $"[UsualScrap Defib] revive received slot={__0}, wasDead={__state != null}");
        }
    }
}
