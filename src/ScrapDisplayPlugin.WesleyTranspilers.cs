/*
 * Holds Harmony transpilers that rewrite game and mod IL so displayed text goes through this
 * plugin's translation helpers and tables. Some transpilers swap string literals in place when the
 * method is patched. Others insert a call right after an instruction that pushes text, so the
 * translation runs each time the patched code runs. ReplaceRead is a shared helper that turns one
 * field read into a call to a named method of this class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        private static IEnumerable<CodeInstruction> RecipeTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            // Each original instruction is yielded first, so an inserted call acts on the value it
            // just pushed and any labels stay on the original instruction.
            foreach (CodeInstruction code in instructions)
            {
                FieldInfo field = code.operand as FieldInfo;
                MethodInfo method = code.operand as MethodInfo;
                yield return code;
                // Matches by method name only, so every direct call to any getNameOfIngredient in
                // the patched body gets its result passed through TranslateCraftingText.
                if (code.opcode == OpCodes.Call
                    && method != null
                    && method.Name == "getNameOfIngredient")
                {
                    yield return new CodeInstruction(OpCodes.Call,
                        AccessTools.Method(typeof(ScrapDisplayPlugin), "TranslateCraftingText"));
                }
                // After each read of CraftableItem.Name, RecipeName is called with that value,
                // while the read itself is kept.
                if (code.opcode == OpCodes.Ldfld
                    && field != null
                    && field.Name == "Name"
                    && field.DeclaringType.FullName == "WesleysInteriorTools.Features.CraftableItem")
                {
                    yield return new CodeInstruction(OpCodes.Call,
                        AccessTools.Method(typeof(ScrapDisplayPlugin), "RecipeName"));
                }
            }
        }

        private static IEnumerable<CodeInstruction> CraftingPromptTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction code in instructions)
            {
                yield return code;
                // Only literals that are keys in CraftingText get the call; other strings pass
                // through untouched.
                if (code.opcode == OpCodes.Ldstr && CraftingText.ContainsKey((string)code.operand))
                {
                    yield return new CodeInstruction(OpCodes.Call,
                        AccessTools.Method(typeof(ScrapDisplayPlugin), "TranslateCraftingText"));
                }
            }
        }

        private static IEnumerable<CodeInstruction> RouteDiscoveryTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                // The literal is replaced once, at patch time, so no lookup runs when the game
                // runs; text not in the table stays as it is.
                if (instruction.opcode == OpCodes.Ldstr && RouteDiscoveryText.TryGetValue((string)instruction.operand, out string translatedText))
                {
                    instruction.operand = translatedText;
                }
                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> WesleyStoryLogTitleTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            // Buffered into a list so the loop can look at the instruction after a LogName read.
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            FieldInfo titleField = AccessTools.Field(AccessTools.TypeByName("CustomStoryLogs.CustomLogData"), "LogName");
            MethodInfo concat = AccessTools.Method(typeof(string), nameof(string.Concat), new Type[] { typeof(string), typeof(string) });
            MethodInfo translate = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslateWesleyStoryLogTitle));
            for (int i = 0; i < code.Count; ++i)
            {
                CodeInstruction instruction = code[i];
                yield return instruction;
                // Returns the body unchanged if the CustomStoryLogs type or field isn't found; a
                // LogName read that is the last instruction is skipped, since it has no next
                // instruction.
                if (titleField == null || instruction.opcode != OpCodes.Ldfld || !object.Equals(instruction.operand, titleField) || i + 1 == code.Count)
                {
                    continue;
                }
                CodeInstruction next = code[i + 1];
                // Only LogName reads that are followed by a two-string Concat or by the quote
                // literal get TranslateWesleyStoryLogTitle, so other uses of the field keep the
                // raw name.
                if ((next.opcode != OpCodes.Call || !object.Equals(next.operand, concat))
                    && (next.opcode != OpCodes.Ldstr || !object.Equals(next.operand, "'")))
                {
                    continue;
                }
                yield return new CodeInstruction(OpCodes.Call, translate);
            }
        }

        private static IEnumerable<CodeInstruction> ReplaceRead(IEnumerable<CodeInstruction> instructions, FieldInfo field, string replacement)
        {
            MethodInfo method = AccessTools.Method(typeof(ScrapDisplayPlugin), replacement);
            foreach (CodeInstruction instruction in instructions)
            {
                // The call takes over the object reference that ldfld would have consumed. The
                // replacement method therefore must take that instance and return the field's
                // type. Mutating the instruction keeps its labels.
                if (instruction.opcode == OpCodes.Ldfld && object.Equals(instruction.operand, field))
                {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = method;
                }
                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> ContractedMonitorLabels(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                // Every string literal except the "ORBITING: " prefix goes through
                // ContractedCopy.Translate at patch time.
                if (instruction.opcode == OpCodes.Ldstr && instruction.operand is string s && s != "ORBITING: ")
                {
                    instruction.operand = ContractedCopy.Translate(s);
                }
                yield return instruction;
            }
        }
    }
}
