/*
 * Translates other add-ons' on-screen text by rewriting their IL through Harmony transpilers. Each
 * transpiler streams the original instructions and then either inserts a call to one of this
 * class's translation methods, swaps a string literal, or turns a field read into a method call.
 * Nearly all of them only add instructions next to a specific call, field load or literal, so the
 * original code runs unchanged around the inserted step.
 */
using BepInEx;
using BepInEx.Configuration;
using GameNetcodeStuff;
using HarmonyLib;
using LethalLevelLoader;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.UI;

namespace IXRARO;

public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
{
	static IEnumerable<CodeInstruction> QuotaCopyTranspiler(IEnumerable<CodeInstruction> instructions)
	{
		foreach (CodeInstruction instruction in instructions)
		{
			// The translate call is emitted ahead of the matched call, so it runs after the call's
			// arguments are already pushed. Moving the labels onto it makes branches that targeted
			// the original call run the translation too.
			if (instruction.operand is MethodInfo method && method.Name == "UpdateGenericTextList")
			{
				CodeInstruction translate = new(OpCodes.Call, AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslateQuotaText)));
				translate.labels.AddRange(instruction.labels);
				instruction.labels.Clear();
				
				yield return translate;
			}
			
			yield return instruction;
		}
	}
	
	static IEnumerable<CodeInstruction> RecipeTranspiler(IEnumerable<CodeInstruction> instructions)
	{
		foreach (CodeInstruction instruction in instructions)
		{
			yield return instruction;

			// Emitted after the ingredient-name call, so the translator gets the name that call
			// just returned.
			if (instruction.opcode == OpCodes.Call &&
			    instruction.operand is MethodInfo method && method.Name == "getNameOfIngredient")
			{
				yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslateCraftingText)));
			}

			// The field match also checks the declaring type's full name, so a different class's
			// field called Name is left alone.
			if (instruction.opcode == OpCodes.Ldfld &&
			    instruction.operand is FieldInfo field && field.Name == "Name" &&
			    field.DeclaringType.FullName == "WesleysInteriorTools.Features.CraftableItem")
			{
				yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(RecipeName)));
			}
		}
	}

	static IEnumerable<CodeInstruction> CraftingPromptTranspiler(IEnumerable<CodeInstruction> instructions)
	{
		foreach (CodeInstruction instruction in instructions)
		{
			yield return instruction;
			// The literal stays and the translator call follows it, but only for literals that are
			// keys of CraftingText.
			if (instruction.opcode == OpCodes.Ldstr &&
			    CraftingText.ContainsKey((string)instruction.operand))
				yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslateCraftingText)));
		}
	}
	
	static IEnumerable<CodeInstruction> RouteDiscoveryTranspiler(IEnumerable<CodeInstruction> instructions)
	{
		foreach (CodeInstruction instruction in instructions)
		{
			// This swap happens once, while the code is rewritten, so no call is added at run
			// time. Literals not in the table pass through unchanged.
			if (instruction.opcode == OpCodes.Ldstr &&
			    RouteDiscoveryText.TryGetValue((string)instruction.operand, out string replacement))
				instruction.operand = replacement;
			
			yield return instruction;
		}
	}

	static IEnumerable<CodeInstruction> WesleyStoryLogTitleTranspiler(IEnumerable<CodeInstruction> instructions)
	{
		// The stream is copied into a list so each instruction can look ahead to the next one.
		var list = new List<CodeInstruction>(instructions);
		var fieldLogName = AccessTools.Field(AccessTools.TypeByName("CustomStoryLogs.CustomLogData"), "LogName");
		var methodString_Concat = AccessTools.Method(typeof(string), nameof(string.Concat), [typeof(string), typeof(string)]);
		var methodTranslateWesleyStoryLogTitle = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(TranslateWesleyStoryLogTitle));

		for (int i = 0; i < list.Count; i++)
		{
			yield return list[i];
			// If the CustomLogData type can't be resolved, fieldLogName is null and nothing is
			// inserted. Otherwise the title is translated only when the LogName load is followed
			// directly by string.Concat(string, string) or by the literal "'".
			if (fieldLogName != null && list[i].opcode == OpCodes.Ldfld && object.Equals(list[i].operand, fieldLogName) &&
				i + 1 < list.Count &&
				(
					(list[i + 1].opcode == OpCodes.Call && object.Equals(list[i + 1].operand, methodString_Concat)) ||
					(list[i + 1].opcode == OpCodes.Ldstr && object.Equals(list[i + 1].operand, "'"))
				)
			)
			{
				yield return new CodeInstruction(OpCodes.Call, methodTranslateWesleyStoryLogTitle);
			}
		}
	}

	static IEnumerable<CodeInstruction> ReplaceRead(IEnumerable<CodeInstruction> instructions, FieldInfo field, string replacement) {
		MethodInfo replace = AccessTools.Method(typeof(ScrapDisplayPlugin), replacement);
		foreach (CodeInstruction instruction in instructions)
		if (instruction.opcode == OpCodes.Ldfld && object.Equals(instruction.operand, field)) {
			instruction.opcode = OpCodes.Call;
			instruction.operand = replace;
			yield return instruction;
		}
		else yield return instruction;
	}
}
