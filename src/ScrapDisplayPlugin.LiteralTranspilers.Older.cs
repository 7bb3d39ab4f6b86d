/*
 * Harmony transpilers that rewrite the IL instruction streams of patched methods. Each one walks
 * the instructions once and yields them in order, sometimes changing an instruction's operand or
 * opcode in place or emitting new instructions just before or after it. The edits swap string
 * literals, add calls to static helpers of this class, or redirect existing calls to those
 * helpers. Where an instruction is inserted before an existing one, the original's labels move
 * onto the new instruction so branches that targeted the original run the inserted code first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using DunGen;
using Unity.Collections;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using LCKP;
using LethalLevelLoader;

namespace IXRARO {
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin {
        /// <summary>
        /// Each ldstr operand is replaced by scope.Translate's result. Every other instruction
        /// passes through unchanged.
        /// </summary>
        static IEnumerable<CodeInstruction> TranslateStringLiterals(IEnumerable<CodeInstruction> instructions, TranslationScope scope) {
            foreach (CodeInstruction instruction in instructions) {
                if (instruction.opcode == OpCodes.Ldstr)
                    instruction.operand = scope.Translate((string)instruction.operand);
                yield return instruction;
            }
        }

        static IEnumerable<CodeInstruction> PatchReportNotes(IEnumerable<CodeInstruction> instructions) {
            FieldInfo notesField = AccessTools.Field(typeof(EndOfGameStatUIElements), "playerNotesText");
            MethodInfo getText = AccessTools.PropertyGetter(typeof(TMP_Text), "text");
            MethodInfo prepareNotes = AccessTools.Method(typeof(ScrapDisplayPlugin), "PrepareAdvancedReportNotes");
            // Set once playerNotesText is loaded. Only the first TMP_Text.text getter call after
            // that load gets a helper call, and the flag then resets. Getter calls before any such
            // load are left alone.
            bool afterNotes = false;
            foreach (CodeInstruction instruction in instructions) {
                // The original instruction is yielded first, so the inserted call comes right
                // after the getter and takes its string result from the stack.
                yield return instruction;
                if (instruction.opcode == OpCodes.Ldfld && Equals(instruction.operand, notesField))
                    afterNotes = true;
                if (afterNotes && (instruction.opcode == OpCodes.Call || instruction.opcode == OpCodes.Callvirt) && Equals(instruction.operand, getText)) {
                    yield return new CodeInstruction(OpCodes.Call, prepareNotes);
                    afterNotes = false;
                }
            }
        }

        static IEnumerable<CodeInstruction> PatchTerminalUtilsInput(IEnumerable<CodeInstruction> instructions) {
            MethodInfo removePunctuation = AccessTools.Method(typeof(Terminal), "RemovePunctuation", new[] { typeof(string) });
            MethodInfo translateInput = AccessTools.Method(typeof(ScrapDisplayPlugin), "TranslateTerminalUtilsInput");
            foreach (CodeInstruction instruction in instructions) {
                // The translation call is emitted before RemovePunctuation, so it acts on the
                // argument about to be passed. The labels move with it so jumps to the original
                // call still reach the translation first.
                if (Equals(instruction.operand, removePunctuation)) {
                    CodeInstruction translate = new CodeInstruction(OpCodes.Call, translateInput);
                    translate.labels.AddRange(instruction.labels);
                    instruction.labels.Clear();
                    yield return translate;
                }
                yield return instruction;
            }
        }

        static IEnumerable<CodeInstruction> WidenWordPatterns(IEnumerable<CodeInstruction> instructions) {
            foreach (CodeInstruction instruction in instructions) {
                string pattern = instruction.opcode == OpCodes.Ldstr ? instruction.operand as string : null;
                // Only literals with this exact prefix are changed. Every ASCII letter and digit
                // range is swapped for Unicode letter and number categories, so "[A-Za-z0-9]"
                // becomes "[\p{L}\p{N}]".
                if (pattern != null && pattern.StartsWith("(?>\\n{1,2}|)[A-Za-z0-9", StringComparison.Ordinal))
                    instruction.operand = pattern.Replace("A-Za-z0-9", "\\p{L}\\p{N}");
                yield return instruction;
            }
        }

        static IEnumerable<CodeInstruction> PatchEventSound(IEnumerable<CodeInstruction> instructions) {
            MethodInfo playOneShot = AccessTools.Method(typeof(AudioSource), "PlayOneShot", new[] { typeof(AudioClip) });
            MethodInfo playSpeech = AccessTools.Method(typeof(ScrapDisplayPlugin), "PlayEventSpeech");
            foreach (CodeInstruction instruction in instructions) {
                // The opcode becomes Call because the helper is static. The AudioSource receiver
                // and the clip stay on the stack and become its two arguments.
                if (Equals(instruction.operand, playOneShot)) {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = playSpeech;
                }
                yield return instruction;
            }
        }

        static IEnumerable<CodeInstruction> PatchBaconTable(IEnumerable<CodeInstruction> instructions, MethodBase __originalMethod) {
            // A method named "StorePage" gives "Store". Any other name gives "Moons".
            string page = __originalMethod.Name == "StorePage" ? "Store" : "Moons";
            foreach (CodeInstruction instruction in instructions) {
                MethodInfo method = instruction.operand as MethodInfo;
                // Only direct Call instructions to static ModernPages padding methods match.
                if (instruction.opcode == OpCodes.Call && method != null && method.DeclaringType?.FullName == "BaconTerminal.ModernPages" && (method.Name == "PadRight" || method.Name == "PadLeft")) {
                    CodeInstruction pageName = new CodeInstruction(OpCodes.Ldstr, page);
                    pageName.labels.AddRange(instruction.labels);
                    instruction.labels.Clear();
                    yield return pageName;
                    // The page name and a flag (1 for PadRight, 0 for PadLeft) are pushed after
                    // the original arguments. BaconTableCell then receives them as two extra
                    // trailing parameters.
                    yield return new CodeInstruction(method.Name == "PadRight" ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0);
                    instruction.operand = AccessTools.Method(typeof(ScrapDisplayPlugin), "BaconTableCell");
                }
                yield return instruction;
            }
        }

        static IEnumerable<CodeInstruction> TranslateDayLabels(IEnumerable<CodeInstruction> instructions) {
            foreach (CodeInstruction instruction in instructions) {
                if (instruction.opcode == OpCodes.Ldstr) {
                    // Only exact matches of these two literals are replaced. Any other string
                    // stays as it is.
                    if (Equals(instruction.operand, " DAYS"))
                        instruction.operand = "일";
                    else if (Equals(instruction.operand, " HELP"))
                        instruction.operand = " 살려 줘";
                }
                yield return instruction;
            }
        }
    }
}
