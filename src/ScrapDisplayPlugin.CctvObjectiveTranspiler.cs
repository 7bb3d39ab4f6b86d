/*
 * Rewrites a loaded method's instructions so that one string read from serialized data is passed
 * to a translation method before the original code uses it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using GameNetcodeStuff;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Passes every instruction through unchanged. After a ldstr of "Label" it arms a flag, and
        /// right after the next instruction whose operand is a method named ReadMemberString it
        /// inserts a call to TranslateCctvObjectiveLabel. That call then acts on the value
        /// ReadMemberString left on the stack. The flag is then cleared, so each "Label" load wraps
        /// at most one later read.
        /// </summary>
        private static IEnumerable<CodeInstruction> CctvObjectiveLabels(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo translate = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslateCctvObjectiveLabel));
            bool labelNext = false;

            foreach (CodeInstruction instruction in instructions)
            {
                // Yielding the original first is what places the inserted call after
                // ReadMemberString rather than before it.
                yield return instruction;

                if (instruction.opcode == OpCodes.Ldstr && Equals(instruction.operand, "Label"))
                    labelNext = true;

                // Both call and callvirt match, since only the operand's type and name are
                // checked.
                if (labelNext && instruction.operand is MethodInfo called &&
                    called.Name == "ReadMemberString")
                {
                    yield return new CodeInstruction(OpCodes.Call, translate);
                    labelNext = false;
                }
            }
        }
    }
}
