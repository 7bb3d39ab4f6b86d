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
        // Keys are compared with the default case-sensitive comparer. TranslateHeldItemControlText
        // looks them up only after it strips a trailing bracketed key, so a key must equal the
        // text in front of something like " [E]". The translated value then gets that original
        // suffix appended.
        private static readonly Dictionary<string, string> HeldItemControlText = new Dictionary<string, string>
        {
            { "Press sync to start song", "싱크 버튼으로 곡 시작" },
            { "Use a Defibrillator on a dead body to charge the battery", "죽은 몸체에 제세동기를 사용해 배터리 충전" },
            { "Press E to revive a dead body", "[E] 죽은 몸체 소생" },
            { "Press E to revive a player.", "[E] 실내 위치로 플레이어 소생" },
            { "Press E to throw out the remaining gumballs", "[E] 남은 껌 사탕 수거" },
            { "Press sync to advance music", "싱크 버튼으로 다음 곡 시작" },
            { "Press E to drop signed autograph.", "[E] 서명한 사인 내려놓기" },
            { "Press E to drop mash potatoes with meat powder inside", "[E] 고기 가루가 든 으깬 감자 내려놓기" },
            { "Press E to drop mashed potatoes", "[E] 으깬 감자 내려놓기" },
            { "Press E to drop New Styled Hitler Staff head", "[E] 새로 만든 히틀러 지팡이 머리 내려놓기" },
        };
        // Acts as a case-sensitive gate: a held-item tip whose action is in this set is handed to
        // TranslateWesleyInteraction. The interaction name table itself ignores case and also
        // holds "Play", which is not in this set, so a held-item tip "Play [E]" passes through
        // untouched.
        private static readonly HashSet<string> WesleyHeldItemControls = new HashSet<string>
        {
            "Place/Grab", "Use", "Interact", "Manage", "Hold", "Pick Up", "Insert Flag", "Eject", "Reserve",
            "Roll", "Pluck", "Extinguish", "Load", "Fire", "Wind", "Stop Transmit", "Passcode", "Set Speed",
            "Craft", "Finish", "Run Sim", "Reload Map", "Restart Sim", "Place Gift", "Open Gate",
            "Print Range Order", "Print Combined Order", "Print Target Order", "Start", "Flip Coin",
            "Print ID", "Throw", "Spray", "Check Camera", "Overclock AI", "Terminate AI", "Show Key Code",
            "Talk", "Grab Smart Dedo", "Turn On/Off", "Pick Up Bone", "Pick Up Bottle", "Turn Off/On",
            "Draw Card", "Reroll Cards", "Request Cards", "Scan Fish", "Start Song"
        };
        // Anchored at both ends and applied to trimmed text, so only a tip made of exactly this
        // label and a digit run matches, e.g. "Remaining Uses: 3" gives count "3".
        private static readonly Regex HeldItemRemainingUses =
            new Regex(@"^Remaining Uses:\s*(?<count>\d+)$", RegexOptions.CultureInvariant);
        // Same shape as the remaining-uses pattern: "Throw out stored gumballs: 12" gives stock
        // "12", and any other text around it makes the match fail.
        private static readonly Regex HeldItemStoredGumballs =
            new Regex(@"^Throw out stored gumballs:\s*(?<stock>\d+)$", RegexOptions.CultureInvariant);
        // Case-insensitive, so "use" and "USE" both give "사용". Keys are bare action names with no
        // key or progress suffix, because TranslateWesleyInteraction strips both before the
        // lookup.
        private static readonly Dictionary<string, string> WesleyInteractionNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Place/Grab", "배치/잡기" }, { "Use", "사용" }, { "Interact", "상호작용" },
            { "Manage", "관리" }, { "Hold", "계속 누르기" }, { "Pick Up", "집기" },
            { "Insert Flag", "깃발 삽입" }, { "Eject", "배출" }, { "Reserve", "예약" },
            { "Roll", "굴리기" }, { "Pluck", "뽑기" }, { "Extinguish", "진압" },
            { "Load", "주입" }, { "Fire", "발사" }, { "Wind", "감기" },
            { "Stop Transmit", "송출 중지" }, { "Passcode", "암호 입력" }, { "Set Speed", "속도 설정" },
            { "Craft", "제작" }, { "Finish", "마무리" }, { "Run Sim", "시뮬레이션 실행" },
            { "Reload Map", "지도 새로고침" }, { "Restart Sim", "시뮬레이션 재시작" }, { "Place Gift", "선물 배치" },
            { "Open Gate", "문 열기" }, { "Print Range Order", "작전거리 주문서 인쇄" },
            { "Print Combined Order", "통합 주문서 인쇄" }, { "Print Target Order", "타겟 주문서 인쇄" },
            { "Start", "시작" }, { "Flip Coin", "동전 던지기" }, { "Print ID", "ID 인쇄" },
            { "Throw", "던지기" }, { "Spray", "분사" }, { "Check Camera", "카메라 확인" },
            { "Overclock AI", "AI 과클록" }, { "Terminate AI", "AI 종료" }, { "Show Key Code", "주키 표시" },
            { "Talk", "대화" }, { "Grab Smart Dedo", "스마트 데도 잡기" }, { "Turn On/Off", "켜기/끄기" },
            { "Pick Up Bone", "뼈 집기" }, { "Pick Up Bottle", "병 집기" }, { "Turn Off/On", "끄기/켜기" },
            { "Draw Card", "카드 뽑기" }, { "Reroll Cards", "카드 다시 뽑기" }, { "Request Cards", "카드 요청" },
            { "Scan Fish", "물고기 스캔" }, { "Start Song", "곡 시작" }, { "Play", "곡 시작" }
        };
        // Matches whitespace and then one or two uppercase letters or digits in brackets at the
        // very end. "Use [E]" matches " [E]" and "Fire [R2]" matches " [R2]", while "[LMB]" or
        // "[e]" do not match.
        private static readonly Regex InteractionKeySuffix =
            new Regex(@"\s+\[[A-Z0-9]{1,2}\]\s*$", RegexOptions.CultureInvariant);
        // Takes a trailing parenthesised note in ASCII or full-width brackets, e.g. "Craft (2/3)"
        // gives progress "2/3". The leading whitespace is part of the match, so cutting at the
        // match index leaves no trailing space on the action.
        private static readonly Regex InteractionProgressSuffix =
            new Regex(@"\s+[（(](?<progress>[^)）]*)[)）]\s*$", RegexOptions.CultureInvariant);
        // Case-sensitive and anchored, so only "Insert", "Floor" or "Wave" followed by one number
        // matches. "Floor 3" gives action "Floor" and number "3".
        private static readonly Regex NumberedInteraction =
            new Regex(@"^(?<action>Insert|Floor|Wave)\s+(?<number>\d+)$", RegexOptions.CultureInvariant);
        // Looked up with the trimmed whole detail line, so only lines that are just the label,
        // such as "Weight:", are replaced. A line that holds a label and a value stays unchanged.
        private static readonly Dictionary<string, string> WesleyScanLabels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Value:", "가치:" }, { "Weight:", "무게:" }, { "Kill count:", "살해 기록:" },
            { "Kill range:", "처치 범위:" }, { "Rarity:", "희귀도:" }, { "Danger level:", "위험 단계:" },
            { "Traits:", "특성:" }, { "Contains:", "내용물:" }, { "Tier:", "열람 단계:" }
        };
        // Checked before the lore-entry search in TranslateScanEntityName, so these names win over
        // any lore title with the same text.
        private static readonly Dictionary<string, string> ScanEntityAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Boombox", "소형 휴대용 스피커" }, { "Stun Grenade", "섬광 수류탄" },
            { "Key", "열쇠" }, { "Maneater", "식인개체" }, { "Flower Man", "화살령" },
            { "Red's Amazing Cardboard Box", "레드의 놀라운 종이상자" }, { "Wick's Pyramid Head", "위크의 피라미드 헤드" },
            { "Baracuda's Cardboard Box", "바라쿠다의 종이상자" }, { "Concert Completion Bell", "콘서트 완료 종" }
        };
        // Each key must equal the whole trimmed text of a label, ignoring case, because
        // TranslateWesleySceneLabel compares against the full label and never searches for
        // substrings.
        private static readonly Dictionary<string, string> WesleySceneLabels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "RUIN CORE ACTIVATED", "루인 코어 활성화" },
            { "SOMETHING IS REBUILDING THE ORIGINAL RUIN CORES AT THE OBSERVATORY. THE ORIGINAL SIGNAL INITIALIZED THE RUIN CORE THAT STARTED A REACTION. THE LEVELS OF RADIATION DANGER THAT THIS SIGNAL BROKE ARE FIXED.",
              "관측소의 원래 루인 코어가 다시 만들어지고 있습니다. 원래 신호가 코어를 활성화해 연쇄 반응을 시작했습니다. 이 신호가 깨뜨린 방사능 위험은 해결되었습니다." },
            { "MONITORING_CALIBRATION - MISSION 000_003", "모니터링 조정 - 임무 000_003" },
            { "WELCOME TO TRI-COALITION \"INSANITY CORPS\" COMMUNITY CENTER. WE THANK YOU FOR COMPLETING THE TUTORIAL AND WOULD LIKE TO CONGRATULATE AGENTS ON CHOOSING A CAREER IN WHICH THEY CAN BE BETTER THAN THEIR CO-WORKERS",
              "삼자 연합 '전투 정신 회복단' 커뮤니티 센터에 오신 것을 환영합니다. 튜토리얼을 완료한 여러분께 감사드리며, 동료보다 나은 사람이 될 수 있는 직업을 선택한 것을 축하드립니다." },
            { "WEATHER SYNCHRONISER ACTIVATED", "날씨 동기화기 활성화" },
            { "MONITORING_CALIBRATION - MISSION 000_005", "모니터링 조정 - 임무 000_005" },
            { "WE ADVISE THE WIRED TO STILL YOUR MOVEMENT. YOUR EQUIPMENT HAS RESOLVED THE SCANNING FREQUENCY PROPERLY, AND THE RETRIEVAL SHIP WILL BE ARRIVING SOON. \"SMALL BLIP\" HAS BEEN CONFIRMED DESTROYED.",
              "제한종들은 움직임을 멈추라고 권고합니다. 장비가 스캔 주파수를 정상적으로 해석했고, 회수 우주선이 곧 도착할 것입니다. '작은 신호'는 파괴된 것으로 확인되었습니다." },
            { "retrievingContract...retrieved", "계약서를 복구하는 중...복구 완료" },
            { "MONITORING_CALIBRATION - MISSION 000_004", "모니터링 조정 - 임무 000_004" },
            { "UNAUTHORIZED VIOLENCE DETECTED", "무단 폭력 감지됨" },
            { "SCAN TIME NOT ON RECORD!!! GOT TOO GREEDY TOO QUICK?? MINIMUM SCAN TIME MUST BE 2.2s - TRIED TO SCAN THE HUMAN BODY", "스캔 시간 기록 없음!!! 너무 성급했나?? 최소 스캔 시간은 2.2초여야 합니다 - 인간의 몸체를 스캔하려 했습니다" },
            { "ULTRAVIOLET - MISSION V-4", "초자외선 - 임무 V-4" },
            { "MONITORING_CALIBRATION - MISSION 000_010", "모니터링 조정 - 임무 000_010" },
            { "THANK YOU FOR YOUR SERVICE. THE MONSTER YOU HAVE DESTROYED WAS BOTH VICIOUS AND DANGEROUS, YOUR VALOR AND BRAVERY WE WILL REMEMBER IN YOUR STORY. A CEREMONIAL SCRAP HAS BEEN LEFT FOR TAKING THE \"ARROWHEAD\" - IT WILL BE RECYCLED OR REPAIRED FOR YOU.",
              "복무에 감사드립니다. 여러분이 파괴한 화살령은 매우 교활하고 위험한 존재였으며, 여러분의 용맹과 용감함을 이 야기 속에 기록하겠습니다. '화살촉'을 회수했으므로 의례용 스크랩이 남았습니다 - 재활용 또는 수리가 진행됩니다." },
            { "DISTRESS ON HOAX ORION", "호악스 오리온 조난 신호" },
            { "MONITORING_CALIBRATION - MISSION 000_008", "모니터링 조정 - 임무 000_008" },
            { "YOU HAVE BEEN DEMOTED BY THE TERMINAL SYSTEMS FOR YOUR HIGH ERROR WITH RADIO CONTACT. WE WILL BRING YOU BACK ONLINE, SHIP RECALIBRATED FOR YOUR RETURN.",
              "통신 실패율이 높아 근무지 시스템에 의해 지위가 강등되었습니다. 여러분을 다시 온라인 상태로 돌리고, 귀환을 위해 우주선을 재교정하겠습니다." },
            { "MISSION TERMINATED AND DEMOTION NOTICE", "임무 종료 및 강등 통지" },
            { "CRYOGENIC SLEEP COMATOSE [RADIATION EVENT]", "냉동 수면 혼수 상태 [방사능 사건]" },
            { "MONITORING CALIBRATION LOG", "모니터링 조정 기록" },
            { "MONITORING_CALIBRATION - MISSION 000_009", "모니터링 조정 - 임무 000_009" },
            { "WE HAVE BEEN IN DIALOGUE WITH NEOTANI, PROVISIONAL ACCESS ADDED TO OUR DATABASE - FEEL FREE TO USE YOUR UNFORTUNATE PROMOTION CREDENTIALS TO CONSTRUCT MAPS OF DUNGEONS IN OUR CATALOG WHEN COMMUNICATING",
              "네오타니와 통신했습니다. 임시 접근 권한이 데이터베이스에 추가되었으니, 통신 시 불운한 승진 신임장으로 목록의 던전 지도를 제작해도 좋습니다." },
            { "THANK YOU FOR COMPLETING YOUR MONITORING CALIBRATION. YOUR CORPORATION WAS THANKED FOR YOUR HELP AND CAN NOW CIRCLE THE ICE SECTOR VARIANTS FOLLOWING THE FLORA CONTACTS AT THE OBSERVATORY, AS WELL AS THE CONSTRUCTION OF THE RUIN CORE. THIS DOCUMENT CANNOT BE DELETED.",
              "모니터링 조정을 완료해 주셔서 감사합니다. 귀사는 여러분의 도움에 감사드리며, 이제 관측소에서 식물군 접촉과 루인 코어 건설 이후 얼음 구역 변종을 선회할 수 있습니다. 이 문서는 삭제할 수 없습니다." },
            { "WE APOLOGIZE FOR THE RADIOACTIVE EVENT WITH THE PROTOTYPE CRYOGENIC BODIES. THE SPECIMENS HAVE BEEN WRAPPED IN A WAY WHICH IS MUTUALLY BENEFICIAL FOR BOTH PARTIES AND HAS BEEN COMPLETED TO RITUAL STANDARD.",
              "시제품 냉동보존 체품 방사능 사건에 대해 유감스럽게 생각합니다. 표본은 양측 모두에게 유익한 방식으로 포장되어 일련의 표준에 맞게 완료되었습니다." },
            { "THANK YOU FOR COMPLETING THIS MISSION AND RETRIEVING THE SAMPLES. WE HAVE STUDIED THEM, AS MENTIONED PREVIOUSLY. PLEASE FOLLOW OUR CATALOG FOR LATEST IDENTIFICATIONS, ESP ON FORECAST BASED D.A.N. CORPORATION LLC MAPS. RETRIEVAL TIME WAS FAST, CONTRACTING WILL SEND MRI CONTRACT FOR TYPES",
              "이 임무를 완료하고 표본을 회수해 주셔서 감사합니다. 앞서 언급한 대로 이들을 연구했습니다. 최신 식별 정보는 특히 예측 기반 D.A.N. 회사 유한책임회사 지도의 카탈로그를 참고해 주십시오. 회수 시간이 빨랐으니 계약 부서가 유형별 MRI 계약을 발송할 것입니다." },
            { "regarding BLOOD TYPE ANALYSIS results. REPLICATES THE RESULTS OF THE SIGNAL AND THE PARAMETERS OF THE ARTIFICIAL HUMAN BLOOD STRUCTURES WE RESEARCH WITH RUIN CORE, IT IS A PROFILING CHECK.",
              "혈액형 분석 결과와 관련하여. 신호의 결과와 루인 코어로 연구하는 인공 인간 혈액 구조의 매개변수를 재현하는 프로파일 점검입니다." },
            { "MISSION_T-1005", "임무_T-1005" }, { "CODE-3324_8033", "코드-3324_8033" },
            { "MIRTIWORTH & 219_OXYGEN INSTITUTE", "MIRTIWORTH & 219_OXYGEN 연구소" },
            { "WELCOME HUMAN MIRTIWORTH - YOU HAVE BEEN CONNECTED TO THE DISTRESS CONTRACT, AND WAS BROADCASTED BY MR.NEKOHIME. I HOPE YOU ENJOY THE STATION, WE HAVE CHANGED THE BACKGROUND FOR YOU",
              "환영합니다, 인간 미르티워스님 - 조난 계약에 연결되었으며, 네코하임 님께서 방송해 주셨습니다. 스테이션을 즐겁게 이용하시길 바랍니다. 여러분을 위해 배경을 변경했습니다." },
            { "MISSION_T-1009", "임무_T-1009" }, { "SCREENSHOT_N_337", "스크린샷_N_337" },
            { "INSIDE THE COVERT FACILITY - HOAX [ORION]", "은밀한 시설 내부 - 호악스 [오리온]" },
            { "MISSION_T-3816", "임무_T-3816" },
            { "THE INTERGRAY BEACON IS RESONATING AT DIFFERENT FREQUENCIES AROUND SPACE. THESE FOUR OBJECTS ARE THE COORDINATES OF THE CONTAGIOUSLY INDENTED MIDDLE OF THESE BEACONS, PLEASE FIND THEM (THIS IS NOT REQUIRED)",
              "인터그레이 비컨이 우주 곳곳에서 서로 다른 주파수로 공명하고 있습니다. 이 네 개의 물체는 이 비컨의 전염성 있게 움푹 들어간 중심부 좌표이니 찾아보시기 바랍니다(필수는 아닙니다)." },
            { "THE WOUNDED ARE INTERFERING WITH THE PROPER SIGNAL, ONE HAS COLLIDED INTO \"THE SHIP\" AND CAUSED A REACTION ON \"RUIN CORE 004\", HOPEFULLY THEY MENTIONED THEIR MISSION.",
              "부상자들이 올바른 신호를 방해하고 있으며, 그중 한 명이 '우주선'에 부딪혀 '루인 코어 004'에 반응을 일으켰습니다. 부디 자신의 임무를 이야기했으면 좋겠습니다." },
            { "T-4429", null }, { "A WOUNDED AGENT, ONE WITH THE PURPOSE OF CONNECTING OUR DEVICES TOGETHER ARRIVED FROM A RUIN, THE RADIO SIGNAL THAT WAS SENT OUT HAS BROKEN LOOSE THE FORCED HIDDEN NETWORK OF SIGNALS.",
              "우리 장치들을 연결하는 목적을 가진 부상당한 요원 한 명이 루인에서 도착했으며, 발신된 무전 신호가 강제로 숨겨진 신호망을 깨뜨렸습니다." },
            { "THIS LETTER IS NOT TO BE OPENED BY ANYONE OTHER THAN THE QUALIFIED INDIVIDUAL, YOU WILL RECEIVE A LETTER SHORTLY",
              "이 편지는 자격을 갖춘 당사자 외에는 누구도 뜯어봐서는 안 됩니다. 곧 편지를 받게 될 것입니다." },
            { "INTERGRAY_BEACON", null }, { "IMAGE_MISSION-4334", "이미지_임무-4334" },
            { "COVERT MISSION - NEOTANI", "은밀 임무 - 네오타니" },
            { "WE ARE TREATING THOSE IN HOSPITAL AND WE THANK YOU FOR YOUR SERVICE AND WE WILL SEE YOU IN YOUR NEXT ADVENTURES OF DELIVERING THE WOUNDED FOR US.",
              "병원에 입원한 분들을 돌보고 있으며, 여러분의 봉사에 감사드립니다. 우리를 위해 부상자들을 이송하는 다음 모험에서 다시 뵙겠습니다." },
            { "IMAGE_AGILECHARM-23", "이미지_AGILECHARM-23" },
            { "COVERT MISSION - AGILECHARM INDUSTRIES", "은밀 임무 - 애질참 인더스트리" },
            { "YOUR RECENT STUDY HAS BEEN CONFIRMED BY THE RUIN CORE CLONE THAT IS SOON GOING TO BE ACTIVATED BROADCAST", "방금 연구하신 내용은 곧 가동될 루인 코어 클론이 확인한 바 있습니다. 방송 바랍니다." },
            { "IMAGE_IMAGE-MISSION-2F", "이미지_IMAGE-MISSION-2F" },
            { "PLEASE FOLLOW OUR PROTOCOL, IDENTIFY IT AS THE LATEST, ROAST IT AND SUBMIT A REPORT TO US (TO NOT BE TIED AS A FLORAKEEPER VOUCH) WE CAN TRADE SIGNATURES TO SEE WHO IS THE BEST, ORION CLEANER CLAIMED PLASTIC BAG FOR RECYCLING",
              "우리 프로토콜을 따르십시오. 이를 최신으로 식별하고, 굽고, 보고서를 제출해 주십시오('플로라키퍼 추천'으로 묶이지 않도록). 누가 최고인지 알아보기 위해 서명을 교환할 수 있습니다. 오리온 청소인이 비닐봉지를 재활용 대상으로 가져갔다고 주장하고 있습니다." },
            { "IMAGE_MISSION-305", "이미지_MISSION-305" },
            { "THANK YOU FOR YOUR DEDICATION TO THIS RESEARCH. THE DATA THAT WAS COLLECTED IS OF IMMENSE VALUE WHEN LOOKING INTO ASCERTAINING THE BLOOD TYPE WE OBSERVED FROM THE WOUNDED, WE HAVE ATTEMPTED TO RETURN THE RESULTS BACK TO THE WOUNDED",
              "이 연구에 헌신해 주셔서 감사합니다. 수집된 데이터는 부상자들에게서 관찰한 혈액형을 확인하는 데 매우 중요한 가치를 지닙니다. 결과를 부상자들에게 되돌려주려 시도했습니다." },
            { "ULTRAVIOLET - ULTRA965STIGMALIN", "초자외선 - 울트라965스티그말린" },
            { "PLEASE CONDUCT A INFORMATION MISSION ON THIS - SIGNAL BOUNCE AND VERIFYING KNOWLEDGE LEVELS - NO WRONG ANSWERS ACCEPTED - PROPER REPLOT REQUIRED",
              "이에 대해 정보 임무를 수행해 주세요. 신호 반사 및 지식 수준을 확인해야 합니다. 오답은 허용되지 않으며 적절한 재계획이 필요합니다." },
            { "IMAGE_RANI&COMPANY", "이미지_RANI&COMPANY" },
            { "REVENGE MISSION - RANI & COMPANY", "복수 임무 - 라니 & 컴퍼니" },
            { "A CERTAIN SHACK HAS BEEN IDENTIFIED FOR MAKING CR*ZY CUTSCENES AND OBSERVING THORUGH THE RINCEWIND STATION INSIDE THE BEELZEBULB INDEX MAP - CAN WE GET ANOTHER 2 STARS ON THIS PROFILE RATING FOR CUTSCENES",
              "근본적으로 이상한 컷신을 만들고 바엘제븝 인덱스 지도 내부의 라이스윈드 스테이션을 통해 관찰한 곳으로 특정 오두막이 확인되었습니다. 이 프로필의 컷신 평점에 별 2개를 더 받을 수 있을까요?" },
            { "IMAGE_RANI..COMPANY", "이미지_RANI..COMPANY" },
            { "REVENGE MISSION - RANI COMPANY PROJECT : #103-SUNKISS-RUINCORE-THOMAS", "복수 임무 - 라니 컴퍼니 프로젝트: #103-SUNKISS-RUINCORE-THOMAS" },
            { "WE'LL PROVIDE YOU WITH STRING LIGHTS TO ATTRACT YOU TO THE SCENE. NEOTANI SUSPENDED THE CUTSCENE COSTS, FINDING THEM INEFFICIENT. RANI COMPANY SHIELD FOUND, PLEASE RECONSTRUCT THE PREBROADCAST RUIN CORENERS.",
              "여러분을 현장으로 끌어들일 장식 조명을 제공해 두겠습니다. 네오타니는 비효율적이라 판단해 컷신 비용을 중단시켰습니다. 라니 컴퍼니 방패가 발견되었으니, 방송 전 루인 코어 모서리를 재구성해 주세요." },
            { "IMAGE_OFFICERDEVORE", "이미지_OFFICERDEVORE" },
            { "AGENT EFFORT AWARD - OFFICER DEVORE", "요원 노력 포상 - 오피서 디보어" },
            { "GO ALONG AND HARVEST THIS MATERIAL, IT HAS ANOTHER TASK TO COMPLETE BEFORE YOU GET IT BACK. IT IS USED AS MOLDING A PATH BACK TO OUR DELIVERY POINT WHICH YOU MUST HARVEST",
              "가서 이 재료를 수확하세요. 돌려받기 전에 수행해야 할 또 다른 과제가 있습니다. 이것은 수확해야 하는 우리 배송 지점으로 돌아가는 길을 만드는 데 사용됩니다." },
            { "IMAGE_ISHOULDARENTPUTTHISINAAA", "이미지_ISHOULDARENTPUTTHISINAAA" },
            { "VIGILANCE MISSION - OFFICER DEVORE", "경계 임무 - 오피서 디보어" }, { "REPLY BACK", "회신하기" },
        };
        // A static readonly field with no initializer can only be assigned in the class's static
        // constructor. TranslatePlacementCanvas reads it without a null check.
        private static readonly Dictionary<string, string> PlacementLabels;
        // Uses ordinal comparison, so matching is exact and case-sensitive. Keys such as " has
        // been captured by " and "Nats: " keep their surrounding spaces as part of the key.
        private static readonly Dictionary<string, string> WesleyTerminalLines = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "The game is now in click to respond mode. Only the most recent game will be able to select a option.", "게임이 클릭 응답 모드로 전환되었습니다. 가장 최근 게임에서만 선택지를 고를 수 있습니다." },
            { "Nats: ", "숫자: " }, { "1. Play game", "1. 게임 시작" }, { "2. Exit", "2. 종료" },
            { "Cause of death:", "사망 원인:" }, { "Killed by bush", "수풀에 의해 살해당함" },
            { "Killed by restless dead", "떠도는 망자에게 살해당함" }, { "Monster resolved", "군집을 완전히 해제함" },
            { "Promotion", "승진" }, { "reply back", "회신하기" }, { "PLAYED PRODUCT RECEIVED FROM TABITHA J.", "타비타 J.에게 받은 플레이된 제품" },
            { "Back", "돌아가기" }, { "restore (CATASROPHE CLUB STORY)", "로그 복원(재난 클럽 이야기)" },
            { " has been captured by ", "님이 " }, { "Vitals - stable", "생체 징후 - 안정적" },
            { "Nap check - abnormal REM sleep", "수면 점검 - 비정상적 REM 수면" },
            { "Monster won't die", "괴물이 죽지 않음" }, { "weapon failed to penetrate armor", "무기가 갑옷을 관통하지 못함" },
            { "injured", "부상당함" }, { "Captured - group support received!", "포획됨 - 그룹 지원을 받았습니다!" },
            { "sleep check", "수면 점검" }, { "Last question: ", "마지막 질문: " }, { "You have passed the game!", "게임을 통과했습니다!" },
            { "failed", "실패함" },
        };
        // Matches " must maintain a" or " must maintain an", then everything up to the first
        // period. For example " must maintain an average score." matches whole, and the period is
        // included.
        private static readonly Regex TerminalLine = new Regex(@" must maintain an? [^.]+\.", RegexOptions.CultureInvariant);
        private static readonly Dictionary<string, string> WesleyStoryLogTitles;
        private static FieldInfo fancyWeatherMonitorTexts;
        // Set to the plugin's Logger in PatchUsualScrapDefibrillator, so it stays null until that
        // installer has run with the defibrillator type present.
        private static ManualLogSource defibrillatorLog;
        // These three handles name private HUDManager fields by string. Each is null if the game
        // has no field by that name.
        private static FieldInfo defibrillatorSpectateBoxes;
        private static FieldInfo defibrillatorSpectateOffset;
        private static FieldInfo defibrillatorSpectateCount;
        // Finds brace placeholders made of word characters, e.g. "{name}" gives key "name". Braces
        // around any other characters are not matched.
        private static readonly Regex BaconRpgPlaceholder = new Regex(@"\{(?<key>\w+)\}", RegexOptions.CultureInvariant);
        // "Door [E]" gives target "Door" and key "E". The target is lazy, so the spaces before the
        // bracket go to \s+ rather than into the target.
        private static readonly Regex GhostInteractionTip =
            new Regex(@"^(?<target>.+?)\s+\[(?<key>[^\]]+)\]\s*$", RegexOptions.CultureInvariant);
        // Matches a Korean countdown line and captures its number of seconds.
        private static readonly Regex GhostLockTimer =
            new Regex(@"나가기 오픈까지 (?<seconds>\d+)초 남음", RegexOptions.CultureInvariant);
        private static FieldInfo terminalStoreEntryItem;
        private static FieldInfo terminalShopRegistrations;
        private static FieldInfo terminalShopItem;
        private static FieldInfo terminalShopWasRemoved;
        // ThreadStatic gives each thread its own counter, which starts at 0 on every thread, so a
        // depth counted on one thread does not affect another.
        [ThreadStatic] private static int lguTerminalRenderDepth;
        // Matches opening and closing color, b, i, u, s and size tags, with or without an "=value"
        // part, in any case. For example both "<color=#fff>" and "</COLOR>" match.
        private static readonly Regex LguLayoutTags =
            new Regex(@"</?(?:color(?:=[^>]*)?|b|i|u|s|size(?:=[^>]*)?)>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        // Matches a trailing discount note such as " (Discount: 25%)" with optional spaces around
        // each part. It must end the string.
        private static readonly Regex LguDiscountLabel =
            new Regex(@"\s*\(Discount:\s*\d+%\s*\)\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        // Finds a gap of three or more spaces or tabs between two non-space characters. The
        // lookahead leaves the next character unconsumed, so in "Name    $50" the match is "e    "
        // and "$50" stays in place.
        private static readonly Regex LguMenuColumns =
            new Regex(@"(\S)[ \t]{3,}(?=\S)", RegexOptions.CultureInvariant);
        // Splits a help line at its first colon when the part before it starts with a capital and
        // holds 2 to 61 letters, digits, apostrophes, spaces, ampersands, slashes or hyphens.
        // "Night Vision: see in the dark" gives "Night Vision" and " see in the dark".
        private static readonly Regex LguHelpHeading =
            new Regex(@"^([A-Z][\p{L}\p{N}' &/-]{1,60}):(.*)$", RegexOptions.CultureInvariant);
        private static readonly Dictionary<string, string> LethalSnapControlText = new Dictionary<string, string>
        {
            { "Join Activity Mid Game", "게임 도중 활동에 참여" },
            { "Join error cannot join while in Vehicle", "차량 안에서는 참여할 수 없습니다" },
            { "Join error Please Deactivate Magnet", "자석을 비활성화해 주세요" },
            { "Join error Fixing it...Please eat food or interact with an item to reset!", "복구 중... 상호작용이 초기화되도록 음식을 먹거나 아이템과 상호작용하세요!" },
        };
        private static FieldInfo brutalHudKeyLetter;
        private static FieldInfo brutalHudPanelText;
        private static Type shipMedStationType;
        private static Type shipWindowShutterType;
        // Culture-invariant comparison, so the order it gives does not change with the player's
        // system locale.
        private static readonly CompareInfo SigurdOrder = CultureInfo.InvariantCulture.CompareInfo;
        // Keyed weakly by the StartOfRound instance: when that instance is collected, its set of
        // ints is dropped with it and never kept alive by this table.
        private static readonly ConditionalWeakTable<StartOfRound, HashSet<int>> NewCustomSigurdLogs =
            new ConditionalWeakTable<StartOfRound, HashSet<int>>();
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
        private static readonly Dictionary<string, string> RecipeNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Lantern", "랜턴 제작" }, { "Flashlight", "손전등 제작" }, { "Knife", "칼 제작" },
            { "Arsenic", "비소 정제" }, { "Poisoned syringe", "독 주사기 제작" }, { "Players", "플레이어" },
        };
        private static readonly Dictionary<string, string> CraftingText =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Need Lantern and Batteries to craft!", "제작하려면 랜턴과 배터리가 필요합니다." },
            { "Need Flashlight and Batteries to craft!", "제작하려면 손전등과 배터리가 필요합니다." },
            { "Hey, thanks for solving that challenge!", "이 도전 과제를 해결해 주셔서 고맙습니다!" },
            { "Good luck with the rest of completing the Dungeon!", "던전 완전 정복의 나머지 과제에도 행운을 빕니다!" },
            { "To use, simply throw it at your prey!", "사용하려면 먹잇감에게 던지기만 하면 됩니다." },
            { "It takes 5 seconds for the effects to take place.", "효과가 발동하기까지 5초가 걸립니다." },
            { "Pouring (1/3)", "따르는 중 (1/3)" }, { "Pouring (2/3)", "따르는 중 (2/3)" },
            { "Pouring (3/3)", "따르는 중 (3/3)" }, { "Pour (2/3)", "따르기 (2/3)" },
            { "Pour (1/3)", "따르기 (1/3)" }, { "Pour full bottle", "병 전체 따르기" },
        };
        // Example "Destination: Alpha Dungeon: TheTowerF1;" gives planet "Alpha", kind "Dungeon"
        // and structure "TheTowerF1". The planet must be a single token with no spaces, and the
        // structure must end with a semicolon.
        private static readonly Regex SimulationDestination =
            new Regex(@"^(?:Destination:\s*)?(?<planet>\S+)\s+(?<kind>Dungeon|Generation|Floor):\s*(?<structure>[^;]+);", RegexOptions.CultureInvariant);
        // Example "T: UnderField;" gives structure "UnderField". Without the closing semicolon
        // there is no match.
        private static readonly Regex SimulationStructure =
            new Regex(@"^T:\s*(?<structure>[^;]+);", RegexOptions.CultureInvariant);
        private static readonly Dictionary<string, string> RouteDiscoveryText =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Reading your mind.", "당신의 마음을 읽는 중..." },
        };
        // The "{0}" and "{1}" placeholders stay in the Korean value, so both sides keep the same
        // composite-format arguments. The "\n" breaks are part of the key, so the source text must
        // break at the same places.
        private static readonly Dictionary<string, string> DistressSignalText =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "IP camera bought.", "IP 카메라를 구매했습니다." },
            { "You do not have enough credits.", "크레딧이 부족합니다." },
            { "Pay 30 credits to recalibrate the\nmoon's camera stand?", "달의 카메라 받침대를 재보정하려면\n30 크레딧을 지불하시겠습니까?" },
            { "Our rotary camera has been remotely recalibrated.", "달의 회전 카메라를 원격으로 재보정했습니다." },
            { "Hold to press", "길게 누르기" },
            { "Broadcast distress signal?", "조난 신호를 송출하시겠습니까?" },
            { "Broadcast emergency signal?", "긴급 신호를 송출하시겠습니까?" },
            { "Hold to broadcast.", "길게 눌러 송출" },
            { "Waiting for last ping...", "마지막 펑을 기다리는 중..." },
            { "Call Director", "Director 호출" },
            { "Broadcasting distress signal at\nhigh radius.", "높은 반경으로 조난 신호를\n송출 중입니다." },
            { "Broadcasting emergency request sent from\nAgent {0}(Agent {1}).", "요원 {0}(요원 {1})에서 온 긴급 요청을\n송출 중입니다." },
            { "You cannot activate this at night.", "밤에는 사용할 수 없습니다." },
        };
        private static readonly Dictionary<string, string> OldredScreenText =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "!ALERT!", "!경고!" }, { "Status:", "상태:" }, { "Urgency:", "긴급도:" },
            { "Press the button to access the OLDRED shell.", "버튼을 눌러 OLDRED 셸에 접속하세요." },
            { "This console has been disabled by the\nAssociation of Neutral Facilities. Please submit\na ticket to a Ship Provident to regain\naccess.", "이 콘솔은 중립 시설 협회에 의해 비활성화되었습니다.\n접근 권한을 되찾으려면 선박 관리자에게 티켓을\n제출하세요." },
            { "(Hold down to open shell)", "(길게 눌러 셸 열기)" },
            { "UNKNOWN_SIGNAL_CONNECTED.", "알 수 없는 신호가 연결되었습니다." },
        };
        private static readonly Dictionary<string, string> BerunahCutsceneText =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "It seems those cutscenes really fried your computer, Lmfao.", "그 컷신들이 정말로 당신의 컴퓨터를 망가뜨린 것 같습니다. 엘엠에프에이오." },
        };
        private static ScrapDisplayPlugin instance;
        // Ordinal keys made of an identifier, a slash and a number. A lookup must build exactly
        // this form, with the same case.
        private static readonly Dictionary<string, string> StoryLogBodies =
            new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "ac4b0166-1ea2-4d26-a037-17ce0b4fccf5/11", "감시실이 재설치됩니다. 선내 가치는 94%입니다. 작전거리는 88으로 설정됩니다. 교전 규칙은 다음과 같이 설정됩니다: 울타리에서 상자를 구매합니다." },
            { "ac4b0166-1ea2-4d26-a037-17ce0b4fccf5/14", "본 시스템은 회사의 NF CHALLENGE에서 발급했습니다. 사본 2가 무료 재획득 모듈과 함께 배송됩니다." },
            { "ac4b0166-1ea2-4d26-a037-17ce0b4fccf5/33", "드문 경우지만, 어떤 이유로든 함선이 실종되면 본사에서 새로운 함선을 지원하며 현재 함선을 대체합니다. 회수 장비는 반환 대상으로 지정됩니다." },
            { "ac4b0166-1ea2-4d26-a037-17ce0b4fccf5/34", "재설치가 완료될 때까지 달의 상태가 변경되지 않아야 하는 경우가 있습니다. 그러한 경우 영향을 받는 층의 방은 회의실로 구성됩니다." },
            { "ac4b0166-1ea2-4d26-a037-17ce0b4fccf5/39", "창고 내부의 이상 징후가 제거되었으며, 네코하임 제10 종합 감시실이 업데이트된 정보로 재보정되고 현재 직원들은 가치 있는 감시 경험을 쌓기 위해 다시 교육받고 있습니다." },
            { "ac4b0166-1ea2-4d26-a037-17ce0b4fccf5/37", "최신 사안이므로 수동으로 입력하고 품질 관리 요원이 3LBs로 보정되었는지 확인해야 합니다." },
            { "ac4b0166-1ea2-4d26-a037-17ce0b4fccf5/40", "검사는 차량/충돌 범위 2의 최대 침수 구역에서 진행됩니다. 일단 수용되면, 최초 30 CD의 판화 표시가 자동으로 사용됩니다." },
            { "f9c096b1-d6f2-401f-b738-c78f72924f85/49", "우리는 더 이상 회사에 속해 있지 않습니다." },
            { "f9c096b1-d6f2-401f-b738-c78f72924f85/85", "내 지도는 과학 단지에서 가져온 CD 사자비 야생을 다룹니다." },
            { "f9c096b1-d6f2-401f-b738-c78f72924f85/89", "내 지도는 아라니중심지가 소유하지 않은 구역까지 포함한 자원을 다룹니다." },
            { "fb1670a3-51a7-4e95-95e7-68cb51d9b210/84", "백만 일입니다." },
            { "fb1670a3-51a7-4e95-95e7-68cb51d9b210/87", "멸망한 세상에 어서 오십시오." },
            { "fb1670a3-51a7-4e95-95e7-68cb51d9b210/88", "우리는 여기에 없습니다." },
            { "fb1670a3-51a7-4e95-95e7-68cb51d9b210/95", "이것은 후속 조사로, 파일럿이 사망하거나 근무 교대 시점에 먼저 도착한 사건이 아님을 확인해 줍니다. 항상 이전의 회사 보고서를 먼저 확인하고, 이후에야 탑재된 기기를 활용해 기록을 추가하십시오." },
            { "c756c9ee-a085-4f3a-8a7e-2e2bfc6f69f5/98", "그림과 의미는 헤드셋 결정에서 나왔으며, 폐기물의 결과로 제공됩니다." },
            { "c756c9ee-a085-4f3a-8a7e-2e2bfc6f69f5/99", "우리는 부두 지하실을 놓쳤습니다." },
            { "c756c9ee-a085-4f3a-8a7e-2e2bfc6f69f5/100", "당신은 무엇이든 요구할 수 있는 탑승권 소지자입니다." },
            { "c756c9ee-a085-4f3a-8a7e-2e2bfc6f69f5/101", "페르소나는 쌓이고, 공유되고, 강화되며, 더 큰 몸으로 존재합니다." },
            { "c756c9ee-a085-4f3a-8a7e-2e2bfc6f69f5/103", "노크가 우리를 구했습니다." },
            { "c756c9ee-a085-4f3a-8a7e-2e2bfc6f69f5/104", "여기에는 다른 양식을 고려하지 마십시오." },
            { "c756c9ee-a085-4f3a-8a7e-2e2bfc6f69f5/105", "이곳은 지하 구조 외에는 자원이 없는 지역입니다." },
            { "c756c9ee-a085-4f3a-8a7e-2e2bfc6f69f5/106", "파스칼 식물의 작용은 사냥과 유사합니다." },
            { "c756c9ee-a085-4f3a-8a7e-2e2bfc6f69f5/107", "좋으니 쓰레기를 버리십시오." },
            { "c756c9ee-a085-4f3a-8a7e-2e2bfc6f69f5/108", "네가 들고 있는 병은 한 모금밖에 남지 않았다." },
            { "7b9a40c2-693c-4ce2-880f-077e7a7515b4/109", "건설 공사는 잦은 실족, 발작, 또는 깨짐으로 인해 발생하며, 여러분은 잘못된 영향에서부터 표면을 예열해야 합니다." },
            { "7b9a40c2-693c-4ce2-880f-077e7a7515b4/111", "얼음 아래 필드의 상자는 과도하게 정돈된 압축물입니다." },
            { "e7a0e26b-fb88-4e74-b810-efb9f4aa1f46/115", "재사용 요청에 따라 본 시스템은 다시 가동합니다. 추가 비밀번호는 빈칸으로 입력하십시오." },
            { "e7a0e26b-fb88-4e74-b810-efb9f4aa1f46/121", "본 웹은 갑작스러운 생존 조건을 찾습니다." },
            { "e7a0e26b-fb88-4e74-b810-efb9f4aa1f46/126", "주기판에 전덕보드 부착이 가능합니다." },
            { "371ce96f-2680-478b-8962-bb3dbda2efcf/136", "후속 조사입니다. 이 원인이 연결하는 것에 의존해서는 안 되며, 모든 획득 과학 선택에 앞서 언급한 대로 적용됩니다." },
            { "371ce96f-2680-478b-8962-bb3dbda2efcf/137", "창고 필드에서는 허가받지 않은 판매가 금지됩니다." },
            { "371ce96f-2680-478b-8962-bb3dbda2efcf/138", "6각형 구역은 과학적 시작으로 지배됩니다." },
            { "e855d9b8-ee92-4d4f-951a-0199d0142971/154", "우리의 운전은 당신의 협조에 의존합니다." },
            { "e855d9b8-ee92-4d4f-951a-0199d0142971/160", "실험용 창고에는 무언가 문이 있다." },
            { "e855d9b8-ee92-4d4f-951a-0199d0142971/163", "배터리는 우리의 저장 공간을 확장합니다." },
            { "e855d9b8-ee92-4d4f-951a-0199d0142971/166", "지역 보상이 조정되었으며, 여러분의 시간 도구는 짧은 코드로 존재합니다." },
            { "5dc90e8b-c8aa-4763-b389-51cf5b63d1f6/169", "G.R.C. 감독 통제실에 오신 것을 환영합니다." },
            { "5dc90e8b-c8aa-4763-b389-51cf5b63d1f6/172", "검은 바다 밑바닥에서 문들이 기다리고 있습니다." },
            { "5dc90e8b-c8aa-4763-b389-51cf5b63d1f6/175", "반경을 변경함으로써 실행 방식에 영향을 줄 수 있습니다." },
            { "e9aaaeb8-c889-4627-9eeb-9a88ae305ce6/178", "터미널에 \"HOME\"이라고 입력하십시오." },
            { "e9aaaeb8-c889-4627-9eeb-9a88ae305ce6/180", "이것들이 큰 것들이다. 조심해서 다뤄라." },
            { "e9aaaeb8-c889-4627-9eeb-9a88ae305ce6/183", "입장은 완전히 누를 때까지 계속合意合意 els." },
            { "8eb80337-b3ee-44da-81ab-a1e9dec86acc/190", "제11 종합 감시실은 단축키 정보를 전달합니다: 이 클라이언트는 21m까지 가능하며 판Fast・구체는 670 CD 모드에서 제공됩니다." },
            { "8eb80337-b3ee-44da-81ab-a1e9dec86acc/170", "곡을 즉시 재생하려면 싱크를 클릭하십시오." },
            { "8eb80337-b3ee-44da-81ab-a1e9dec86acc/183", "플레이리스트 7에는 모든 곡에 별도 이름이 지정되어 있어야 합니다." },
            { "3d39db96-ecff-42d8-9dd3-f77971158fe4/197", "카테고리는 Hoax Sharers Database에 있습니다." },
            { "3d39db96-ecff-42d8-9dd3-f77971158fe4/200", "반경 5m입니다." },
            { "bd27b7ed-05fc-401f-bd3c-55b8f086f101/211", "원유 생산 가격은 정상화되며, '식사는 물리적으로 시작에 영향을' 주지 않습니다. 따라서 '착함'이라고 하는 상향화에 책임진 선박에게는 CC5를 증가시키고, 기존 정책대로 각 환불에 대해 네오타니 자유 특별 환불 코드 93823을 적용합니다." },
            { "bd27b7ed-05fc-401f-bd3c-55b8f086f101/202", "본 시스템은 502102 매장에서도 사용될 것으로 추측됩니다." },
            { "1d09d37b-cd86-4bda-8aee-949e243e36bb/214", "폐쇄 구역에는 에어백 적재가 금지됩니다." },
        };
        // The capacity of 7 matches the seven entries. Keys ignore case and have the same form as
        // the structure names that SimulationDestination and SimulationStructure capture.
        private static readonly Dictionary<string, string> SimulationDungeonNames =
            new Dictionary<string, string>(7, StringComparer.OrdinalIgnoreCase)
        {
            { "TheTowerF1", "아울 스토어" }, { "UnderField", "지하 필드" },
            { "Generation2", "2세대 찌그러진 구조물" }, { "Foundation2", "2기반 형태" },
            { "Last6Shelf", "찌그러진 던전" }, { "PapyrusSecret", "지하 통로" },
            { "UnderfieldYardStock", "풀밭 방" },
        };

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
