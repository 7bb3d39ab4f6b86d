/*
 * Translates camera-feed (CCTV) text, tooltips and scan labels, and makes sure the labels showing
 * them use a font that has Korean glyphs. The CCTV methods take parameters named by Harmony's
 * injection convention: `__result` is the return value, `__N` is an argument by position, and
 * `____field` is the private field `_field`. Each of them passes text through `CctvCopy` and, when
 * Hangul appears, switches the font. Most of the other members forward to `LocalizationApi` under
 * the same names, so the rest of the partial class can call them unqualified. The static tables
 * and regexes at the end are built once, when the type initializes, and match English source
 * strings for translation.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using LCKP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
private static void WriteCctvRadarLabel(TMP_Text label, string text)
{
    // The font changes only when the text contains a Hangul syllable, meaning a character from
    // U+AC00 to U+D7A3. Null, empty or Latin-only text keeps the label's current font, and the
    // text is still assigned.
    if(!string.IsNullOrEmpty(text)&&Regex.IsMatch(text,"[가-힣]"))EnsureCctvFont(label);
    label.text=text;
}

private static void RestoreCctvSignalPrefix(ref string __0)
{
    // Undoes a translated "SIGNAL LOST" prefix in the first argument. If `Literal` returns X, then
    // "X - Cam 2" becomes "SIGNAL LOST - Cam 2". The prefix match is ordinal, and a null argument
    // is skipped. If `Literal` returns the English unchanged, the rewrite produces the same
    // string.
    string prefix=CctvCopy.Literal("SIGNAL LOST")+" - ";
    if(__0!=null && __0.StartsWith(prefix,StringComparison.Ordinal))__0="SIGNAL LOST - "+__0.Substring(prefix.Length);
}

private static void TranslateCctvControls(ref string __result)
{
    __result=CctvCopy.Controls(__result);
}

private static void TranslateCctvStatusResult(ref string __result)
{
    __result=CctvCopy.Status(__result);
}

private static void TranslateCctvNoteTips(Item __result)
{
    // Overwrites the `Item`'s `toolTips` array in place, so the translated entries stay on that
    // object. A null item or a null array does nothing.
    if(__result==null || __result.toolTips==null)return;
    for(int i=0;i<__result.toolTips.Length;++i)__result.toolTips[i]=CctvCopy.Literal(__result.toolTips[i]);
}

private static void ApplyRegisteredCctvNote(Type note)
{
    if(note==null)return;
    // `AccessTools.Property` also finds non-public properties. `GetValue(null, null)` reads them
    // as static properties. If either property is missing, only that half of the work is skipped.
    PropertyInfo item=AccessTools.Property(note,"ItemProperties");
    if(item!=null)TranslateCctvNoteTips(item.GetValue(null,null) as Item);
    PropertyInfo prefab=AccessTools.Property(note,"Prefab");
    GameObject asset=prefab==null?null:prefab.GetValue(null,null) as GameObject;
    // Passing `true` also searches inactive children. Only the first `ScanNodeProperties` found is
    // translated.
    ScanNodeProperties scan=asset==null?null:asset.GetComponentInChildren<ScanNodeProperties>(true);
    if(scan!=null)
    {
        scan.headerText=CctvCopy.Literal(scan.headerText);
        scan.subText=CctvCopy.Literal(scan.subText);
    }
}

private static void TranslateCctvChrome(ref string __2,ref TMP_FontAsset __8,ref Material __9)
{
    // `__2`, `__8` and `__9` are the third, ninth and tenth arguments. When `Literal` leaves the
    // text unchanged, the font arguments are left alone as well.
    string translated=CctvCopy.Literal(__2);
    if(translated==__2)return;
    __2=translated;
    // A font that already has the '한' glyph is kept. Otherwise the replacement font and its
    // material are assigned together, so the material matches the new font asset. If the
    // replacement font lacks the glyph, both arguments stay as they were.
    if(__8!=null && __8.HasCharacter('한',false,false))return;
    TMP_FontAsset font=GetWesleyHudFont();
    if(font!=null && font.HasCharacter('한',false,false)){__8=font;__9=font.material;}
}

private static void EnsureCctvMainframeFont(TMP_InputField ____field)
{
    if(____field!=null)EnsureCctvFont(____field.textComponent);
}

private static void EnsureCctvFont(TMP_Text label)
{
    // `HasCharacter(c, false, false)` checks only the primary font asset. It neither searches
    // fallback fonts nor adds the glyph dynamically, so a label whose Korean comes only from a
    // fallback still gets its font swapped.
    if(label==null || (label.font!=null && label.font.HasCharacter('한',false,false)))return;
    TMP_FontAsset font=GetWesleyHudFont();
    if(font!=null && font.HasCharacter('한',false,false))label.font=font;
}
/// <summary>
/// These one-line members forward to `LocalizationApi` unchanged, and the properties below read the
/// `LocalizationApi` member at each access. Nothing is cached here.
/// </summary>
private static string TranslateHud(string value) { return LocalizationApi.TranslateHud(value); }
private static string TranslatedName(Item item) { return LocalizationApi.TranslatedName(item); }
private static string ItemName(Item item) { return LocalizationApi.ItemName(item); }
private static string ScanName(ScanNodeProperties node) { return LocalizationApi.ScanName(node); }
private static string TranslateProductLabel(string label) { return LocalizationApi.TranslateProductLabel(label); }
private static string TranslateVanillaGameplayText(string text) { return LocalizationApi.TranslateVanillaGameplayText(text); }
private static string TranslateGameplayReport(string text) { return LocalizationApi.TranslateGameplayReport(text); }
private static string TranslateDeathReason(string reason) { return LocalizationApi.TranslateDeathReason(reason); }
private static string TranslateGameplayRankName(string name) { return LocalizationApi.TranslateGameplayRankName(name); }
private static string GetMoonName(string planetName) { return LocalizationApi.GetMoonName(planetName); }
private static string GetMoonDescription(SelectableLevel level) { return LocalizationApi.GetMoonDescription(level); }
private static string BilingualMoonName(string displayedName, string planetName) { return LocalizationApi.BilingualMoonName(displayedName, planetName); }
private static string TranslateMonitorMoonName(string text, string planetName) { return LocalizationApi.TranslateMonitorMoonName(text, planetName); }
private static string TranslateBaconText(string text) { return LocalizationApi.TranslateBaconText(text); }
private static string TranslateWeatherLine(string text) { return LocalizationApi.TranslateWeatherLine(text); }
private static string TranslateQuotaText(string value) { return LocalizationApi.TranslateQuotaText(value); }
private static void TranslateLandingRisk(HUDManager hud) { LocalizationApi.TranslateLandingRisk(hud); }
private static string TranslateMoonInfo(string text, SelectableLevel level) { return LocalizationApi.TranslateMoonInfo(text, level); }
private static string ReplaceMoonDescription(string text, string original, string translated) { return LocalizationApi.ReplaceMoonDescription(text, original, translated); }
private static string TranslateMoonLabel(string text) { return LocalizationApi.TranslateMoonLabel(text); }
private static string MoonNounLabel(string english) { return LocalizationApi.MoonNounLabel(english); }
private static string TranslateTerminalInput(string input, Terminal terminal) { return LocalizationApi.TranslateTerminalInput(input, terminal); }
private static string TranslateCommandLabels(string text) { return LocalizationApi.TranslateCommandLabels(text); }
private static string TerminalCommandLabel(string command) { return LocalizationApi.TerminalCommandLabel(command); }
private static string TranslateTerminalResponses(string text) { return LocalizationApi.TranslateTerminalResponses(text); }
private static string LocalizeTerminalPageCore(string text, TerminalNode node, string formatter) { return LocalizationApi.LocalizeTerminalPageCore(text, node, formatter); }
private static string TranslateFormatterDetail(string detail) { return LocalizationApi.TranslateFormatterDetail(detail); }
private static string TranslateFormatterWeather(string cell) { return LocalizationApi.TranslateFormatterWeather(cell); }
private static IEnumerable<CodeInstruction> FormatterLayoutTranspiler(IEnumerable<CodeInstruction> instructions, MethodBase __originalMethod) { return LocalizationApi.FormatterLayoutTranspiler(instructions, __originalMethod); }
private static void AppendTerminalCell(StringBuilder output, string cell, int start, int end) { LocalizationApi.AppendTerminalCell(output, cell, start, end); }
private static string TranslateFormatterProducts(string text) { return LocalizationApi.TranslateFormatterProducts(text); }
private static string TranslateTerminalValues(string text) { return LocalizationApi.TranslateTerminalValues(text); }
private static IEnumerable<CodeInstruction> StatusTextTranspiler(IEnumerable<CodeInstruction> instructions) { return LocalizationApi.StatusTextTranspiler(instructions); }
private static Dictionary<string,string> Names { get { return LocalizationApi.Names; } }
private static Dictionary<string,string> StoreNames { get { return LocalizationApi.StoreNames; } }
private static Dictionary<string,string> MoonDescriptions { get { return LocalizationApi.MoonDescriptions; } }
private static Dictionary<string,string> MoonInfoDescriptions { get { return LocalizationApi.MoonInfoDescriptions; } }
private static Dictionary<string,string> terminalMoonNames { get { return LocalizationApi.terminalMoonNames; } }
private static BepInEx.Configuration.ConfigEntry<bool> translateMoonNames { get { return LocalizationApi.translateMoonNames; } }
private static BepInEx.Configuration.ConfigEntry<bool> translateTerminalCommands { get { return LocalizationApi.translateTerminalCommands; } }
private static Dictionary<string, string> VanillaGameplayLabels { get { return LocalizationApi.VanillaGameplayLabels; } }
private static Regex ProductKey { get { return LocalizationApi.ProductKey; } }
private static Regex StoreLine { get { return LocalizationApi.StoreLine; } }
private static Dictionary<string,string> StoreHeadings { get { return LocalizationApi.StoreHeadings; } }
private static Dictionary<string,string> WeatherLabels { get { return LocalizationApi.WeatherLabels; } }
private static Dictionary<string,string> TerminalCommands { get { return LocalizationApi.TerminalCommands; } }
private static Dictionary<string,string> DeathReasons { get { return LocalizationApi.DeathReasons; } }
private static Dictionary<string,string> ReportLabels { get { return LocalizationApi.ReportLabels; } }
private static Regex MonitorMoonHeading { get { return LocalizationApi.MonitorMoonHeading; } }
private static Dictionary<string,string> StatusText { get { return LocalizationApi.StatusText; } }
private static Dictionary<string,string> TerminalUtilsOptions { get { return LocalizationApi.TerminalUtilsOptions; } }

private static string TranslateBaconRpgPart(string part)
{
    // A part that starts with "<" is treated as a tag and returned untouched. For example,
    // "<color=red>" passes through, while "Attack" goes to `TranslateBaconRpgText`.
    return part.StartsWith("<", StringComparison.Ordinal) ? part : TranslateBaconRpgText(part);
}

/// <summary>
/// The table is copied into a case-insensitive dictionary. If `ReadTerminalTable` returns two keys
/// that differ only in case, this constructor throws and the type fails to initialize.
/// </summary>
static readonly Dictionary<string,string> HeldItemControlText=new Dictionary<string,string>(ReadTerminalTable("HeldItemControlText.tsv"),StringComparer.OrdinalIgnoreCase);
static readonly HashSet<string> WesleyHeldItemControls=new HashSet<string>(StringComparer.OrdinalIgnoreCase){"Drink","Use stim","Turn on spore emitter","Turn on fog-reducer","Toggle mortar","Play","Swing Stun Baton","Swing sledgehammer","Swing pickaxe","Talk","Swing Chainsaw","Swing Circular Saw","Ignite","Swing arm","Swing advanced nightstick"};
/// <summary>
/// Matches the whole string, case-insensitively. For example, "Remaining Uses - 3" captures count
/// "3". Spaces or tabs around the hyphen are optional.
/// </summary>
static readonly Regex HeldItemRemainingUses=new Regex(@"\ARemaining Uses[ \t]*-[ \t]*(?<count>[0-9]+)\z",RegexOptions.CultureInvariant|RegexOptions.IgnoreCase);
/// <summary>
/// Matches the whole string. For example, "stored gumballs:4/10" captures stock "4/10".
/// </summary>
static readonly Regex HeldItemStoredGumballs=new Regex(@"\AStored Gumballs[ \t]*:[ \t]*(?<stock>[0-9]+/[0-9]+)\z",RegexOptions.CultureInvariant|RegexOptions.IgnoreCase);
static readonly Dictionary<string,string> WesleyInteractionNames=new Dictionary<string,string>(ReadTerminalTable("WesleyInteractionText.tsv"),StringComparer.OrdinalIgnoreCase);
/// <summary>
/// Captures a trailing key hint with an optional colon. For example, "Open : [E]" yields suffix " :
/// [E]". The lookahead rejects brackets that begin with digits followed by "/", so "[3/5]" is left
/// for the progress pattern.
/// </summary>
static readonly Regex InteractionKeySuffix=new Regex(@"(?<suffix>[ \t]*:?[ \t]*\[(?!\d+[ \t]*/)[^\]\r\n]+\][ \t]*)\z");
/// <summary>
/// Captures a trailing counter in parentheses or brackets that follows at least one space or tab.
/// For example, "Repair (2/5)" yields " (2/5)".
/// </summary>
static readonly Regex InteractionProgressSuffix=new Regex(@"(?<suffix>[ \t]+(?:\(\d+/\d+\)|\[\d+/\d+\]))\z");
/// <summary>
/// For example, "Spawn wave 12" yields action "Spawn wave" and number "12". Only these three
/// actions match, followed by digits only.
/// </summary>
static readonly Regex NumberedInteraction=new Regex(@"\A(?<action>Insert|Floor|Spawn wave)[ \t]+(?<number>\d+)\z",RegexOptions.CultureInvariant|RegexOptions.IgnoreCase);
static readonly Dictionary<string,string> WesleyScanLabels=new Dictionary<string,string>(ReadTerminalTable("WesleyScanText.tsv"),StringComparer.OrdinalIgnoreCase);
/// <summary>
/// Several spellings of one entity map to the same Korean name, such as "Dog" and "MouthDog", or
/// "ForestGiant" and "Forest giant". Keys are case-insensitive, so adding a key that differs from
/// an existing one only in case makes the initializer throw.
/// </summary>
static readonly Dictionary<string,string> ScanEntityAliases=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase)
{
    {"SCP-096 Shy Guy","SCP-096 수줍은 남자"},{"Contaminated Snare flea","오염된 올가미 벼룩"},
    {"Cadaver monstrosity","시체꽃 괴물"},{"Assimilation tendrils","동화 촉수"},
    {"Bracken?","우주 브래켄?"},{"void-head","공허의 머리"},{"Landmine","지뢰"},{"Turret","포탑"},{"Masked","가면 쓴 자"},
    {"Ghost girl","유령 소녀"},{"Dog","눈 없는 개"},{"MouthDog","눈 없는 개"},
    {"Forest giant","숲지기"},{"Crawler","썸퍼"},{"Blob","하이그로디어"},{"Puffer","포자 도마뱀"},{"Flower man","브래켄"},
    {"Red bees","회로 벌"},
    {"Baboon duck","개코원숭이 오리"},{"BlackwhiteConfetbees","흑백 색종이 벌"},{"Black and white confetbees","흑백 색종이 벌"},
    {"Butler Bees","집사 벌"},{"Disturbed masked","불안의 가면을 쓴 자"},{"Dirty disturbed masked","때 묻은 불안의 가면을 쓴 자"},
    {"Gold disturbed masked","황금 불안의 가면을 쓴 자"},{"Docile Locust Bees","온순한 메뚜기벌"},
    {"Red Locust Bees","붉은 메뚜기벌"},{"Emma","엠마"},{"ForestGiant","숲지기"},{"GiantKiwi","거대 키위새"},
    {"Key wielding Nutcracker","열쇠를 든 호두까기 인형"},{"RunningLasso","달리는 올가미"},
    {"Skinned Crawler","가죽이 벗겨진 썸퍼"}
};
/// <summary>
/// No comparer is passed, so lookups use whatever comparer the dictionary from `ReadTerminalTable`
/// has.
/// </summary>
static readonly Dictionary<string,string> WesleySceneLabels=ReadTerminalTable("WesleySceneText.tsv");
/// <summary>
/// Uses the default ordinal, case-sensitive comparer. The first key includes a newline and two tabs
/// and must match exactly.
/// </summary>
static readonly Dictionary<string,string> PlacementLabels=new Dictionary<string,string>{
    {"CustomStoryLogs Placement Tool\nAlt+L: Toggle Menu\t\tAlt+K: Toggle Edit","스토리 로그 배치 도구\nAlt+L: 메뉴 열기/닫기\t\tAlt+K: 편집 모드 전환"},
    {"Moon","위성"},{"Position","위치"},{"Rotation","회전"},{"Save to Json","JSON으로 저장"},{"Enter text...","입력…"}
};
/// <summary>
/// Captures the index of a format placeholder such as "{0}" or "{1:N0}". Placeholders with nested
/// braces do not match.
/// </summary>
static readonly Regex BaconRpgPlaceholder=new Regex(@"\{(\d+)(?:[^{}]*)\}");
/// <summary>
/// For example, "Open door: [E] (Hold) (50)" gives label "Open door", key "[E]", hold " (Hold)" and
/// cost " (50)". The hold part can appear only after a key, and a bare label also matches.
/// </summary>
static readonly Regex GhostInteractionTip=new Regex(@"\A(?<label>[^:\[;\r\n]+?)[ \t]*(?:(?:[:;][ \t]*)?(?<key>\[[^\]\r\n]+\])(?<hold>[ \t]+\(Hold\))?)?(?<cost>[ \t]+\([0-9]+\))?\z");
/// <summary>
/// For example, "Picking lock: 3.5 sec." captures "3.5". A comma decimal such as "3,5" is accepted
/// too.
/// </summary>
static readonly Regex GhostLockTimer=new Regex(@"\APicking lock:[ \t]*([0-9]+(?:[.,][0-9]+)?)[ \t]+sec\.\z",RegexOptions.CultureInvariant|RegexOptions.IgnoreCase);
static readonly Regex LguLayoutTags=new Regex(@"<[^>\r\n]+>");
/// <summary>
/// For example, "(25% 할인)" captures percent "25". Whitespace around the number and the sign is
/// allowed.
/// </summary>
static readonly Regex LguDiscountLabel=new Regex(@"\(\s*(?<percent>\d+(?:\.\d+)?)\s*%\s*할인\s*\)");
/// <summary>
/// Splits an upgrade-menu row into name, level symbols and price, with tags allowed around the
/// levels and the price. For example, "Night Vision  ●●○○  $300" gives name "Night Vision", levels
/// "●●○○" and price "$300". A price may also be "300$", "최대 레벨!" or "MAX LEVEL"/"MAXIMUM LEVEL", in
/// upper case only.
/// </summary>
static readonly Regex LguMenuColumns=new Regex(@"^(?<name>.+?)\s+(?<levels>(?:<[^>]+>)*[○●◯◉◎◌★☆■□]+(?:</[^>]+>)*)\s+(?<price>(?:<[^>]+>)*(?:\$[\d,]+|[\d,]+\$|최대\s*레벨!|MAX(?:IMUM)?\s*LEVEL).*?)$");
/// <summary>
/// In multiline mode this finds a line reading "&gt; LATEGAME" or "&gt; LATEGAME UPGRADES" and
/// captures its indentation. The lookahead allows a trailing carriage return on CRLF text.
/// </summary>
static readonly Regex LguHelpHeading=new Regex(@"^(?<indent>[ \t]*)>[ \t]*LATEGAME(?:[ \t]+UPGRADES)?[ \t]*(?=\r?$)",RegexOptions.CultureInvariant|RegexOptions.Multiline|RegexOptions.IgnoreCase);
static readonly Dictionary<string,string> LethalSnapControlText=new Dictionary<string,string>(ReadTerminalTable("LethalSnapControlText.tsv"),StringComparer.OrdinalIgnoreCase);
/// <summary>
/// Compares strings with Korean (ko-KR) culture rules, so Hangul sorts in Korean order and not by
/// code point.
/// </summary>
static readonly System.Globalization.CompareInfo SigurdOrder=System.Globalization.CultureInfo.GetCultureInfo("ko-KR").CompareInfo;
/// <summary>
/// Keeps a set of ints for each `StartOfRound` instance. The table does not keep the instance
/// alive, and its set is dropped once the instance is collected.
/// </summary>
static readonly System.Runtime.CompilerServices.ConditionalWeakTable<StartOfRound,HashSet<int>> NewCustomSigurdLogs=new System.Runtime.CompilerServices.ConditionalWeakTable<StartOfRound,HashSet<int>>();
static readonly Dictionary<string,string> StoryLogBodies=ReadStoryLogBodies();
/// <summary>
/// Keys include the count suffix, so only the full string such as "Boombox 1x" matches, compared
/// ordinally.
/// </summary>
static readonly Dictionary<string,string> RecipeNames=new Dictionary<string,string>(StringComparer.Ordinal){
    {"Operating panel 1x","조작 패널 1x"},{"Triangulation device 2x","삼각측량 장치 2x"},{"Double-barrel shotgun 1x","쌍열 산탄총 1x"},
    {"Shotgun shell 4x","산탄총 탄약 4x"},{"Adrenaline stim 2x","아드레날린 주사 2x"},{"Health stim 2x","회복 주사 2x"},
    {"Pulatrum spore emitter 2x","풀라트럼 포자 방출기 2x"},{"Boombox 1x","붐박스 1x"},{"Advanced flashlights 2x","강화형 손전등 2x"},{"Fog reducer 1x","안개 제거기 1x"},{"Radar booster 1x","레이더 부스터 1x"},{"Action figure 1x","액션 피규어 1x"},
    {"Weed killer 1x","제초제 1x"},{"De-weed 1x","고속 제초제 1x"},{"Pesticide sprinkler 1x","살충제 분사기 1x"},
    {"Fabricated key 12x","제작 열쇠 12x"},{"Blank floppy disc 1x","빈 플로피 디스크 1x"},{"Single-barrel shotgun 1x","단열 산탄총 1x"}
};
static readonly Dictionary<string,string> CraftingText=new Dictionary<string,string>{
    {"Plastic stock","플라스틱 소재"},{"Steel","강철"},{"Circuit boards","회로 기판"},{"Copper wiring","구리 배선"},{"Lithium","리튬"},{"Rubber","고무"},{"Cables","케이블"},
    {"Chemicals","화학 물질"},{"Processed materials","가공 재료"},{"> Fabricate item y/n?","> 이 물품을 제작할까요? (Y/N)"},{"Not enough resources","재료 부족"}
};
static readonly Dictionary<string,string> RouteDiscoveryText=new Dictionary<string,string>{
    {"Route Discovered!","항로 발견!"},{"Location: ","목적지: "}
};
/// <summary>
/// Keys are matched ordinally and verbatim, including the gaps inside the corrupted lines.
/// "Goodbye" and "Goodbye\n" are separate entries because the trailing newline is part of the key.
/// </summary>
static readonly Dictionary<string,string> DistressSignalText=new Dictionary<string,string>(StringComparer.Ordinal){
    {"!!!WARNING!!!","!!!경고!!!"},{"Ship receiving data...","함선 데이터 수신 중..."},{"Distress signal received:","조난 신호 수신:"},
    {"This is an automated message","자동 발신 메시지입니다."},{"Autopilot ship in critical condition","자동항법 함선 상태 위급"},
    {"Crew status:","승무원 상태:"},{"Autopilot status:","자동항법 상태:"},{"Navigation status:","항법 상태:"},
    {"Unresponsive","응답 없음"},{"This ship requires immediate assistance","이 함선은 즉각적인 지원이 필요합니다."},
    {"AUTOPILOT SHIP ON COLLISION COURSE","경고: 자동항법 함선 충돌 경로 진입"},{"ESTIMATED TIME BEFORE IMPACT:","충돌까지 남은 예상 시간:"},
    {"29 DAYS","29일"},{"29 HELP","29 살려 줘"},{"Save us","우릴 구해 줘"},{"He's crazy","그 사람 미쳤어"},
    {"Don't trust him\n","그 사람을 믿지 마\n"},
    {"Irreversible damage approaches","돌이킬 수 없는 피해가 임박했습니다."},{"ABANDON ALL HOPE","모든 희망을 버려라"},
    {"Please","제발"},{"All hope is lost","이제 희망은 없어"},{"You abandoned us","너희가 우릴 버렸어"},
    {"No one is coming","아무도 오지 않아"},{"No one can hear us","아무도 우리 목소리를 듣지 못해"},
    {"Why","왜"},{"This is the end","이제 끝이야"},{"Hide\n","숨어\n"},{"- DAYS","- 일"},
    {"GOD IS DEAD","신은 죽었다"},{"Goodbye","안녕"},
    {"Always someone watching from above","위에선 언제나 누군가 보고 있어"},
    {"Once we're dust","우리가 먼지가 되고 나면"},{"The end is near","끝이 다가온다"},
    {"Est mat d im act l cat on: \n132-Trite","충  예  지  :\n132-Trite"},
    {"C llision imp ct in # ho rs","충  까지 #시  남음"},{"Pr pare for des ruction","파  에 대비하라"},{"A andon h pe","희  을 버려라"},
    {"Th re is no retu n","돌아갈 수  어"},{"god ab ndoned us","신이 우릴 버  다"},{"You have forsaken us\n","너희가 우릴 저버렸어\n"},
    {"Goodbye\n","안녕\n"}
};
/// <summary>
/// Leading spaces are part of several keys. The single "I" entry matches only a string that is
/// exactly "I".
/// </summary>
static readonly Dictionary<string,string> OldredScreenText=new Dictionary<string,string>(StringComparer.Ordinal){
    {"      BG IG, A System-Act Ally","      BG IG, System-Act의 동반자"},{"      Copyright (C) 2084-2108, Halden Electronics Inc.","      저작권 (C) 2084-2108, Halden Electronics Inc."},
    {"CPU Type      :     BORSON 300 CPU at 2500 MHz","CPU 유형      :     BORSON 300 CPU / 2500 MHz"},{"Memory test  :      4521586K OK","메모리 검사  :      4521586K 정상"},
    {"Boot Distributioner Application v0.04","부팅 프로그램 Distributioner v0.04"},{"Copyright (C) 2107 Distributioner","저작권 (C) 2107 Distributioner"},
    {"    Detecting Sting X ROM","    Sting X ROM 감지 중"},{"    Detecting Web LNV Extender","    Web LNV Extender 감지 중"},{"    Detecting Heartbeats OK","    심박 감지 정상"},
    {"UTGF Device Listening...","UTGF 장치 신호 대기 중..."},{"Body   ID   Neural   Device Class","본체   ID   신경 ID   장치 등급"},
    {"Detecting difficulties...","문제 감지 중..."},{"Running reboot diagnostic...","재시작 진단 중..."},
    {"UNABLE TO START.","시작할 수 없습니다."},{"PLEASE FIX ISSUES","문제를 해결하십시오."},
    {"I BELIEVE IN YOU","난 널 믿어"},{"I promise that ","약속할게. "},{"I'm going.","갈 거야."},
    {"I'm not staying there","거기 남지 않을 거야"},{"I promise that.","약속할게."},{"I","난"}
};
static readonly Dictionary<string,string> BerunahCutsceneText=new Dictionary<string,string>(StringComparer.Ordinal){
    {"I was there","나는 거기에 있었다"},
    {"Whispering in the shadows","그림자 속에서 속삭이며"},
    {"It only took one weak mind","나약한 정신 하나면 충분했다"},
    {"I sought to become all","나는 모든 것이 되고자 했다"},
    {"To feel the universe","우주를 느끼고"},
    {"To bend it to my will","내 뜻대로 굴복시키고"},
    {"To tear the weak apart","약한 자들을 찢어발기고"},
    {"To rid it of inferior beings","열등한 존재들을 우주에서 지워 버리고자 했다"},
    {"They were no more","그들은 고작"},
    {"Than a grain of sand on the beach of time","시간의 해변에 놓인 모래 한 알에 불과했다"},
    {"I am complete","나는 완전해졌다"},
    {"The universe was always mine","우주는 처음부터 내 것이었다"},
    {"To conquer","내가 정복할 곳이었다"}
};
/// <summary>
/// Case-insensitive. Both "Grand Armory" and "GrandArmoryFlow" are listed, so either name resolves.
/// </summary>
static readonly Dictionary<string,string> SimulationDungeonNames=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase){
    {"AquaticDungeonFlow","아틀란티스 성채"},{"CarnivalFlow","카니발"},{"LabFlow","드레드랩"},{"ExpandedFacility","확장 시설"},{"Level3ButCoolFlowRenewed","확장 폐광"},
    {"FracturedComplexFlow","파손된 단지"},{"Grand Armory","대형 무기고"},{"GrandArmoryFlow","대형 무기고"},{"GreenhouseFlow","온실"},{"MuseumInteriorFlow","미술관"},{"DeepSewersFlow","깊은 하수도"},{"SpookyManorFlow","음산한 저택"},
    {"RubberRoomsFlow","고무벽 격리실"},{"Toy Store","장난감 가게"}
};
/// <summary>
/// Captures the rest of any line that starts with "Simulating arrival to ". For example,
/// "Simulating arrival to Titan" yields "Titan".
/// </summary>
static readonly Regex SimulationDestination=new Regex(@"(?m)^Simulating arrival to (?<planet>[^\r\n]+)");
/// <summary>
/// For example, "* Museum   // 40%" captures "Museum". The lazy match stops before the spaces, and
/// at least one space or tab must come before "//".
/// </summary>
static readonly Regex SimulationStructure=new Regex(@"(?m)^\* (?<name>[^\r\n]+?)(?=[ \t]+//)");
static readonly Dictionary<string,string> WesleyTerminalLines=ReadTerminalTable("WesleyTerminalLines.tsv");
/// <summary>
/// Splits each non-blank line into leading whitespace, text and trailing whitespace. For example, "
/// Hello  \r" gives "  ", "Hello" and "  ". Blank lines never match because the text must start
/// with a non-space character.
/// </summary>
static readonly Regex TerminalLine=new Regex(@"(?m)^(?<leading>[ \t]*)(?<text>\S[^\r\n]*?)(?<trailing>[ \t]*)(?=\r?$)");
static readonly Dictionary<string,string> WesleyStoryLogTitles=ReadTerminalTable("WesleyStoryLogTitles.tsv");
    }
}
