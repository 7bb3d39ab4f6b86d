/*
 * Builds an overlay subtitle panel, picks which playing audio clip's subtitle track to show, and
 * installs Harmony patches that translate text in other mods' HUDs, in an end-of-round report and
 * in terminal commands and pages. Subtitle tracks are read once from embedded resources into
 * routeAudioSubtitles. RefreshRouteSubtitleSources collects matching audio sources at most once
 * per second, and TrySelectRouteAudioSubtitle picks the nearest playing one unless event speech
 * wins. Patch setup looks up target types by name and skips a group when its type is not loaded.
 * PatchRemovedStoreItems caches reflected fields in statics that the FilterRemovedStoreItems
 * postfix later reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using BepInEx;
using GameNetcodeStuff;
using HarmonyLib;
using LCKP;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;

namespace IXRARO {
	public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin {
		/// <summary>
		/// The canvas is kept across scene loads, so DestroyVideoSubtitles has to remove it
		/// explicitly. Sorting order 150 draws it above screen-space overlay canvases with a lower
		/// order.
		/// </summary>
		void CreateVideoSubtitleCanvas(TMP_FontAsset font) {
			subtitleCanvas = new GameObject("Wesley Korean Video Subtitles", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
			UnityEngine.Object.DontDestroyOnLoad(subtitleCanvas);
			var canvas = subtitleCanvas.GetComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			canvas.sortingOrder = 150;
			var scaler = subtitleCanvas.GetComponent<CanvasScaler>();
			// Sizes are in 1920x1080 reference units, and a match of 0.5 weights width and height
			// scaling equally.
			scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			scaler.referenceResolution = new Vector2(1920, 1080);
			scaler.matchWidthOrHeight = 0.5f;

			subtitlePanel = new GameObject("Subtitle Background", typeof(RectTransform), typeof(Image));
			var panelRect = subtitlePanel.GetComponent<RectTransform>();
			panelRect.SetParent(subtitleCanvas.transform, false);
			// Anchoring and pivoting at bottom-center keeps the 1560x180 panel centred
			// horizontally, 75 reference units above the screen's bottom edge.
			panelRect.anchorMin = panelRect.anchorMax = new Vector2(0.5f, 0);
			panelRect.pivot = new Vector2(0.5f, 0);
			panelRect.anchoredPosition = new Vector2(0, 75);
			panelRect.sizeDelta = new Vector2(1560, 180);
			var panel = subtitlePanel.GetComponent<Image>();
			panel.color = new Color(0, 0, 0, 0.7f);
			panel.raycastTarget = false;

			var labelObject = new GameObject("Subtitle Text", typeof(RectTransform), typeof(TextMeshProUGUI));
			var labelRect = labelObject.GetComponent<RectTransform>();
			labelRect.SetParent(panelRect, false);
			labelRect.anchorMin = Vector2.zero;
			labelRect.anchorMax = Vector2.one;
			// The label stretches over the whole panel, inset by 24 units on each side and 10
			// units at the top and bottom.
			labelRect.offsetMin = new Vector2(24, 10);
			labelRect.offsetMax = new Vector2(-24, -10);
			subtitleLabel = labelObject.GetComponent<TextMeshProUGUI>();
			subtitleLabel.font = font;
			subtitleLabel.fontSize = 40;
			subtitleLabel.color = Color.white;
			subtitleLabel.alignment = TextAlignmentOptions.Center;
			subtitleLabel.enableWordWrapping = true;
			// Rich text is off, so subtitle text containing angle brackets is shown literally
			// rather than parsed as tags.
			subtitleLabel.richText = false;
			subtitleLabel.raycastTarget = false;
		}

		/// <summary>
		/// Resets the scan timer to 0 so the next refresh scans at once, and clears the selected
		/// clip so the next selection is logged again.
		/// </summary>
		void DestroyVideoSubtitles() {
			if (subtitleCanvas != null) UnityEngine.Object.Destroy(subtitleCanvas);
			subtitlePlayers.Clear();
			routeSubtitleSources.Clear();
			eventSpeech.Clear();
			nextRouteSourceScan = 0;
			selectedRouteSubtitleClip = "";
		}

		/// <summary>
		/// Every clip whose name starts with "TheVoiceHelp_" shares the one "TheVoiceHelp_Reg"
		/// track, so "TheVoiceHelp_07" and "TheVoiceHelp_12" show the same subtitles. A null name
		/// is returned unchanged.
		/// </summary>
		static string AudioSubtitleKey(string clipName) {
			return clipName != null && clipName.StartsWith("TheVoiceHelp_", StringComparison.Ordinal) ? "TheVoiceHelp_Reg" : clipName;
		}
		/// <summary>
		/// The index resource is tab-separated: blank lines and lines starting with # are skipped.
		/// Every other line must have exactly three fields, or loading stops with a
		/// FormatException. The first field is the lookup key, the second names the embedded track
		/// resource, and the third is not read here.
		/// </summary>
		void InitializeRouteAudioSubtitles() {
			var assembly = GetType().Assembly;
			using (var index = assembly.GetManifestResourceStream("WesleyRouteAudioSubtitles.tsv"))
			using (var reader = new StreamReader(index)) {
				string line;
				while ((line = reader.ReadLine()) != null) {
					if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
					var roles = line.Split('\t');
					if (roles.Length != 3) throw new FormatException("Invalid route audio subtitle registration: " + line);
					// A missing resource yields a null stream, and the StreamReader constructor
					// then throws.
					using (var resource = assembly.GetManifestResourceStream(roles[1]))
					using (var subtitles = new StreamReader(resource)) {
						routeAudioSubtitles.Add(roles[0], WesleySubtitleTrack.Read(subtitles));
					}
				}
			}
			Logger.LogInfo("Wesley route audio subtitles loaded: " + routeAudioSubtitles.Count + " tracks.");
		}
		/// <summary>
		/// Runs only when tracks are loaded, and at most once per second of unscaled time, because
		/// FindObjectsOfType is expensive. Inactive objects are included, so sources can be
		/// registered before they become active.
		/// </summary>
		void RefreshRouteSubtitleSources() {
			if (routeAudioSubtitles.Count == 0 || Time.unscaledTime < nextRouteSourceScan) return;
			nextRouteSourceScan = Time.unscaledTime + 1;
			foreach (var source in UnityEngine.Object.FindObjectsOfType<AudioSource>(true)) {
			// Contains prevents duplicate entries. Destroyed sources are pruned in
			// TrySelectRouteAudioSubtitle, not here.
			if (source != null && source.clip != null &&
				routeAudioSubtitles.ContainsKey(AudioSubtitleKey(source.clip.name)) && !routeSubtitleSources.Contains(source))
					routeSubtitleSources.Add(source);
			}
		}
		/// <summary>
		/// Starting nearestDistance at competingDistance means a route source is chosen only if it
		/// is at least as close as the competing subtitle. Distances are squared, so
		/// competingDistance must be in squared units too.
		/// </summary>
		bool TrySelectRouteAudioSubtitle(Camera camera, float competingDistance, out string text, out string clipName) {
			RefreshRouteSubtitleSources();
			AudioSource selectedSource = null;
			WesleySubtitleTrack selectedTrack = null;
			float nearestDistance = competingDistance;
			// Iterating backwards keeps RemoveAt from skipping the entry after a removed one.
			for (var index = routeSubtitleSources.Count - 1; index >= 0; index--) {
				var source = routeSubtitleSources[index];
				if (source == null) {
					routeSubtitleSources.RemoveAt(index);
					continue;
				}
			WesleySubtitleTrack track;
			if (!source.isActiveAndEnabled || !source.isPlaying || source.clip == null ||
				!routeAudioSubtitles.TryGetValue(AudioSubtitleKey(source.clip.name), out track)) continue;
				// Sources with spatialBlend near 0 play in 2D and count as distance 0, so they win
				// over any positional source. Because only a strictly greater distance is skipped,
				// an equal distance replaces the previous choice, so ties go to the lower index.
				var distance = source.spatialBlend <= 0.001f ? 0
					: (source.transform.position - camera.transform.position).sqrMagnitude;
				if (distance > nearestDistance) continue;
				nearestDistance = distance;
				selectedSource = source;
				selectedTrack = track;
			}
			// Event speech is offered the best distance found so far and takes priority whenever
			// it reports a match.
			if (TrySelectEventSpeech(camera, nearestDistance, out text, out clipName)) return true;
			clipName = selectedSource == null ? "" : selectedSource.clip.name;
			// Playback time in seconds is the sample position over the clip's sample rate. For
			// example, 88200 samples at 44100 Hz gives 2.0 s.
			var time = selectedSource == null ? 0 : selectedSource.timeSamples / (double)selectedSource.clip.frequency;
			text = selectedSource == null ? "" : selectedTrack.TextAt(time);
			// Logging happens only when the selected clip changes, so a clip that stays selected,
			// or the inactive state, is logged once rather than every frame.
			if (selectedRouteSubtitleClip != clipName) {
				selectedRouteSubtitleClip = clipName;
				Logger.LogInfo("Wesley route audio subtitles: " + (selectedSource == null ? "inactive" : "selected " + clipName + " at " + time + "s"));
			}
			return selectedSource != null;
		}
		/// <summary>
		/// Applies only when the static field's value is this exact list instance (reference
		/// equality), and otherwise returns false with the text untouched.
		/// </summary>
		static bool PrepareFancyWeatherArt(List<TextMeshProUGUI> labels, ref string text) {
			if (fancyWeatherMonitorTexts == null || !ReferenceEquals(fancyWeatherMonitorTexts.GetValue(null), labels)) return false;
			foreach (var label in labels) if (label != null) {
				label.richText = true;
				label.enableWordWrapping = false;
				label.enableAutoSizing = false;
			}
			// mspace fixes every character's advance at 0.54em and line-height fixes line spacing,
			// so columns of characters stay aligned with wrapping and auto-sizing off.
			text = "<mspace=0.54em><line-height=1.09em>" + text + "</line-height></mspace>";
			return true;
		}
		void PatchModHud(Harmony harmony) {
			PatchPoltergeistHud(harmony);
			PatchLethalHud(harmony);
			PatchGeneralImprovementsHud(harmony);
			PatchAdvancedFeaturesHud(harmony);
			PatchShipInteractionUi(harmony);
			PatchHungToDryHud(harmony);
		}
		/// <summary>
		/// If the type is not loaded, the whole group is skipped. Each named method is looked up on
		/// the type and handed to Patch with the transpiler given by name.
		/// </summary>
		void PatchModHudMethods(Harmony harmony, string transpiler, string typeName, params string[] methods) {
			var type = AccessTools.TypeByName(typeName);
			if (type == null) return;
			foreach (var method in methods) {
				Patch(harmony, AccessTools.Method(type, method), transpiler);
			}
		}
		/// <summary>
		/// Only ldstr operands change: each constant string embedded in the method body is replaced
		/// in place by the scope's translation, and strings built at runtime are unaffected.
		/// </summary>
		static IEnumerable<CodeInstruction> TranslateScopedHudLiterals(
			IEnumerable<CodeInstruction> instructions, TranslationScope scope) {
			foreach (var instruction in instructions) {
				if (instruction.opcode == OpCodes.Ldstr) {
					instruction.operand = scope.Translate((string) instruction.operand);
				}
				yield return instruction;
			}
		}
		/// <summary>
		/// Harmony supplies only injected arguments to a transpiler, so each translation scope
		/// needs its own wrapper that binds it.
		/// </summary>
		static IEnumerable<CodeInstruction> PoltergeistHudLiteralTranspiler(
			IEnumerable<CodeInstruction> instructions) {
			return TranslateScopedHudLiterals(
				instructions, PoltergeistHudTranslations.Scope);
		}
		void PatchPoltergeistHud(Harmony harmony) {
			PatchModHudMethods(
				harmony,
				"PoltergeistHudLiteralTranspiler",
				"Poltergeist.SpectatorCamController",
				"UpdateControlText", "LateUpdate", "TeleportToPlayer");
			PatchModHudMethods(
				harmony,
				"PoltergeistHudLiteralTranspiler",
				"Poltergeist.GhostInteractibles.Specific.BasicInteractible",
				"GetTipText");
		}
		static IEnumerable<CodeInstruction> LethalHudLiteralTranspiler(
			IEnumerable<CodeInstruction> instructions) {
			return TranslateScopedHudLiterals(
				instructions, LethalHudTranslations.Scope);
		}
		void PatchLethalHud(Harmony harmony) {
			PatchModHudMethods(
				harmony,
				"LethalHudLiteralTranspiler",
				"LethalHUD.HUD.PlayerHPDisplay",
				"UpdateNumber");
			PatchModHudMethods(
				harmony,
				"LethalHudLiteralTranspiler",
				"LethalHUD.CustomHUD.Refs.LHHealthBarRefs",
				"UpdateHealthUI");
			PatchModHudMethods(
				harmony,
				"LethalHudLiteralTranspiler",
				"LethalHUD.HUD.ScrapValueDisplay",
				"UpdateInventoryTotal");
			PatchModHudMethods(
				harmony,
				"LethalHudLiteralTranspiler",
				"LethalHUD.HUD.ClockController",
				"TryOverrideClock");
			PatchModHudMethods(
				harmony,
				"LethalHudLiteralTranspiler",
				"LethalHUD.Misc.StatsDisplay",
				"UpdateStatsText");
		}
		static IEnumerable<CodeInstruction> GeneralImprovementsHudLiteralTranspiler(
			IEnumerable<CodeInstruction> instructions) {
			return TranslateScopedHudLiterals(
				instructions, GeneralImprovementsHudTranslations.Scope);
		}
		void PatchGeneralImprovementsHud(Harmony harmony) {
			PatchModHudMethods(
				harmony,
				"GeneralImprovementsHudLiteralTranspiler",
				"GeneralImprovements.Patches.HUDManagerPatch",
				"Update");
			PatchModHudMethods(
				harmony,
				"GeneralImprovementsHudLiteralTranspiler",
				"GeneralImprovements.Utilities.ObjectHelper",
				"GetEntityHealthDescription");
		}
		static IEnumerable<CodeInstruction> AdvancedFeaturesHudLiteralTranspiler(
			IEnumerable<CodeInstruction> instructions) {
			return TranslateScopedHudLiterals(
				instructions, AdvancedFeaturesHudTranslations.Scope);
		}
		/// <summary>
		/// The Open method gets both the report transpiler and a postfix. Priority.Last makes the
		/// postfix run after other postfixes, so it sees the finished label text.
		/// </summary>
		void PatchAdvancedFeaturesHud(Harmony harmony) {
			var endscreen = AccessTools.TypeByName("AdvancedFeatures.Endscreen");
			if (endscreen == null) return;

			var open = AccessTools.Method(endscreen, "Open");
			Patch(harmony, open, "AdvancedReportTranspiler");
			if (open != null) {
				harmony.Patch(
					open,
					postfix: new HarmonyMethod(
						typeof(ScrapDisplayPlugin),
						nameof(TranslatePerformanceReport)) { priority = Priority.Last });
			}

			// The exact parameter list picks the three-argument overload, and the prefix rewrites
			// its third argument, the death reason.
			var addDeceasedNote = AccessTools.Method(
				endscreen,
				"AddDeceasedNote",
				new[] { typeof(ulong), typeof(string), typeof(string) });
			if (addDeceasedNote != null) {
				harmony.Patch(
					addDeceasedNote,
					prefix: new HarmonyMethod(
						typeof(ScrapDisplayPlugin),
						nameof(TranslateAdvancedDeathReason)));
			}

			// AnimateMenu goes through PatchStateMachine with the same literal-translating
			// transpiler.
			PatchStateMachine(
				harmony,
				endscreen,
				"AnimateMenu",
				"AdvancedFeaturesHudLiteralTranspiler");
		}
		/// <summary>
		/// After every ldloc.s, a call is inserted right after the load. The call passes the loaded
		/// value through PrepareAdvancedReportNotes and leaves the result on the stack in its
		/// place. Because the flag is cleared as soon as the call is emitted, the else branch only
		/// resets it on other opcodes.
		/// </summary>
		static IEnumerable<CodeInstruction> AdvancedReportTranspiler(
			IEnumerable<CodeInstruction> instructions) {
			var loadingString = false;
			foreach (var instruction in instructions) {
				if (instruction.opcode == OpCodes.Ldloc_S) loadingString = true;
				else if (instruction.opcode != OpCodes.Newobj
						 && instruction.opcode != OpCodes.Dup
						 && instruction.opcode != OpCodes.Call) loadingString = false;
				yield return instruction;
				if (loadingString) {
					loadingString = false;
					yield return new CodeInstruction(
						OpCodes.Call,
						typeof(ScrapDisplayPlugin)
							.GetMethod(nameof(PrepareAdvancedReportNotes),
								BindingFlags.NonPublic | BindingFlags.Static, null,
								new[] { typeof(string) }, null));
				}
			}
		}
		/// <summary>
		/// Null or empty text is returned as is. The Korean notes heading, trimmed, with or without
		/// a colon, becomes "Notes:". Other text goes through TranslateGameplayReport. A result
		/// still starting with the colon heading keeps its remainder, so "특이 사항: X" becomes "Notes:
		/// X".
		/// </summary>
		static string PrepareAdvancedReportNotes(string text) {
			if (string.IsNullOrEmpty(text)) return text;
			var heading = text.Trim();
			if (heading == "특이 사항" || heading == "특이 사항:") return "Notes:";
			var translated = TranslateGameplayReport(text);
			const string legacy = "특이 사항:";
			return translated.StartsWith(legacy, StringComparison.Ordinal)
				? "Notes:" + translated.Substring(legacy.Length)
				: translated;
		}
		/// <summary>
		/// Harmony binds __2 to the patched method's third argument by position.
		/// </summary>
		static void TranslateAdvancedDeathReason(ref string __2) {
			__2 = LocalizeAdvancedDeathReason(__2);
		}
		/// <summary>
		/// Lookup uses the trimmed reason, but blank or unknown reasons are returned exactly as
		/// passed, untrimmed.
		/// </summary>
		static string LocalizeAdvancedDeathReason(string reason) {
			string translated;
			return string.IsNullOrWhiteSpace(reason)
				|| !DeathReasons.TryGetValue(reason.Trim(), out translated)
					? reason : translated;
		}
		/// <summary>
		/// Reads the report's static Container and note-container fields by reflection from
		/// whichever type declares the patched method. A missing container or field simply leaves
		/// that part out.
		/// </summary>
		static void TranslatePerformanceReport(MethodBase __originalMethod) {
			var type = __originalMethod.DeclaringType;
			var containerField = AccessTools.Field(type, "Container");
			var root = containerField == null ? null : containerField.GetValue(null) as GameObject;
			if (root == null) return;
			var noteContainers = new Transform[3];
			string[] noteContainerFields = {
				"PlayerNoteContainer",
				"DeadNoteContainer",
				"MissingNoteContainer"
			};
			for (var index = 0; index < noteContainerFields.Length; index++) {
				var field = AccessTools.Field(type, noteContainerFields[index]);
				noteContainers[index] = field == null ? null : field.GetValue(null) as Transform;
			}
			foreach (var label in root.GetComponentsInChildren<TMP_Text>(true)) {
				// Labels inside any of the three note containers are left as they are.
				if (Array.Exists(noteContainers, row => row != null && label.transform.IsChildOf(row)))
					continue;
				// Literal backslash-n sequences become real newlines before trimming. The label is
				// always reassigned, so the normalized text is written back even when no
				// translation matches.
				var source = (label.text ?? "").Replace("\\n", "\n").Trim();
				string translated;
				label.text = ReportLabels.TryGetValue(source, out translated)
					? translated
					: AdvancedFeaturesHudTranslations.Scope.Translate(source);
			}
		}
		/// <summary>
		/// The input and scroll transpilers are skipped when LocalizationApi reports those methods
		/// as already patched, so they are not patched twice.
		/// </summary>
		void PatchTerminalUtils(Harmony harmony) {
			PatchRemovedStoreItems(harmony);
			var parser = AccessTools.TypeByName("TerminalUtils.Patches.TerminalParsePlayerSentencePatch");
			if (parser != null && !LocalizationApi.FormatterInputPatched) {
				Patch(harmony, AccessTools.Method(parser, "GameMethodPatch"),
					nameof(TerminalUtilsInputTranspiler));
			}
			var scroll = AccessTools.TypeByName("TerminalUtils.Patches.TerminalScrollMousePatch");
			if (scroll != null && !LocalizationApi.FormatterScrollPatched) {
				Patch(harmony, AccessTools.Method(scroll, "ScrollMouse_performed"),
					nameof(TerminalUtilsScrollTranspiler));
			}
			// Each of the three node types that has GetNodeText(TerminalNode) gets a layout
			// transpiler plus a last-priority postfix that translates the finished page.
			foreach (var type in new[] { "MoonCatalogue", "StoreCatalogue", "Scan" }) {
				var catalogueType = AccessTools.TypeByName("TerminalUtils.Nodes." + type);
				var method = catalogueType == null
					? null
					: AccessTools.Method(catalogueType, "GetNodeText", new[] { typeof(TerminalNode) });
				if (method == null) continue;
				harmony.Patch(method,
					transpiler: new HarmonyMethod(
						typeof(ScrapDisplayPlugin),
						nameof(FormatterLayoutTranspiler)),
					postfix: new HarmonyMethod(
						typeof(ScrapDisplayPlugin),
						nameof(TranslateTerminalUtilsNode)) { priority = Priority.Last });
			}
		}
		/// <summary>
		/// All four types must be loaded. The postfix is registered only when every reflected
		/// member was found, so FilterRemovedStoreItems can read the cached fields without null
		/// checks.
		/// </summary>
		void PatchRemovedStoreItems(Harmony harmony) {
			var terminalManager = AccessTools.TypeByName("TerminalUtils.TerminalManager");
			var storeItem = AccessTools.TypeByName("MrovLib.ContentType.BuyableItem");
			var items = AccessTools.TypeByName("LethalLib.Modules.Items");
			var shopItem = AccessTools.TypeByName("LethalLib.Modules.Items+ShopItem");
			if (terminalManager == null || storeItem == null || items == null || shopItem == null) return;
			terminalStoreEntryItem = AccessTools.Field(storeItem, "Item");
			terminalShopRegistrations = AccessTools.Field(items, "shopItems");
			terminalShopItem = AccessTools.Field(shopItem, "item");
			terminalShopWasRemoved = AccessTools.Field(shopItem, "wasRemoved");
			var currentStore = AccessTools.Method(terminalManager, "GetCurrentStoreItems");
			if (currentStore == null || terminalStoreEntryItem == null || terminalShopRegistrations == null
				|| terminalShopItem == null || terminalShopWasRemoved == null) {
				Logger.LogWarning("Terminal store compatibility: unsupported shop registration layout.");
				return;
			}
			harmony.Patch(currentStore,
				postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(FilterRemovedStoreItems)));
			Logger.LogInfo("Terminal store compatibility: hide explicitly removed LethalLib products.");
		}
		/// <summary>
		/// The returned list is changed in place, so the caller of the patched method receives it
		/// already filtered. A result that is not an IList is left alone.
		/// </summary>
		static void FilterRemovedStoreItems(object __result) {
			var items = __result as System.Collections.IList;
			var registrations = terminalShopRegistrations.GetValue(null) as System.Collections.IEnumerable;
			if (items == null || registrations == null) return;
			var removed = new HashSet<Item>();
			foreach (var registration in registrations) {
				// Only registrations flagged as removed contribute their item to the set.
				if (registration == null || !(bool)terminalShopWasRemoved.GetValue(registration)) continue;
				var item = terminalShopItem.GetValue(registration) as Item;
				if (item != null) removed.Add(item);
			}
			// Walks backwards so RemoveAt does not shift unvisited entries. Entries that are not
			// of the buyable-item type are kept.
			for (var index = items.Count - 1; index >= 0; index--) {
				var entry = items[index];
				if (entry == null || !terminalStoreEntryItem.DeclaringType.IsInstanceOfType(entry)) continue;
				var item = terminalStoreEntryItem.GetValue(entry) as Item;
				if (item != null && removed.Contains(item)) items.RemoveAt(index);
			}
		}
		/// <summary>
		/// After each read of TMP_InputField.text, an inserted call replaces the string on the
		/// stack with its translated form before the original code uses it.
		/// </summary>
		static IEnumerable<CodeInstruction> TerminalUtilsInputTranspiler(
			IEnumerable<CodeInstruction> instructions) {
			foreach (var instruction in instructions) {
				yield return instruction;
				if (instruction.Calls(AccessTools.PropertyGetter(
					typeof(TMP_InputField), nameof(TMP_InputField.text)))) {
					yield return new CodeInstruction(OpCodes.Call,
						typeof(ScrapDisplayPlugin).GetMethod(
							nameof(TranslateTerminalUtilsInput),
							BindingFlags.NonPublic | BindingFlags.Static, null,
							new[] { typeof(string) }, null));
				}
			}
		}
		/// <summary>
		/// Matches a verb at the start, after optional whitespace, followed by whitespace or the
		/// end. Korean verbs map to their English commands, while English verbs keep the casing
		/// typed. Leading whitespace is dropped, so "  sort  name" becomes "sort  name". Input that
		/// does not match is returned unchanged.
		/// </summary>
		static string TranslateTerminalUtilsInput(string input) {
			var match = Regex.Match(input,
				@"^\s*(?<verb>정렬|필터|미리보기|sort|filter|preview)(?=\s|$)(?<args>.*)$",
				RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
			if (!match.Success) return input;
			var verb = match.Groups["verb"].Value;
			var command = verb == "정렬" ? "sort"
				: verb == "필터" ? "filter"
				: verb == "미리보기" ? "preview"
				: verb;
			var args = match.Groups["args"].Value;
			// Each option's value is replaced by its key only where it stands as a whole
			// whitespace-delimited token, not inside a longer word.
			foreach (var pair in TerminalUtilsOptions) {
				args = Regex.Replace(args,
					@"(?<!\S)" + Regex.Escape(pair.Value) + @"(?!\S)", pair.Key);
			}
			return command + args;
		}
		static IEnumerable<CodeInstruction> TerminalUtilsScrollTranspiler(
			IEnumerable<CodeInstruction> instructions) {
			foreach (var instruction in instructions) yield return instruction;
		}
		static string FormatterPageName(string name) {
			return name == "MoonCatalogue" ? "Moons" : name == "StoreCatalogue" ? "Store" : name;
		}
		/// <summary>
		/// Empty output is left alone. Only the Moons page gets catalogue-line translation first,
		/// and every page, including "Scan", then goes through LocalizeTerminalPage.
		/// </summary>
		static void TranslateTerminalUtilsNode(object __instance, TerminalNode __0, ref string __result) {
			if (string.IsNullOrEmpty(__result)) return;
			var page = FormatterPageName(__instance.GetType().Name);
			if (page == "Moons") __result = TranslateTerminalUtilsCatalogue(__result);
			__result = LocalizeTerminalPage(__result, __0, page);
		}
		/// <summary>
		/// The inline "; FILTER:" is moved onto its own line so the multiline ^ anchor can match
		/// it. Each PREVIEW, SORT or FILTER line is then translated without its leading
		/// indentation. For example, "  SORT: x; FILTER: y" becomes the two lines "SORT: x" and
		/// "FILTER: y", each passed to TranslateFormatterDetail.
		/// </summary>
		static string TranslateTerminalUtilsCatalogue(string text) {
			return Regex.Replace(text.Replace("; FILTER:", "\nFILTER:"),
				@"(?m)^[ \t]*(?:PREVIEW|SORT|FILTER):[^\r\n]*",
				match => TranslateFormatterDetail(match.Value.TrimStart()));
		}
		static string TranslateUtilsScan(string text) {
			text = text.Replace("Scanning all scrap:", "전체 스크랩을 스캔합니다.");
			text = text.Replace("Scanning scrap on the moon:", "위성의 스크랩을 스캔합니다.");
			text = text.Replace("Scanning scrap in the ship:", "함선의 스크랩을 스캔합니다.");
			text = text.Replace("SCANNING MOON", "위성 스캔 중");
			text = text.Replace("SCANNING SHIP", "함선 스캔 중");
			// The count, the optional "about" and the dollar amount are carried over. For example,
			// "Found 1 scrap item, worth about $120." becomes "스크랩 1개 발견 (약 $120).".
			return Regex.Replace(text,
				@"Found (\d+) scrap items?, worth (about )?(\$[\d,.]+)\.",
				match => "스크랩 " + match.Groups[1].Value + "개 발견 ("
					+ (match.Groups[2].Success ? "약 " : "")
					+ match.Groups[3].Value + ").");
		}
		/// <summary>
		/// True only for a non-null object whose runtime type's full name starts with that
		/// namespace prefix.
		/// </summary>
		static bool IsLguApplication(object application) {
			return application != null && application.GetType().FullName
				.StartsWith("MoreShipUpgrades.UI.Application.", StringComparison.Ordinal);
		}
	}
}
