/*
 * Rewrites method bodies as Harmony transpilers so that on-screen strings pass through translation
 * helpers before they are shown. Each method takes the original instruction stream, alters
 * matching instructions as it goes, and yields the result in the original order. Some rewrites
 * redirect TMP_Text.text setter calls to static helpers. One translates string arguments before
 * two row and footer-cell constructors run. The CCTV screen rewrite first runs the CCTV literal
 * pass, then redirects PadRight and wraps chosen string-returning calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using HarmonyLib;
using LethalLevelLoader;
using TMPro;
using Unity.Netcode;
using UnityEngine;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Each TMP_Text.text setter call, virtual or direct, becomes a static call to
        /// SetContractedLabel. The text object and the new string already on the stack become its
        /// two arguments, so the surrounding code needs no change.
        /// </summary>
        private static IEnumerable<CodeInstruction> ContractedRenderedText(IEnumerable<CodeInstruction> instructions)
        {
            var textSetter = AccessTools.PropertySetter(typeof(TMP_Text), "text");
            var helper = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(SetContractedLabel));

            foreach (var instruction in instructions) {
                if (Equals(instruction.operand, textSetter) && (instruction.opcode == OpCodes.Callvirt || instruction.opcode == OpCodes.Call)) {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = helper;
                }
                yield return instruction;
            }
        }

        /// <summary>
        /// Constructors are matched by full type name, so renaming either type in the target add-on
        /// makes this pass a no-op.
        /// </summary>
        private static IEnumerable<CodeInstruction> ContractedPresentationRows(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
        {
            var translator = AccessTools.Method(typeof(ContractedCopy), nameof(ContractedCopy.Translate));
            foreach (var instruction in instructions)
            {
                if (instruction.opcode == OpCodes.Newobj && instruction.operand is ConstructorInfo constructor && (constructor.DeclaringType.FullName == "Y4NGZCompany.Experience.UITheme.HudCheckRow" || constructor.DeclaringType.FullName == "Y4NGZCompany.Experience.UITheme.HudRoundEndFooterCell"))
                {
                    // Declares one fresh local per constructor parameter, in parameter order.
                    var locals = constructor.GetParameters().Select(parameter => generator.DeclareLocal(parameter.ParameterType)).ToArray();
                    // Stores go last-first because the final argument sits on top of the stack.
                    // For a (string, int, string) constructor, the stack s1, n, s2 is stored as
                    // local2 = s2, local1 = n, local0 = s1.
                    for (int index = locals.Length - 1; index >= 0; index--)
                    {
                        var store = new CodeInstruction(OpCodes.Stloc, locals[index]);
                        if (index == locals.Length - 1)
                        {
                            // The newobj's labels move to the first store. Branches that reached
                            // the constructor with its arguments on the stack now land where those
                            // arguments are first consumed.
                            store.labels.AddRange(instruction.labels);
                            instruction.labels.Clear();
                        }
                        yield return store;
                    }

                    // Reloading in parameter order rebuilds the original stack, with each string
                    // argument replaced by Translate's result.
                    foreach (var local in locals)
                    {
                        yield return new CodeInstruction(OpCodes.Ldloc, local);
                        if (local.LocalType == typeof(string)) yield return new CodeInstruction(OpCodes.Call, translator);
                    }

                    yield return instruction;
                    continue;
                }

                yield return instruction;
            }
        }

        /// <summary>
        /// Literals are translated once, at patch time. Each ldstr operand is swapped for
        /// CctvCopy.Literal's result, so the rewritten method loads the translated constant and
        /// makes no extra call at run time.
        /// </summary>
        private static IEnumerable<CodeInstruction> CctvLiterals(IEnumerable<CodeInstruction> instructions)
        {
            foreach (var instruction in instructions)
            {
                if (instruction.opcode == OpCodes.Ldstr) instruction.operand = CctvCopy.Literal((string)instruction.operand);
                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> CctvScreenLiterals(IEnumerable<CodeInstruction> instructions)
        {
            var literal = AccessTools.Method(typeof(CctvCopy), nameof(CctvCopy.Literal));
            var status = AccessTools.Method(typeof(CctvCopy), nameof(CctvCopy.Status));
            var padRight = AccessTools.Method(typeof(string), nameof(string.PadRight), new[] { typeof(int) });
            var padHelper = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(CctvPadRight));
            foreach (var source in CctvLiterals(instructions))
            {
                // String.PadRight(int) becomes a static call to CctvPadRight, which receives the
                // string and the width as its two arguments.
                if (Equals(source.operand, padRight))
                {
                    source.opcode = OpCodes.Call;
                    source.operand = padHelper;
                }
                yield return source;

                // Only instructions whose operand is a method returning string are wrapped. The
                // inserted call consumes that returned string and leaves its replacement on the
                // stack.
                if (!(source.operand is MethodInfo method) || method.ReturnType != typeof(string))
                {
                    continue;
                }
                // Menu labels go through Literal. Flow result text, notices, uppercased strings
                // and List<string> indexer entries go through Status.
                if (method.DeclaringType.Name == "MainframeTerminalMenu" && (method.Name == "Label" || method.Name == "ActionLabel"))
                {
                    yield return new CodeInstruction(OpCodes.Call, literal);
                    continue;
                }
                if (method.DeclaringType.Name == "MainframeTerminalFlow" && (method.Name == "get_ResultText" || method.Name == "get_Notice"))
                {
                    yield return new CodeInstruction(OpCodes.Call, status);
                    continue;
                }
                // Status runs after uppercasing, so it receives the already uppercased string.
                if (method.DeclaringType == typeof(string) && method.Name == nameof(string.ToUpperInvariant))
                {
                    yield return new CodeInstruction(OpCodes.Call, status);
                    continue;
                }
                if (method.DeclaringType == typeof(List<string>) && method.Name == "get_Item")
                {
                    yield return new CodeInstruction(OpCodes.Call, status);
                }
            }
        }

        /// <summary>
        /// The caller names the helper to look up on ScrapDisplayPlugin. Any instruction
        /// referencing the setter is redirected whatever its opcode, unlike the opcode-checked
        /// rewrite above.
        /// </summary>
        private static IEnumerable<CodeInstruction> ReplaceCctvTextWriter(IEnumerable<CodeInstruction> instructions, string method)
        {
            var textSetter = AccessTools.PropertySetter(typeof(TMP_Text), "text");
            var helper = AccessTools.Method(typeof(ScrapDisplayPlugin), method);
            foreach (var instruction in instructions)
            {
                if (Equals(instruction.operand, textSetter))
                {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = helper;
                }
                yield return instruction;
            }
        }
    }
}
