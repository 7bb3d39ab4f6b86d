/*
 * Harmony transpilers that rewrite the IL of patched methods so text values pass through the
 * plugin's static helper methods, plus a small SRT subtitle reader. Each transpiler streams the
 * original instructions and either inserts a call next to a matched instruction or rewrites one in
 * place. The subtitle track is built once by Read, with cues kept in start order, and is then
 * queried by time through TextAt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using System.Text;
using BepInEx;
using UnityEngine;
using TMPro;
using System.Collections;
using Object = UnityEngine.Object;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Reflection.Emit;
using LethalLevelLoader;
using BepInEx.Configuration;
using System.IO;
using BepInEx.Bootstrap;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        #region Condition Text Harmony Patch

        /// <summary>
        /// Inserts a call to TranslateQuotaText immediately before every call to a method named
        /// UpdateGenericTextList, so the helper runs on the stack values already pushed for that
        /// call.
        /// </summary>
        private static IEnumerable<CodeInstruction> TranslateAwardAndTreasureReport(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                MethodInfo method = instruction.operand as MethodInfo;
                if (method != null && method.Name == "UpdateGenericTextList")
                {
                    CodeInstruction translate = new(OpCodes.Call, AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslateQuotaText)));
                    // Labels move to the inserted call so that any branch which targeted the
                    // original call also runs the helper instead of jumping past it.
                    translate.labels.AddRange(instruction.labels);
                    instruction.labels.Clear();
                    yield return translate;
                }
                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> TranslateRouteDiscovery(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                // Rewrites a string literal in place when RouteDiscoveryText has an entry for it;
                // literals without an entry are emitted unchanged.
                if (instruction.opcode == OpCodes.Ldstr && RouteDiscoveryText.TryGetValue((string)instruction.operand, out string replacement))
                    instruction.operand = replacement;
                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> TranslateWesleyCraftingText(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                FieldInfo field = instruction.operand as FieldInfo;
                MethodInfo method = instruction.operand as MethodInfo;

                // The original instruction is emitted first, so each inserted call takes the value
                // it has just left on the stack.
                yield return instruction;
                if (instruction.opcode == OpCodes.Call && method != null && method.Name == "getNameOfIngredient")
                {
                    yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslateCraftingText)));
                }
                // The declaring type is matched by its full name string, so a Name field on any
                // other type is left alone.
                if (instruction.opcode == OpCodes.Ldfld && field != null && field.Name== "Name" && field.DeclaringType.FullName== "WesleysInteriorTools.Features.CraftableItem")
                {
                    yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(RecipeName)));
                }
            }
        }

        private static IEnumerable<CodeInstruction> TranslateCraftingTextPatch(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                yield return instruction;
                // Only literals that are keys of CraftingText get the translation call appended;
                // other ldstr instructions pass through.
                if (instruction.opcode == OpCodes.Ldstr && CraftingText.ContainsKey((string)instruction.operand))
                {
                    yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslateCraftingText)));
                }
            }
        }

        /// <summary>
        /// Turns every ldfld of the given field into a call to the named static method. By IL stack
        /// rules, that method receives the object reference the field load would have used, and its
        /// return value takes the field value's place.
        /// </summary>
        private static IEnumerable<CodeInstruction> ReplaceFieldLoad(IEnumerable<CodeInstruction> instructions, FieldInfo field, string replacement)
        {
            MethodInfo method = AccessTools.Method(typeof(ScrapDisplayPlugin), replacement);
            foreach (CodeInstruction instruction in instructions)
            {
                if (instruction.opcode == OpCodes.Ldfld && object.Equals(instruction.operand, field))
                {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = method;
                }
                yield return instruction;
            }
        }

        #endregion

        #region CSL Harmony Patch

        private static IEnumerable<CodeInstruction> TranslateCustomLogTitleField(IEnumerable<CodeInstruction> instructions)
        {
            // The instructions are buffered into a list so the loop can peek at the instruction
            // after the current one.
            List<CodeInstruction> list = new(instructions);
            // When the type or field is not found, logName is null and the guard below leaves
            // every instruction unchanged.
            FieldInfo logName = AccessTools.Field(AccessTools.TypeByName("CustomStoryLogs.CustomLogData"), "LogName");
            MethodInfo concat = AccessTools.Method(typeof(string), nameof(string.Concat), [typeof(string), typeof(string)]);
            MethodInfo translate = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslateWesleyStoryLogTitle));
            for (int i = 0; i < list.Count; i++)
            {
                CodeInstruction instruction = list[i];
                yield return instruction;
                // The i + 1 check ensures a following instruction exists before list[i + 1] is
                // read.
                if (logName != null && instruction.opcode == OpCodes.Ldfld && object.Equals(instruction.operand, logName) && i + 1 != list.Count)
                {
                    CodeInstruction next = list[i + 1];
                    // The translation is inserted only when the LogName load is directly followed
                    // by a two-string Concat call or by loading a single-quote literal. Because &&
                    // binds tighter than ||, each of these is its own opcode-and-operand pair.
                    if (next.opcode == OpCodes.Call && object.Equals(next.operand, concat) || next.opcode == OpCodes.Ldstr && object.Equals(next.operand, "\'"))
                    {
                        yield return new CodeInstruction(OpCodes.Call, translate);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds SRT cues in nondecreasing start order and answers which cue text is shown at a given
    /// time.
    /// </summary>
    internal sealed class WesleySubtitleTrack
    {
        private readonly List<Cue> cues = new List<Cue>();
        /// <summary>
        /// Accepts lines such as 00:01:02,500 --&gt; 00:01:04.25, with a comma or dot before a one-
        /// to three-digit fraction.
        /// </summary>
        private static readonly Regex Timing = new Regex(@"^(\d{2}:\d{2}:\d{2}[,.]\d{1,3})\s+-->\s+(\d{2}:\d{2}:\d{2}[,.]\d{1,3})$");
        internal static WesleySubtitleTrack Read(System.IO.TextReader reader)
        {
            WesleySubtitleTrack track = new WesleySubtitleTrack();
            // A leading byte order mark is stripped so that the first cue number parses.
            string contents = reader.ReadToEnd().Trim().TrimStart('\uFEFF');
            // Cues are separated by a blank line, which may contain spaces or tabs.
            foreach (string block in Regex.Split(contents, @"\r?\n[ \t]*\r?\n"))
            {
                string[] lines = block.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Each block needs a number, a timing line and at least one text line. Empty input
                // yields one block with a single line and therefore throws.
                if (lines.Length < 3 || !int.TryParse(lines[0].Trim(), out int number))
                    throw new FormatException("Invalid SRT cue number.");

                Match timing = Timing.Match(lines[1].Trim());
                if (!timing.Success)
                    throw new FormatException($"Invalid SRT timestamp at cue {number}");

                double start = ParseTime(timing.Groups[1].Value);
                double end = ParseTime(timing.Groups[2].Value);
                // The end must come after the start, and starts may not decrease. TextAt depends
                // on this ordering to stop scanning early.
                if (end <= start || (track.cues.Count > 0 && start < track.cues[track.cues.Count - 1].Start))
                    throw new FormatException($"Invalid SRT time range at cue {number}");

                track.cues.Add(new Cue { Start = start, End = end, Text = string.Join("\n", lines, 2, lines.Length - 2) });
            }
            return track;
        }

        private static double ParseTime(string value)
        {
            // Example: 01:02:03,5 splits into 01, 02, 03 and 5. The fraction pads to 500, giving
            // 3600 + 120 + 3 + 0.5 = 3723.5 seconds.
            string[] parts = value.Split(':', ',', '.');
            int hours = int.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
            int minutes = int.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
            int seconds = int.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture);
            // Hours have no upper bound.
            if (minutes > 59 || seconds > 59)
                throw new FormatException("Invalid SRT minutes or seconds.");
            int milliseconds = int.Parse(parts[3].PadRight(3, '0'), System.Globalization.CultureInfo.InvariantCulture);
            return hours * 3600d + minutes * 60d + seconds + milliseconds / 1000d;
        }

        /// <summary>
        /// Joins with newlines the text of every cue where start &lt;= seconds &lt; end, and
        /// returns an empty string when none match. Example: for cues a [1,3) and b [2,5), 2.5
        /// gives "a\nb" and 3 gives "b".
        /// </summary>
        internal string TextAt(double seconds)
        {
            System.Text.StringBuilder result = null;
            foreach (Cue cue in cues)
            {
                // Since starts are ordered, no later cue can be active once one starts after the
                // requested time.
                if (cue.Start > seconds)
                    break;
                if (!(seconds >= cue.End))
                {
                    if (result == null)
                        result = new System.Text.StringBuilder(cue.Text);
                    else
                        result.Append('\n').Append(cue.Text);
                }
            }
            return result != null ? result.ToString() : "";
        }

        private sealed class Cue
        {
            /// <summary>
            /// Start and End are in seconds, as returned by ParseTime.
            /// </summary>
            internal double Start;
            internal double End;
            internal string Text;
        }
    }
}
