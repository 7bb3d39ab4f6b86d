/*
 * Rewrites the IL of patched game and add-on methods as Harmony transpilers. Each one walks the
 * instruction stream once and yields it back with edits. String literals are swapped for
 * translations at patch time. Dead-body lookups and revive requests in a defibrillator script get
 * tracing hooks, and listed text writes are redirected to replacement methods. Ghost tip text and
 * end-of-round player notes get a hook placed right after the call that produces them.
 */
using BepInEx;
using BepInEx.Bootstrap;
using System.Collections.Generic;
using GameNetcodeStuff;
using HarmonyLib;
using LethalLevelLoader;
using LCKP;
using System.Reflection;
using System.Reflection.Emit;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        private static IEnumerable<CodeInstruction> TranslateScopedHudLiterals(
            IEnumerable<CodeInstruction> instructions,
            TranslationScope scope)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                // Each literal is translated once, when the patch is built, so the patched method
                // loads the already translated string on every run.
                if (instruction.opcode == OpCodes.Ldstr)
                {
                    instruction.operand = scope.Translate((string)instruction.operand);
                }

                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> TraceDefibrillatorBodySearch(
            IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo trace = AccessTools.Method(
                typeof(ScrapDisplayPlugin),
                nameof(TraceDefibrillatorCandidate));
            MethodInfo traceRpc = AccessTools.Method(
                typeof(ScrapDisplayPlugin),
                nameof(TraceDefibrillatorReviveRequest));

            foreach (CodeInstruction instruction in instructions)
            {
                // Operands that are not methods, such as fields, strings or labels, become null
                // here and fail every match below.
                MethodInfo method = instruction.operand as MethodInfo;
                if (instruction.opcode == OpCodes.Callvirt &&
                    method != null &&
                    method.DeclaringType == typeof(Component) &&
                    method.Name == "TryGetComponent" &&
                    method.IsGenericMethod &&
                    method.GetGenericArguments()[0] == typeof(DeadBodyInfo))
                {
                    // The instance call becomes a static call with the same stack use.
                    // TraceDefibrillatorCandidate must therefore take the component and the out
                    // slot, and return bool, like TryGetComponent<DeadBodyInfo>.
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = trace;
                }

                // The type is matched by its full name string, so no compile-time reference to the
                // defibrillator script is needed. Only a plain call is matched, not callvirt.
                if (instruction.opcode == OpCodes.Call &&
                    method != null &&
                    method.Name == "RevivePlayerServerRpc" &&
                    method.DeclaringType != null &&
                    method.DeclaringType.FullName == "UsualScrap.Behaviors.DefibrillatorScript")
                {
                    // This is emitted before the RPC call, while its arguments are already on the
                    // stack, so the trace hook must leave that stack as it found it.
                    yield return new CodeInstruction(OpCodes.Call, traceRpc);
                }

                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> BaconRpgTextWriteTranspiler(
            IEnumerable<CodeInstruction> instructions)
        {
            Dictionary<MethodInfo, MethodInfo> writes = BaconRpgTextWrites();

            foreach (CodeInstruction instruction in instructions)
            {
                MethodInfo method = instruction.operand as MethodInfo;
                // Lookup is by exact MethodInfo, so overloads or derived-type methods not listed
                // in the map are left alone.
                if ((instruction.opcode == OpCodes.Call || instruction.opcode == OpCodes.Callvirt) &&
                    method != null &&
                    writes.TryGetValue(method, out MethodInfo replacement))
                {
                    // Forcing call lets the static replacement receive the original instance as
                    // its first argument.
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = replacement;
                }

                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> PoltergeistCursorTranspiler(
            IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo translate = AccessTools.Method(
                typeof(ScrapDisplayPlugin),
                nameof(TranslateGhostInteractionTip));

            // Literal rewriting is chained first, so the tip hook below sees already rewritten
            // instructions.
            foreach (CodeInstruction instruction in PoltergeistHudLiteralTranspiler(instructions))
            {
                yield return instruction;

                MethodInfo method = instruction.operand as MethodInfo;
                if ((instruction.opcode == OpCodes.Callvirt ||
                    instruction.opcode == OpCodes.Call) &&
                    method != null &&
                    method.Name == "GetTipText" &&
                    method.DeclaringType != null &&
                    method.DeclaringType.FullName == "Poltergeist.GhostInteractibles.IGhostInteractible")
                {
                    // Placed right after the GetTipText call, so it works on the value that call
                    // left on the stack.
                    yield return new CodeInstruction(OpCodes.Call, translate);
                }
            }
        }

        private static IEnumerable<CodeInstruction> AdvancedReportTranspiler(
            IEnumerable<CodeInstruction> instructions)
        {
            FieldInfo playerNotesField = AccessTools.Field(
                typeof(EndOfGameStatUIElements),
                "playerNotesText");
            MethodInfo textSetter = AccessTools.PropertyGetter(typeof(TMP_Text), "text");
            MethodInfo prepareNotes = AccessTools.Method(
                typeof(ScrapDisplayPlugin),
                nameof(PrepareAdvancedReportNotes));
            // Set when the notes field is loaded, cleared after one hook is inserted. Each field
            // load thus gets at most one hook, on the first matching text call after it.
            bool loadedNotesField = false;

            foreach (CodeInstruction instruction in instructions)
            {
                yield return instruction;

                if (instruction.opcode == OpCodes.Ldfld &&
                    Equals(instruction.operand, playerNotesField))
                {
                    loadedNotesField = true;
                }

                if (loadedNotesField &&
                    (instruction.opcode == OpCodes.Call || instruction.opcode == OpCodes.Callvirt) &&
                    Equals(instruction.operand, textSetter))
                {
                    // The hook follows the matched text-property call, so it works on that call's
                    // result. Matches without a preceding playerNotesText load get no hook.
                    yield return new CodeInstruction(OpCodes.Call, prepareNotes);
                    loadedNotesField = false;
                }
            }
        }
    }
}
