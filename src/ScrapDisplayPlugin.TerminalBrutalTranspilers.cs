/*
 * Harmony transpilers that stream each patched method's IL back in order, changing only matching
 * instructions. Some swap string literals, such as a regex character class or countdown suffixes.
 * Others retarget a call or field load to a static method of this class, so each replacement's
 * parameters must match what is already on the stack. The quota transpiler inserts an extra call
 * instead of replacing one.
 */
using BepInEx;
using HarmonyLib;
using LethalLevelLoader;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Only literals beginning with this exact ordinal prefix change:
        /// "(?&gt;\n{1,2}|)[A-Za-z0-9…" becomes "(?&gt;\n{1,2}|)[\p{L}\p{N}…", so letters and
        /// digits of any script, Hangul included, match.
        /// </summary>
        private static IEnumerable<CodeInstruction> TerminalUtilsScrollTranspiler(
            IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                if (instruction.opcode == OpCodes.Ldstr &&
                    instruction.operand is string str &&
                    str.StartsWith("(?>\\n{1,2}|)[A-Za-z0-9", StringComparison.Ordinal))
                {
                    // Replace swaps every occurrence of the ASCII ranges in the literal, not just
                    // the first.
                    instruction.operand = str.Replace("A-Za-z0-9",
                        "\\p{L}\\p{N}");
                }

                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> BrutalTipTranspiler(
            IEnumerable<CodeInstruction> instructions)
        {
            // The overload is looked up by its exact five parameter types; if none matches, the
            // lookup gives null, no operand equals it, and nothing is rewritten.
            MethodInfo displayTip = AccessTools.Method(typeof(HUDManager), nameof(HUDManager.DisplayTip),
                new[] { typeof(string), typeof(string), typeof(bool), typeof(bool), typeof(string) });
            MethodInfo writeBrutalTip = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(WriteBrutalTip));

            foreach (CodeInstruction instruction in instructions)
            {
                if (instruction.opcode == OpCodes.Callvirt && object.Equals(instruction.operand, displayTip))
                {
                    // Call replaces callvirt because WriteBrutalTip is static; the former receiver
                    // stays on the stack as its first argument, followed by the five original
                    // arguments.
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = writeBrutalTip;
                }

                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> BrutalPanelTextTranspiler(
            IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo setText = AccessTools.PropertySetter(typeof(TMPro.TMP_Text), "text");
            MethodInfo writePanelText = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(WriteBrutalPanelText));

            foreach (CodeInstruction instruction in instructions)
            {
                // As with tips, WriteBrutalPanelText receives the TMP_Text instance and then the
                // string that would have been assigned.
                if (instruction.opcode == OpCodes.Callvirt && object.Equals(instruction.operand, setText))
                {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = writePanelText;
                }

                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> StoryLogBodyTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo reader = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(ReadTranslatedStoryBody));

            foreach (CodeInstruction instruction in instructions)
            {
                // ldfld pops the object reference and pushes the field value, so
                // ReadTranslatedStoryBody must take that same reference and return a value of the
                // field's type.
                if (instruction.opcode == OpCodes.Ldfld && object.Equals(instruction.operand, storyBodyText))
                {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = reader;
                }

                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> TranslateDistressCountdown(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction i in instructions)
            {
                if (i.opcode == OpCodes.Ldstr)
                {
                    // The leading space is dropped, so "3" followed by "일" reads as "3일".
                    if (object.Equals(i.operand, " DAYS")) i.operand = "일";
                    else if (object.Equals(i.operand, " HELP")) i.operand = " 살려 줘";
                }
                yield return i;
            }
        }

        private static IEnumerable<CodeInstruction> QuotaCopyTranspiler(
            IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                // Any method named UpdateGenericTextList matches, whatever its declaring type or
                // overload.
                if (instruction.operand is MethodInfo method &&
                    method.Name == "UpdateGenericTextList")
                {
                    // The inserted call runs just before the matched one, so TranslateQuotaText
                    // must consume the top stack value and leave one of the same type.
                    CodeInstruction pageInput = new CodeInstruction(
                        OpCodes.Call,
                        AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslateQuotaText)));
                    // Moving the labels keeps jumps that targeted the original call from skipping
                    // the translation.
                    pageInput.labels.AddRange(instruction.labels);
                    instruction.labels.Clear();
                    yield return pageInput;
                }

                yield return instruction;
            }
        }
    }
}
