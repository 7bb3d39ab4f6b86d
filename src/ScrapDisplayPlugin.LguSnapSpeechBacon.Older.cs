/*
 * Installs Harmony patches that adapt other mods' terminal, tooltip, HUD and audio output, and
 * skips each one when a reflection lookup cannot find the target mod's type or method. LGU
 * application text is rebuilt into TMP position columns. A depth counter, raised by a prefix and
 * lowered by a finalizer, tells the patched WrapText to leave that text unwrapped. Korean aliases
 * typed at the terminal are rewritten to "lgu" before the game parses them. Lethal Snap tooltips,
 * the Brutal HUD key letter and BaconTerminal pages and settings are translated or refitted after
 * their original code runs. Routed event speech is tracked with its start time and pitch so
 * subtitles can follow the nearest playing clip.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using DunGen;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using HarmonyLib;
using GameNetcodeStuff;
using Object = UnityEngine.Object;
using LCKP;

namespace IXRARO {
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin {
        void PatchLguTerminalLayout(Harmony harmony) {
            // The exact five-parameter WrapText overload is required; without it no LGU
            // application is patched, because its text would still be wrapped by the original.
            Type tools=AccessTools.TypeByName("InteractiveTerminalAPI.Util.Tools");
            MethodInfo wrap=tools==null?null:AccessTools.Method(tools,"WrapText",new[]{typeof(string),typeof(int),typeof(string),typeof(string),typeof(bool)});
            if(wrap==null) return;
            HashSet<MethodInfo> targets=new HashSet<MethodInfo>();
            foreach(string name in new[]{"UpgradeStoreApplication","ContractApplication","ConvertPlayerCreditApplication","TradePlayerCreditsApplication"}) {
                Type application=AccessTools.TypeByName("MoreShipUpgrades.UI.Application."+name);
                MethodInfo getText=application==null?null:AccessTools.Method(application,"GetApplicationText");
                // The HashSet skips a GetApplicationText that has already been patched, for
                // example when two application types resolve to the same inherited method, so it
                // never gets a second prefix, postfix and finalizer.
                if(getText==null||getText.ContainsGenericParameters||!targets.Add(getText)) continue;
                harmony.Patch(getText,
                    prefix:new HarmonyMethod(typeof(ScrapDisplayPlugin),"BeginLguTerminalLayout"),
                    postfix:new HarmonyMethod(typeof(ScrapDisplayPlugin),"FormatLguApplicationText"),
                    finalizer:new HarmonyMethod(typeof(ScrapDisplayPlugin),"EndLguTerminalLayout"));
            }
            // WrapText is patched only when at least one application method was patched, since
            // only those prefixes ever raise the depth counter that enables the wrap override.
            if(targets.Count==0) return;
            harmony.Patch(wrap,prefix:new HarmonyMethod(typeof(ScrapDisplayPlugin),"WrapLguTerminalText"));
            Logger.LogInfo("LGU terminal layout: proportional-font columns and natural wrapping enabled.");
        }

        /// <summary>
        /// The out state records whether this call raised the counter, so the matching finalizer
        /// lowers it only in that case and nesting stays balanced.
        /// </summary>
        static void BeginLguTerminalLayout(object __instance,out bool __state) {
            __state=IsLguApplication(__instance);
            if(__state) lguTerminalRenderDepth++;
        }
        /// <summary>
        /// As a finalizer this also runs when GetApplicationText throws, so an exception cannot
        /// leave the counter raised and disable wrapping for the rest of the game.
        /// </summary>
        static void EndLguTerminalLayout(bool __state) { if(__state) lguTerminalRenderDepth--; }
        /// <summary>
        /// While any LGU application is rendering, this skips the original wrapping and returns the
        /// text with exactly one trailing newline ensured; "abc" becomes "abc\n", null becomes
        /// "\n", and outside rendering the original runs.
        /// </summary>
        static bool WrapLguTerminalText(string __0,ref string __result) {
            if(lguTerminalRenderDepth==0) return true;
            string text=__0??"";
            __result=text.EndsWith("\n",StringComparison.Ordinal)?text:text+"\n";
            return false;
        }
        static void FormatLguApplicationText(object __instance,ref string __result) {
            // Upgrade detail screens get three leading blank lines and every other LGU screen gets
            // two.
            if(IsLguApplication(__instance)) __result=FormatLguTerminalText(__result,IsLguUpgradeDetailScreen(__instance)?3:2);
        }
        /// <summary>
        /// The exact full-name match excludes subclasses. The method returns true only when
        /// currentScreen is set and is a different object from what currentPage.GetCurrentScreen()
        /// returns; missing fields or null values give false.
        /// </summary>
        static bool IsLguUpgradeDetailScreen(object application) {
            if(application==null||application.GetType().FullName!="MoreShipUpgrades.UI.Application.UpgradeStoreApplication") return false;
            Type type=application.GetType();
            FieldInfo current=AccessTools.Field(type,"currentScreen");
            FieldInfo page=AccessTools.Field(type,"currentPage");
            object screen=current==null?null:current.GetValue(application);
            object currentPage=page==null?null:page.GetValue(application);
            if(screen==null||currentPage==null) return false;
            MethodInfo isUpgradeScreen=AccessTools.Method(currentPage.GetType(),"GetCurrentScreen");
            return isUpgradeScreen!=null&&!ReferenceEquals(screen,isUpgradeScreen.Invoke(currentPage,null));
        }
        static string FormatLguTerminalText(string text) { return FormatLguTerminalText(text,2); }
        /// <summary>
        /// The text is rebuilt line by line. Box Drawing characters (U+2500–U+257F) are removed and
        /// each line is trimmed.
        /// </summary>
        static string FormatLguTerminalText(string text,int topBlankLines) {
            if(string.IsNullOrEmpty(text)) return text;
            System.Text.StringBuilder output=new System.Text.StringBuilder();
            bool previousWasBlank=true;
            foreach(string rawLine in text.Replace("\r\n","\n").Split('\n')) {
                string withoutGlyphs=Regex.Replace(rawLine,@"[\u2500-\u257F]","").Trim();
                string withoutTags=LguLayoutTags.Replace(withoutGlyphs,"").Trim();
                // A line is treated as blank when, after tags are stripped, it is empty or holds
                // only "-", "+", "=", "|" and spaces. Runs of such lines collapse to one empty
                // line, and leading ones are dropped because previousWasBlank starts true.
                if(withoutTags.Length==0||Regex.IsMatch(withoutTags,@"^[-+=| ]+$")) {
                    if(!previousWasBlank) output.AppendLine();
                    previousWasBlank=true;
                    continue;
                }
                // Matching runs on the tag-bearing text, so the name, levels and price groups keep
                // their markup and are placed at TMP column stops of 2%, 60% and 82% instead of
                // being aligned with spaces.
                Match menu=LguMenuColumns.Match(withoutGlyphs);
                if(menu.Success) output.Append("<pos=2%>")
                    .Append(menu.Groups["name"].Value).Append("<pos=60%>")
                    .Append(menu.Groups["levels"].Value).Append("<pos=82%>")
                    .Append(menu.Groups["price"].Value).AppendLine();
                else output.AppendLine(withoutGlyphs);
                previousWasBlank=false;
            }
            // Trimming strips both \r and \n from the ends before the fixed number of leading
            // newlines and a single trailing newline are added. For example, "┌─┐", "A", "", "",
            // "B" with 2 gives two newlines, "A", one empty line, "B" and a final newline.
            return new string('\n',topBlankLines)+output.ToString().Trim('\r','\n')+"\n";
        }
        static string NormalizeLguTerminalCommand(string input) {
            if(string.IsNullOrEmpty(input)) return input;
            // Normalize() puts the input in Unicode form C, so composed and decomposed Hangul
            // forms of the three aliases both match; the comparison ignores surrounding spaces,
            // but unmatched input is returned untrimmed.
            switch(input.Trim().Normalize()) {
                case "업그레이드": case "업그": case "업글": return "lgu";
            }
            return input;
        }
        static string TranslateLguHelpHeading(string text) {
            return string.IsNullOrEmpty(text)?text:LguHelpHeading.Replace(text,
                match=>match.Groups["indent"].Value+">업그레이드 [LGU]");
        }
        void PatchLguTerminalCommands(Harmony harmony) {
            if(AccessTools.TypeByName("MoreShipUpgrades.UI.Application.UpgradeStoreApplication")==null) return;
            foreach(string name in new[]{"OnSubmit","ParsePlayerSentence"}) {
                // Priority 800 is Harmony's First, so this prefix runs ahead of other prefixes on
                // both entry points. A second pass over already normalized input changes nothing,
                // because "lgu" maps to itself.
                harmony.Patch(AccessTools.Method(typeof(Terminal),name),
                    prefix:new HarmonyMethod(typeof(ScrapDisplayPlugin),nameof(NormalizeSubmittedLguInput)){priority=800});
            }
            Type help=AccessTools.TypeByName("MoreShipUpgrades.UI.TerminalNodes.HelpTerminalNode");
            MethodInfo registration=help==null?null:AccessTools.Method(help,"SetupLGUHelpCommand");
            if(registration!=null) harmony.Patch(registration,postfix:new HarmonyMethod(typeof(ScrapDisplayPlugin),nameof(TranslateLguHelpRegistration)));
            Logger.LogInfo("LGU terminal commands: submitted input aliases enabled; help heading localized.");
        }
        static void NormalizeSubmittedLguInput(Terminal __instance) {
            // Input is left alone when the terminal is not in use or has no input field, or when
            // the current node accepts arbitrary text, so free-form entries are never rewritten.
            if(__instance==null||!__instance.terminalInUse||__instance.screenText==null||
                (__instance.currentNode!=null&&__instance.currentNode.acceptAnything)) return;
            // The typed command is the last textAdded characters of the screen text; if textAdded
            // is zero or longer than the text, it becomes empty and the alias check returns early.
            string screen=__instance.screenText.text??"",typed=__instance.textAdded>0&&__instance.textAdded<=screen.Length
                ?screen.Substring(screen.Length-__instance.textAdded):"";
            string normalized=NormalizeLguTerminalCommand(typed);
            if(normalized==typed) return;
            // Replace the translated characters with ASCII before the game performs its
            // normal lower-case/verb/noun parsing.  The cursor remains at the input end.
            string fixedScreen=screen.Substring(0,screen.Length-typed.Length)+normalized;
            // The non-notifying setter rewrites the field without raising its change events.
            // textAdded is then set to the new length, so the game reads the full ASCII command;
            // "업글" with textAdded 2 becomes "lgu" with textAdded 3.
            __instance.screenText.SetTextWithoutNotify(fixedScreen);
            __instance.textAdded=normalized.Length;
            __instance.screenText.stringPosition=fixedScreen.Length;
            if(!ReferenceEquals(instance,null)) instance.Logger.LogInfo("LGU terminal alias submitted: "+typed.Trim()+" -> "+normalized);
        }
        static void TranslateLguHelpRegistration(TerminalNode __0) {
            if(__0!=null) __0.displayText=TranslateLguHelpHeading(__0.displayText);
        }
        void PatchLethalSnapControls(Harmony harmony) {
            if(AccessTools.TypeByName("LethalSnapProject.Behaviour.PolaroidItem")==null) return;
            // The prefix translates the item's tooltip array before the game copies it to the HUD.
            // The postfix runs at priority 0 (Harmony's Last) and retranslates the HUD lines after
            // any other postfix has written them.
            harmony.Patch(AccessTools.Method(typeof(GrabbableObject),"SetControlTipsForItem"),
                prefix:new HarmonyMethod(typeof(ScrapDisplayPlugin),nameof(TranslateSnapItemTooltips)),
                postfix:new HarmonyMethod(typeof(ScrapDisplayPlugin),nameof(TranslateSnapControlLines)){priority=0});
            Logger.LogInfo("Lethal Snap controls: camera and printed picture tooltips localized.");
        }
        static bool IsLethalSnapControlItem(GrabbableObject item) {
            if(item==null) return false;
            // The inheritance chain is walked by type name, so subclasses of either item also
            // match without referencing their assembly.
            for(Type type=item.GetType();type!=null;type=type.BaseType) {
                if(type.FullName=="LethalSnapProject.Behaviour.PolaroidItem"||
                   type.FullName=="LethalSnapProject.Behaviour.PictureItem") return true;
            }
            return false;
        }
        static string TranslateSnapControlText(string text) {
            if(string.IsNullOrEmpty(text)) return text;
            // Only the label before the first colon is looked up, after trimming. "X : [LMB]" with
            // X in the table becomes the translation followed by ": [LMB]", so whitespace before
            // the colon is dropped; text without a colon or with an unknown label is returned
            // unchanged.
            int colon=text.IndexOf(':');
            if(colon<0) return text;
            string translated;
            return LethalSnapControlText.TryGetValue(text.Substring(0,colon).Trim(),out translated)
                ?translated+text.Substring(colon):text;
        }
        static void TranslateSnapItemTooltips(GrabbableObject __instance) {
            if(!IsLethalSnapControlItem(__instance)||
                __instance.itemProperties==null||__instance.itemProperties.toolTips==null) return;
            // The array belongs to itemProperties and is overwritten in place, so every object
            // sharing those properties sees the translated tips.
            string[] tips=__instance.itemProperties.toolTips;
            for(int i=0;i<tips.Length;i++) tips[i]=TranslateSnapControlText(tips[i]);
        }
        static void TranslateSnapControlLines(GrabbableObject __instance) {
            if(!IsLethalSnapControlItem(__instance)) return;
            HUDManager hud=HUDManager.Instance;
            if(hud==null||hud.controlTipLines==null) return;
            foreach(TextMeshProUGUI line in hud.controlTipLines) {
                if(line!=null) line.text=TranslateSnapControlText(line.text);
            }
        }
        void PatchBrutalHudTypography(Harmony harmony) {
            Type brutalUi=AccessTools.TypeByName("BrutalCompanyMinus.UI");
            MethodInfo start=brutalUi==null?null:AccessTools.Method(brutalUi,"Start");
            brutalHudKeyLetter=brutalUi==null?null:AccessTools.Field(brutalUi,"letter");
            // The letter field is kept in a static so the postfix can read it; without both Start
            // and that field nothing is patched.
            if(start==null||brutalHudKeyLetter==null) return;
            harmony.Patch(start,postfix:new HarmonyMethod(typeof(ScrapDisplayPlugin),nameof(FitBrutalHudKeyLetter)));
            Logger.LogInfo("Brutal HUD typography: key indicator fitting installed.");
        }
        static void FitBrutalHudKeyLetter(object __instance) {
            TextMeshProUGUI letter=brutalHudKeyLetter==null?null:brutalHudKeyLetter.GetValue(__instance) as TextMeshProUGUI;
            if(letter==null) return;
            RectTransform rect=letter.rectTransform;
            // The text rect is stretched to fill its parent, inset by 2 units on each side, before
            // its size is measured.
            rect.anchorMin=Vector2.zero; rect.anchorMax=Vector2.one; rect.pivot=new Vector2(0.5f,0.5f);
            rect.offsetMin=new Vector2(2f,2f); rect.offsetMax=new Vector2(-2f,-2f);
            // The maximum font size is 80% of the smaller side, capped at 32 and raised to at
            // least 12; a 30×20 rect gives 16, a 10×10 rect gives 12, and a rect with no size yet
            // gives 32.
            float width=rect.rect.width,height=rect.rect.height,size=width>0f&&height>0f
                ?Mathf.Min(32f,Mathf.Min(width,height)*0.8f):32f; size=Mathf.Max(12f,size);
            letter.margin=Vector4.zero; letter.enableWordWrapping=false;
            // Auto-sizing can shrink the letter down to 8 when its text does not fit at the
            // computed maximum.
            letter.enableAutoSizing=true; letter.fontSizeMin=8f; letter.fontSizeMax=size; letter.fontSize=size;
            letter.alignment=TextAlignmentOptions.Center; letter.overflowMode=TextOverflowModes.Overflow;
            letter.SetAllDirty();
            if(!ReferenceEquals(instance,null)) instance.Logger.LogInfo("Brutal HUD typography: fitted key indicator '"+letter.text+"'.");
        }

        static Camera SelectSubtitleCamera(Camera gameplayCamera) {
            // The cutscene camera is only used while a cutscene is actually playing.
            if(gameplayCamera!=null&&gameplayCamera.isActiveAndEnabled) return gameplayCamera;
            // The cutscene manager is reached only through cached reflection getters, so a missing
            // getter, a missing manager or a cutscene that is not playing all yield null.
            object manager=subtitleCutsceneInstance==null?null:
                subtitleCutsceneInstance.Invoke(null,null);
            if(manager==null||subtitleCutscenePlaying==null||
                subtitleCutsceneCamera==null||!(bool)subtitleCutscenePlaying.Invoke(manager,null)) return null;
            Camera cutsceneCamera=subtitleCutsceneCamera.Invoke(manager,null) as Camera;
            return cutsceneCamera!=null&&cutsceneCamera.isActiveAndEnabled?cutsceneCamera:null;
        }
        void InitializeEventAudioSubtitles(Harmony harmony) {
            Type cutscenes=AccessTools.TypeByName("LCCutscene.CutsceneManager");
            if(cutscenes!=null) {
                // The getters are cached only when the cutscene type exists; otherwise they stay
                // null and SelectSubtitleCamera never uses a cutscene camera.
                subtitleCutsceneInstance=AccessTools.PropertyGetter(cutscenes,"Instance");
                subtitleCutsceneCamera=AccessTools.PropertyGetter(cutscenes,"CutsceneCamera");
                subtitleCutscenePlaying=AccessTools.PropertyGetter(cutscenes,"cutscenePlaying");
            }
            Type sound=AccessTools.TypeByName("WesleysInteriorTools.Features.PlayerSpecificSound");
            MethodInfo pick=sound==null?null:AccessTools.Method(sound,"PickAudioToPlay");
            if(pick!=null) harmony.Patch(pick,transpiler:new HarmonyMethod(typeof(ScrapDisplayPlugin),nameof(EventSpeechTranspiler)));
        }

        static IEnumerable<CodeInstruction> EventSpeechTranspiler(IEnumerable<CodeInstruction> instructions) {
            foreach(CodeInstruction instruction in instructions) yield return instruction;
        }
        static void PlayEventSpeech(AudioSource source,AudioClip clip) {
            source.PlayOneShot(clip);
            // The clip always plays. It is tracked only when its name has a subtitle route, and a
            // source with a destroyed object or an earlier tracked entry is removed first, so each
            // source keeps at most one entry.
            if(ReferenceEquals(instance,null)||clip==null||!instance.routeAudioSubtitles.ContainsKey(AudioSubtitleKey(clip.name))) return;
            instance.eventSpeech.RemoveAll(speech=>speech.Source==null||speech.Source==source);
            instance.eventSpeech.Add(new EventSpeech{Source=source,Clip=clip,
                Start=Time.unscaledTime,Pitch=Mathf.Abs(source.pitch)});
        }
        bool TrySelectEventSpeech(Camera camera,float competingDistance,out string text,out string clipName) {
            text=""; clipName="";
            float selectedDistance=competingDistance;
            // The loop runs backwards so RemoveAt does not skip entries; it starts with the newest
            // and ends with the oldest.
            for(int i=eventSpeech.Count-1;i>=0;--i) {
                EventSpeech speech=eventSpeech[i];
                // Elapsed time is scaled by pitch; a clip started 2 seconds ago at pitch 1.5 is
                // read at 3 seconds.
                float seconds=(Time.unscaledTime-speech.Start)*speech.Pitch;
                if(speech.Source==null||speech.Clip==null||!speech.Source.isActiveAndEnabled||
                    !speech.Source.isPlaying||seconds>=speech.Clip.length) { eventSpeech.RemoveAt(i); continue; }
                // Sources with a spatial blend at or below 0.001 are treated as at distance 0 and
                // beat any positional source. Others use squared distance, so competingDistance
                // must also be squared, and camera must be non-null when one remains.
                float distance=speech.Source.spatialBlend<=0.001f?0f:
                    (speech.Source.transform.position-camera.transform.position).sqrMagnitude;
                WesleySubtitleTrack track;
                // Because only a greater distance is rejected, an entry visited later at an equal
                // distance replaces the earlier one; among ties the oldest entry wins.
                if(distance>selectedDistance||!routeAudioSubtitles.TryGetValue(AudioSubtitleKey(speech.Clip.name),out track)) continue;
                selectedDistance=distance; clipName=speech.Clip.name;
                text=track.TextAt(seconds);
            }
            return clipName.Length>0;
        }
        void PatchBaconTerminal(Harmony harmony) {
            PluginInfo baconInfo;
            // The patches apply only when a plugin with the GUID "baconterminal" is loaded and has
            // an instance.
            if(!Chainloader.PluginInfos.TryGetValue("baconterminal",out baconInfo)||baconInfo.Instance==null) return;
            Type terminalLook=AccessTools.TypeByName("BaconTerminal.TerminalLook");
            MethodInfo modern=terminalLook==null?null:AccessTools.PropertyGetter(terminalLook,"ModernPages");
            if(modern==null) return;
            // CreateDelegate binds the ModernPages getter as a static Func<bool>; it requires a
            // static getter with no parameters that returns bool, and the setting is read again on
            // each call.
            baconModernPages=(Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>),modern);
            baconTerminalText=ReadTerminalTable("BaconTerminalText.tsv");
            // Keys are sorted longest first because regex alternation takes the first alternative
            // that matches, so a longer phrase wins over a key that is its prefix. Regex.Escape
            // keeps key text literal, and the lookarounds prevent matches inside longer words or
            // identifiers.
            baconTerminalPhrases=new Regex(@"(?<![A-Za-z0-9_])(?:"+String.Join("|",
                baconTerminalText.Keys.OrderByDescending(key=>key.Length).Select(Regex.Escape).ToArray())+@")(?![A-Za-z0-9_])",
                RegexOptions.CultureInvariant);
            // The flag is set only after the table and regex exist, since BaconModernPagesEnabled
            // checks it before the delegate is used.
            baconTerminalInstalled=true;
            TerminalUtilsOptions["bonus"]="보너스";
            string[] outputMethods={"ModernPages.MoonsPage","ModernPages.StorePage","TerminalHelp.Text",
                "TerminalHelp.MoonPageLines","RouteDetails.Selling","RouteDetails.SellingMoons","RouteDetails.Loot",
                "RouteDetails.DayLength","LevelLoaderDetails.Interiors","WeatherMultiplierDisplay.BonusText",
                "WeatherMultiplierDisplay.DangerLine","WeatherLook.BonusIcons","ShipScreen.Colored"};
            foreach(string full in outputMethods) {
                int dot=full.IndexOf('.');
                Type type=AccessTools.TypeByName("BaconTerminal."+full.Substring(0,dot));
                MethodInfo method=type==null?null:AccessTools.Method(type,full.Substring(dot+1));
                // Each entry is split at its first dot into type and method name; any entry that
                // is missing or does not return a string is skipped, because the postfix rewrites
                // a string result.
                if(method==null||method.ReturnType!=typeof(string)) continue;
                // Priority 0 makes this postfix run last, so it translates the final text after
                // other postfixes. The table transpiler is attached only to ModernPages methods.
                harmony.Patch(method,postfix:new HarmonyMethod(typeof(ScrapDisplayPlugin),nameof(TranslateBaconOutput)){priority=0},
                    transpiler:full.StartsWith("ModernPages.",StringComparison.Ordinal)?
                        new HarmonyMethod(typeof(ScrapDisplayPlugin),nameof(BaconTableTranspiler)):null,
                    finalizer:null);
            }
            Type modern32=AccessTools.TypeByName("BaconTerminal.ModernPages");
            MethodInfo fit=modern32==null?null:AccessTools.Method(modern32,"Fit");
            // The name argument is translated before Fit runs, so fitting works on the translated
            // text.
            if(fit!=null) harmony.Patch(fit,prefix:new HarmonyMethod(typeof(ScrapDisplayPlugin),
                nameof(TranslateBaconNameBeforeFit)));
            Type settingsRows=AccessTools.TypeByName("BaconTerminal.SettingsRows");
            MethodInfo addToSettings=settingsRows==null?null:AccessTools.Method(settingsRows,"AddToSettings");
            if(addToSettings!=null) harmony.Patch(addToSettings,postfix:new HarmonyMethod(
                typeof(ScrapDisplayPlugin),nameof(TranslateBaconSettings)));
            Logger.LogInfo("BaconTerminal compatibility: Korean pages, settings, safe symbols and table columns enabled.");
        }
        static bool BaconModernPagesEnabled() {
            return baconTerminalInstalled&&baconModernPages!=null&&baconModernPages();
        }
        static void TranslateBaconOutput(System.Reflection.MethodBase __originalMethod,ref string __result) {
            if(__originalMethod.DeclaringType.FullName=="BaconTerminal.ModernPages"&&__originalMethod.Name=="StorePage")
                __result=SpaceBaconStoreSections(__result);
            __result=TranslateBaconText(__result);
        }
        static string SpaceBaconStoreSections(string text) {
            if(String.IsNullOrEmpty(text)) return text;
            List<string> output=new List<string>();
            bool first=true;
            foreach(string line in text.Split('\n')) {
                // Only a section heading laid out at the 2% and 54% column stops counts; every
                // other line is copied unchanged.
                if(Regex.IsMatch(line,"<pos=2%>(?:ITEMS|VEHICLES|UNLOCKABLES|DECORATIONS|SUITS)<pos=54%>")) {
                    if(!first) {
                        while(output.Count>0&&String.IsNullOrWhiteSpace(output[output.Count-1])) output.RemoveAt(output.Count-1);
                        output.Add("");
                    }
                    first=false;
                }
                output.Add(line);
            }
            return String.Join("\n",output.ToArray());
        }
        static void TranslateBaconNameBeforeFit(ref string __0) {
            string translated;
            // An exact entry in Names takes precedence over product-label translation; moon
            // translation then applies to whichever result remains, when enabled in the config.
            if(Names.TryGetValue(__0,out translated)) __0=translated;
            else __0=TranslateProductLabel(__0);
            if(translateMoonNames.Value) __0=TranslateMoonLabel(__0);
        }
    }
}
