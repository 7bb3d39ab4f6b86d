/*
 * Harmony transpilers that rewrite the compiled methods of other add-ons and the base game so that
 * their values pass through this plugin's static helpers. Each one walks the instruction stream
 * once and either swaps a matched call for a static helper or inserts a helper call beside it.
 * When a call is swapped, the helper must accept the same stack values and return the same type.
 * When a call is inserted, the helper must take and return the value it wraps. The Poltergeist
 * transpiler first runs another transpiler, PoltergeistHudLiteralTranspiler, and then adds its own
 * rewrite.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Swaps the DeadBodyInfo lookup for a traced version, and runs a trace just before each
        /// revive request.
        /// </summary>
        private static IEnumerable<CodeInstruction> TraceDefibrillatorBodySearch(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo bodySearch = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TraceDefibrillatorCandidate));
            MethodInfo revivePlayer = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TraceDefibrillatorReviveRequest));
            foreach (CodeInstruction instruction in instructions)
            {
                MethodInfo method = instruction.operand as MethodInfo;
                // Matches only the TryGetComponent<DeadBodyInfo> instantiation, so other component
                // lookups are left unchanged.
                if (instruction.opcode == OpCodes.Callvirt
                    && method != null
                    && method.DeclaringType == typeof(Component)
                    && method.Name == "TryGetComponent"
                    && method.IsGenericMethod
                    && method.GetGenericArguments()[0] == typeof(DeadBodyInfo))
                {
                    // Callvirt becomes Call because the helper is static. The receiver and the out
                    // argument already on the stack become its parameters.
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = bodySearch;
                }

                // Here method is still the original operand. A call matched as TryGetComponent
                // above cannot also match this name check.
                if (instruction.opcode == OpCodes.Call
                    && method != null
                    && method.Name == "RevivePlayerServerRpc"
                    && method.DeclaringType != null
                    && method.DeclaringType.FullName == "UsualScrap.Behaviors.DefibrillatorScript")
                {
                    // Emitted before the RPC call, with the RPC arguments still on the stack, so
                    // the helper must leave that stack unchanged.
                    yield return new CodeInstruction(OpCodes.Call, revivePlayer);
                }

                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> BaconRpgTextWriteTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            Dictionary<MethodInfo, MethodInfo> writes = BaconRpgTextWrites();
            foreach (CodeInstruction instruction in instructions)
            {
                MethodInfo method = instruction.operand as MethodInfo;
                // Any call found in the map is redirected to its proxy. For a Callvirt, the
                // instance already on the stack becomes the proxy's first argument.
                if ((instruction.opcode == OpCodes.Call || instruction.opcode == OpCodes.Callvirt)
                    && method != null
                    && writes.TryGetValue(method, out MethodInfo proxy))
                {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = proxy;
                }

                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> PoltergeistCursorTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo cursor = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslateGhostInteractionTip));
            foreach (CodeInstruction instruction in PoltergeistHudLiteralTranspiler(instructions))
            {
                // The original call is yielded first, so the helper inserted below receives the
                // tip string it returned.
                yield return instruction;

                MethodInfo method = instruction.operand as MethodInfo;
                if ((instruction.opcode == OpCodes.Callvirt || instruction.opcode == OpCodes.Call)
                    && method != null
                    && method.Name == "GetTipText"
                    && method.DeclaringType != null
                    && method.DeclaringType.FullName == "Poltergeist.GhostInteractibles.IGhostInteractible")
                {
                    yield return new CodeInstruction(OpCodes.Call, cursor);
                }
            }
        }

        private static IEnumerable<CodeInstruction> AdvancedReportTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            FieldInfo notesText = AccessTools.Field(typeof(EndOfGameStatUIElements), "playerNotesText");
            MethodInfo textGetter = AccessTools.PropertyGetter(typeof(TMP_Text), "text");
            MethodInfo prepareNotes = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(PrepareAdvancedReportNotes));
            bool noteTarget = false;
            foreach (CodeInstruction instruction in instructions)
            {
                yield return instruction;

                // The flag arms after the notes-text field is loaded. Only the next text getter
                // call is then wrapped, and the flag is cleared again.
                if (instruction.opcode == OpCodes.Ldfld && Equals(instruction.operand, notesText))
                    noteTarget = true;

                if (noteTarget && (instruction.opcode == OpCodes.Call || instruction.opcode == OpCodes.Callvirt) && Equals(instruction.operand, textGetter))
                {
                    // Takes the notes string that was just read and returns the text the original
                    // code will use instead.
                    yield return new CodeInstruction(OpCodes.Call, prepareNotes);
                    noteTarget = false;
                }
            }
        }

        private static IEnumerable<CodeInstruction> TerminalUtilsInputTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo removePunctuation = AccessTools.Method(typeof(Terminal), "RemovePunctuation", new[] { typeof(string) });
            MethodInfo translate = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslateTerminalUtilsInput));
            foreach (CodeInstruction instruction in instructions)
            {
                // Matches by operand alone, so either call opcode is caught.
                if (Equals(instruction.operand, removePunctuation))
                {
                    CodeInstruction replacement = new CodeInstruction(OpCodes.Call, translate);
                    // Moving the labels onto the inserted call means that jumps which targeted
                    // RemovePunctuation now run the translation first.
                    replacement.labels.AddRange(instruction.labels);
                    instruction.labels.Clear();
                    yield return replacement;
                }

                yield return instruction;
            }
        }
    }
}
