/*
 * Harmony transpilers that rewrite the IL of game and companion-mod methods so that Korean text
 * passes through. Three of them send an existing call to a static method of this plugin, and one
 * turns a read of the storyBodyText field into a call. The other two swap string literals inside a
 * scroll regex and a distress countdown. Each one streams the instructions, edits only the ones
 * that match and passes every other instruction through unchanged.
 */
using System.Runtime.CompilerServices;
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Collections;
using LCKP;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using System.Reflection.Emit;
using UnityEngine.UI;
using System.Reflection;
using LethalLevelLoader;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {

        private static IEnumerable<CodeInstruction> TerminalUtilsInputTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo RemovePunctuation = AccessTools.Method(typeof(Terminal), nameof(Terminal.RemovePunctuation), new Type[] { typeof(string) });
            MethodInfo newMethod = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslateTerminalUtilsInput));
            foreach (var instruction in instructions)
            {
                // The static object.Equals tolerates instructions whose operand is null, and it
                // matches the resolved Terminal.RemovePunctuation(string) overload exactly.
                if (Equals(instruction.operand, RemovePunctuation))
                {
                    var newInstruction = new CodeInstruction(OpCodes.Call, newMethod);
                    // Branch labels move onto the new call so that jumps which targeted the old
                    // call still land here. The old instruction itself is never yielded.
                    newInstruction.labels.AddRange(instruction.labels);
                    instruction.labels.Clear();

                    yield return newInstruction;

                    continue;
                }

                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> TerminalUtilsScrollTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (var instruction in instructions)
            {
                // Only ldstr literals are inspected. For every other opcode, text stays null and
                // the instruction passes through untouched.
                string text = instruction.opcode == OpCodes.Ldstr ? instruction.operand as string : null;
                // An ordinal prefix check limits the edit to the scroll regex, so other literals
                // that happen to contain A-Za-z0-9 are left alone.
                if (text != null
                    && text.StartsWith(@"(?>\n{1,2}|)[A-Za-z0-9", StringComparison.Ordinal))
                {
                    // The ASCII class becomes the Unicode letter and number categories. For
                    // example, [A-Za-z0-9] turns into [\p{L}\p{N}], which lets Hangul characters
                    // match as word characters.
                    instruction.operand = text.Replace("A-Za-z0-9", @"\p{L}\p{N}");
                }

                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> BrutalTipTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo ogMethod = AccessTools.Method(typeof(HUDManager), nameof(HUDManager.DisplayTip), new Type[] { typeof(string), typeof(string), typeof(bool), typeof(bool), typeof(string) });
            MethodInfo newMethod = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(WriteBrutalTip));
            foreach (var instruction in instructions)
            {
                // The DisplayTip receiver is still on the stack when callvirt becomes a static
                // call. WriteBrutalTip therefore gets the HUDManager first, followed by the five
                // original arguments.
                if (instruction.opcode == OpCodes.Callvirt && Equals(instruction.operand, ogMethod))
                {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = newMethod;
                }
                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> BrutalPanelTextTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo ogMethod = AccessTools.PropertySetter(typeof(TMP_Text), nameof(TMP_Text.text));
            MethodInfo newMethod = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(WriteBrutalPanelText));
            foreach (var instruction in instructions)
            {
                // As with the tip, the TMP_Text instance and the new string stay on the stack.
                // WriteBrutalPanelText receives them as its two arguments, in that order.
                if (instruction.opcode == OpCodes.Callvirt && Equals(instruction.operand, ogMethod))
                {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = newMethod;
                }

                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> StoryLogBodyTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo newMethod = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(ReadTranslatedStoryBody));

            foreach (var instruction in instructions)
            {
                // ldfld pops the owning object and pushes the field. After the swap,
                // ReadTranslatedStoryBody takes that object as its argument, and its return value
                // replaces the field value.
                if (instruction.opcode == OpCodes.Ldfld
                    && Equals(instruction.operand, storyBodyText))
                {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = newMethod;
                }

                yield return instruction;
            }
        }


        private static IEnumerable<CodeInstruction> TranslateDistressCountdown(IEnumerable<CodeInstruction> instructions)
        {
            foreach (var instruction in instructions)
            {
                if (instruction.opcode == OpCodes.Ldstr)
                {
                    // Only exact literals are replaced. " DAYS" becomes a form without a leading
                    // space, while " HELP" keeps its space.
                    if (Equals(instruction.operand, " DAYS"))
                    {
                        instruction.operand = "일";
                    }
                    else if (Equals(instruction.operand, " HELP"))
                    {
                        instruction.operand = " 살려 줘";
                    }
                }

                yield return instruction;
            }
        }
    }
}
