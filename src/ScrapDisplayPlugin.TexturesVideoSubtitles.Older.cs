/*
 * Replaces chosen note, sign, poster and screen textures with images embedded in the plugin
 * assembly, and shows subtitles for cassette video players and route audio on a HUD overlay.
 * TranslateLocalizedMaterial passes a material through the board rules and then through the
 * registered-texture table. Both load images through TryLoadTranslatedTexture, which caches each
 * loaded resource by name. InitializeVideoSubtitles must run first: it reads the subtitle table
 * and installs Harmony postfixes that register cassette screen players and call
 * UpdateVideoSubtitles on every HUD frame. Each frame the nearest mapped video in range, or a
 * route audio cue, picks the line that ShowVideoSubtitle draws, and each status change is logged
 * once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;
using BepInEx;
using DunGen;
using LethalLevelLoader;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using TMPro;
using UnityEngine.Serialization;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Decides in two stages whether any texture on the material gets swapped. First it
        /// classifies the material from its name and the moon, and returns early if it falls in no
        /// category. Then, for each texture slot, it requires an exact texture name and pixel size
        /// before building the embedded resource name.
        /// </summary>
        private static void TranslateBoardMaterial(Material material, string moon)
        {
            if (material == null) return;
            string materialName = material.name;
            // Runtime material copies carry the " (Instance)" suffix, so it is stripped and shared
            // and instanced materials match the same names.
            if (materialName.EndsWith(" (Instance)", StringComparison.Ordinal))
                materialName = materialName.Substring(0, materialName.Length - " (Instance)".Length);
            bool isTrite = moon == "Trite";
            bool isEtern = moon == "Etern";
            bool isCentrus = moon == "Centrus";
            bool isFilitrios = moon == "Filitrios";
            bool isExtort = moon == "Extort";
            bool isPolarus = moon == "Polarus";
            bool isGloom = moon == "Gloom";
            bool isFissionC = moon == "Fission-C";
            bool isUtril = moon == "Utril";
            // These category flags depend only on the material name (and sometimes the moon).
            // Later chains test them in a fixed order, so when two flags are true the earlier one
            // in each chain wins.
            bool isDonnahueNote = materialName == "DonnahueNote";
            bool isTask2Note = materialName == "Task2Mtl";
            bool isChasmNote = materialName == "ChasmNoteMtl";
            bool isMerchantNote = moon == "Gratar" && materialName == "signmtl";
            bool isCrystalWarning = moon == "Cubatres" && materialName == "Rusty1 2";
            bool isClassicArtNote = materialName == "NoteMtl" || materialName == "BuymeSignButCool";
            bool isArtMuseumBoard = materialName == "BattleBoardMtl" || materialName == "BattleBoardMtl 1";
            bool isEmpraPlayerSticker =
                moon == "Empra" &&
                (materialName == "Material" || materialName == "BetaBadgeTex");
            bool isEmpraDiary =
                materialName == "Amber'sDiary" ||
                System.Text.RegularExpressions.Regex.IsMatch(materialName, "^GuidePage1(?: [1-3])?$");
            bool isAlcatrasPrisonNote =
                System.Text.RegularExpressions.Regex.IsMatch(materialName, "^Prisonersnote[1-4]Mtl$");
            bool isAtlanticaWetNote =
                System.Text.RegularExpressions.Regex.IsMatch(materialName, "^wetnote[1-4]mtl$");
            bool isAcidirLostNote =
                System.Text.RegularExpressions.Regex.IsMatch(materialName, "^lostnote[1-4]$");
            bool isRepressStickerBoard = materialName == "idkmanmtl";
            bool isRepressWarningStickers = materialName == "WarningStickers";
            bool isRepressBinStickers = materialName == "BinStickers";
            bool isMotraOrOldredPosterBoard =
                (moon == "Motra" || moon == "Oldred") && materialName == "PosterMtl";
            bool isSewiredNoSignalScreen =
                moon == "Truth" &&
                System.Text.RegularExpressions.Regex.IsMatch(materialName, "^NoSignal [1-3]$");
            bool isRelaySignalScreen = materialName == "NoSignalMtl";
            bool isCunninghamSheet =
                System.Text.RegularExpressions.Regex.IsMatch(materialName, "^WhiteBoardMtl [1-3]$") &&
                (moon == "Polarus" || moon == "Porcerin" || moon == "Infernis");
            bool isRouteDownloadTerminal =
                System.Text.RegularExpressions.Regex.IsMatch(materialName, "^Terminal[1-4]Mtl$");
            // The early return keeps only the listed categories plus a per-moon allow rule. On
            // Trite the name must start with FloppyTerminal or graffiti_, or match the poster
            // pattern. On Polarus every material passes, because !isPolarus makes the whole clause
            // false. On a moon matching no branch, only an empty moon name with "WhiteBoardMtl 1"
            // gets through.
            if (!isRouteDownloadTerminal && !isCunninghamSheet && !isDonnahueNote && !isTask2Note &&
                !isChasmNote && !isMerchantNote && !isCrystalWarning &&
                !isClassicArtNote && !isArtMuseumBoard &&
                !isEmpraPlayerSticker && !isEmpraDiary &&
                !isAlcatrasPrisonNote && !isAtlanticaWetNote && !isAcidirLostNote &&
                !isRepressStickerBoard && !isRepressWarningStickers && !isRepressBinStickers &&
                !isMotraOrOldredPosterBoard && !isSewiredNoSignalScreen && !isRelaySignalScreen && (
                isTrite
                    ? !materialName.StartsWith("FloppyTerminal", StringComparison.Ordinal) &&
                      !materialName.StartsWith("graffiti_", StringComparison.Ordinal) &&
                      !System.Text.RegularExpressions.Regex.IsMatch(materialName, "^(?:PosterMtl|(?:burnt_)?poster_[1-3]mtl)$")
                    : isEtern
                    ? !System.Text.RegularExpressions.Regex.IsMatch(materialName, "^(crazy_text[1-7]mtl|signmtl)$")
                    : isCentrus
                    ? materialName != "SuitmanGraffitiMtl"
                    : isFilitrios
                    ? !System.Text.RegularExpressions.Regex.IsMatch(materialName, "^(poster_1mtl|poster_3mtl(?: 1)?)$")
                    : isExtort
                    ? materialName != "SignifiersMtl" &&
                      !System.Text.RegularExpressions.Regex.IsMatch(materialName, "^ZoneSign(?: [1-5])?$")
                    : !isPolarus && (
                        isGloom ? materialName != "postermtl"
                        : isFissionC ? materialName != "warningsignmtl"
                        : isUtril ? materialName != "MapMtl"
                        : moon.Length != 0 || materialName != "WhiteBoardMtl 1")))
                return;

            // Every texture property is visited, so a material whose slots hold several matching
            // textures can have each slot replaced.
            foreach (string property in material.GetTexturePropertyNames())
            {
                Texture texture = material.GetTexture(property);
                if (texture == null) continue;
                // For "Terminal3Mtl", index 8 is the digit '3', so only a texture named "Ter_3" at
                // 256x256 qualifies.
                bool routeDownloadTexture =
                    isRouteDownloadTerminal && texture.width == 256 && texture.height == 256 &&
                    texture.name == "Ter_" + materialName[8];
                bool donnahueNoteTexture = isDonnahueNote && texture.width == 1024 &&
                    texture.height == 2048 && texture.name == "Donnahue'sNote";
                bool task2NoteTexture = isTask2Note && texture.width == 512 &&
                    texture.height == 1024 && texture.name == "TravellersNote2";
                bool chasmNoteTexture = isChasmNote && texture.width == 512 &&
                    texture.height == 1024 && texture.name == "ChasmNote";
                bool merchantNoteTexture = isMerchantNote && texture.width == 512 &&
                    texture.height == 256 && texture.name == "takerstsign_texture";
                bool crystalWarningTexture = isCrystalWarning && texture.width == 512 &&
                    texture.height == 512 && texture.name == "rusty_metal_texture_warning";
                bool artMuseumBoardTexture = isArtMuseumBoard && texture.width == 512 &&
                    texture.height == 512 && texture.name == (materialName == "BattleBoardMtl" ? "BoardTexture2" : "BoardTexture");
                bool classicArtNoteTexture = isClassicArtNote && texture.width == 512 && texture.height == 512 &&
                    texture.name == (materialName == "NoteMtl" ? "Note" : "BuymeSignButCool");
                // && binds tighter than ||, so this is true for either of two exact name and size
                // pairs. It is only consulted when isEmpraPlayerSticker is set.
                bool playerLevelStickerTexture =
                    materialName == "Material" && texture.width == 256 && texture.height == 512 &&
                    texture.name == "PlayerLevelStickers" ||
                    materialName == "BetaBadgeTex" && texture.width == 512 && texture.height == 128 &&
                    texture.name == "PlayerLevelStickers 1";
                bool playerDiaryNameTexture =
                    materialName == "Amber'sDiary" && texture.width == 256 && texture.height == 128 &&
                    texture.name == "Ambers diary name";
                // The page number is 1 for "GuidePage1". Otherwise it is the digit at index 11
                // plus one: "GuidePage1 2" has '2' at index 11, so the expected texture name ends
                // in 3.
                bool playerDiaryPageTexture =
                    isEmpraDiary && materialName != "Amber'sDiary" &&
                    texture.width == 1024 && texture.height == 2048 &&
                    texture.name == "AmberNote" +
                        (materialName == "GuidePage1" ? 1 : materialName[11] - '0' + 1);
                // "Prisonersnote" is 13 characters, so the digit sits at index 13 and the full
                // name is 17 long. "Prisonersnote2Mtl" expects "prisonernote2", while the fourth
                // note expects "guardnote".
                bool alcatrasPrisonNoteTexture =
                    materialName.Length == 17 && materialName.StartsWith("Prisonersnote", StringComparison.Ordinal) &&
                    texture.width == 1024 && texture.height == 1024 &&
                    texture.name == (materialName == "Prisonersnote4Mtl" ? "guardnote" : "prisonernote" + materialName[13]);
                // "wetnote3mtl" has the digit at index 7 and length 11, so the expected texture is
                // "wet_note_3".
                bool atlanticaWetNoteTexture =
                    materialName.Length == 11 && materialName.StartsWith("wetnote", StringComparison.Ordinal) &&
                    texture.width == 512 &&
                    texture.height == 512 && texture.name == "wet_note_" + materialName[7];
                // "lostnote2" has the digit at index 8 and length 9, so the expected texture is
                // "lostnote_2".
                bool acidirLostNoteTexture =
                    materialName.Length == 9 && materialName.StartsWith("lostnote", StringComparison.Ordinal) &&
                    texture.width == 512 && texture.height == 512 &&
                    texture.name == "lostnote_" + materialName[8];
                bool repressStickerBoardTexture =
                    isRepressStickerBoard && texture.width == 512 && texture.height == 256 &&
                    texture.name == "note";
                bool repressWarningStickersTexture =
                    isRepressWarningStickers && texture.width == 256 && texture.height == 149 &&
                    texture.name == "warningStickers";
                bool repressBinStickersTexture =
                    isRepressBinStickers && texture.width == 412 && texture.height == 273 &&
                    texture.name == "containerStickers";
                bool motraOrOldredPosterBoardTexture =
                    isMotraOrOldredPosterBoard && texture.width == 1024 && texture.height == 1024 &&
                    texture.name == "trite_poster_1";
                // In "NoSignal 2" the digit is at index 9. Adding one gives 3, so the expected
                // texture is "No Signal3".
                bool sewiredNoSignalScreenTexture =
                    isSewiredNoSignalScreen && texture.width == 128 && texture.height == 64 &&
                    texture.name == "No Signal" + (materialName[9] - '0' + 1);
                bool relaySignalScreenTexture =
                    isRelaySignalScreen && texture.width == 1024 && texture.height == 512 &&
                    texture.name == "NoSignal";
                bool cunninghamSheetTexture = isCunninghamSheet && texture.width == 1024 &&
                    texture.height == 1024 && System.Text.RegularExpressions.Regex.IsMatch(
                        texture.name, "^CunninghamWhiteboard[1-3]$");
                // Picks the one precomputed check that belongs to the material's category, in the
                // same priority order as the gate above. Only materials in no explicit category
                // fall through to the per-moon name and size rules. The final fallback covers
                // Filitrios posters and the empty-moon whiteboard.
                bool translatable = isRouteDownloadTerminal
                    ? routeDownloadTexture
                    : isCunninghamSheet
                    ? cunninghamSheetTexture
                    : isDonnahueNote
                    ? donnahueNoteTexture
                    : isTask2Note
                    ? task2NoteTexture
                    : isChasmNote
                    ? chasmNoteTexture
                    : isMerchantNote
                    ? merchantNoteTexture
                    : isCrystalWarning
                    ? crystalWarningTexture
                    : isArtMuseumBoard
                    ? artMuseumBoardTexture
                    : isClassicArtNote
                    ? classicArtNoteTexture
                    : isEmpraPlayerSticker
                    ? playerLevelStickerTexture
                    : isEmpraDiary
                    ? playerDiaryNameTexture || playerDiaryPageTexture
                    : isAlcatrasPrisonNote
                    ? alcatrasPrisonNoteTexture
                    : isAtlanticaWetNote
                    ? atlanticaWetNoteTexture
                    : isAcidirLostNote
                    ? acidirLostNoteTexture
                    : isRepressStickerBoard
                    ? repressStickerBoardTexture
                    : isRepressWarningStickers
                    ? repressWarningStickersTexture
                    : isRepressBinStickers
                    ? repressBinStickersTexture
                    : isMotraOrOldredPosterBoard
                    ? motraOrOldredPosterBoardTexture
                    : isSewiredNoSignalScreen
                    ? sewiredNoSignalScreenTexture
                    : isRelaySignalScreen
                    ? relaySignalScreenTexture
                    : isTrite
                    ? texture.width == 1024 && texture.height == 512 &&
                        System.Text.RegularExpressions.Regex.IsMatch(texture.name, "^graffiti_[1-478]$") ||
                        texture.width == 256 && texture.height == 256 &&
                        System.Text.RegularExpressions.Regex.IsMatch(texture.name, "^RouteDownloadTerminal[1-4]?$") ||
                        texture.width == 1024 && texture.height == 1024 &&
                        System.Text.RegularExpressions.Regex.IsMatch(texture.name, "^(?:burnt_)?trite_poster_[1-3]$")
                    : isEtern
                    ? texture.width == 512 && texture.height == 512 &&
                        System.Text.RegularExpressions.Regex.IsMatch(texture.name, "^writing_texture_[1-6]$") ||
                        texture.width == 512 && texture.height == 256 && texture.name == "sign_texture" ||
                        materialName == "crazy_text7mtl" && texture.width == 1024 && texture.height == 512 &&
                        texture.name == "The eye in the sky"
                    : isCentrus
                    ? texture.width == 512 && texture.height == 512 && texture.name == "SuitmanGraffiti"
                    : isExtort
                    ? texture.width == 1024 &&
                        (texture.height == 128 && System.Text.RegularExpressions.Regex.IsMatch(
                            texture.name, "^(forest|bushgrove|forklifts|rockdump|oldCabin|logstorage)sign$") ||
                         texture.height == 1024 && texture.name == "signs" && materialName == "SignifiersMtl")
                    : isPolarus
                    ? texture.width == 1024 && texture.height == 512 &&
                        System.Text.RegularExpressions.Regex.IsMatch(
                            texture.name, "^(?:magosign(?:2|3|birthday)|quietsign)$") ||
                        texture.width == 512 && texture.height == 1024 &&
                        System.Text.RegularExpressions.Regex.IsMatch(texture.name, "^scribbled_note_[1-4]_texture$")
                    : isGloom
                    ? texture.width == 512 && texture.height == 1024 && texture.name == "gloom poster"
                    : isFissionC
                    ? texture.width == 512 && texture.height == 256 && texture.name == "warning_sign"
                    : isUtril
                    ? texture.width == 512 && texture.height == 512 && texture.name == "Sign"
                    : texture.width == 1024 && texture.height == 1024 &&
                        (isFilitrios
                            ? System.Text.RegularExpressions.Regex.IsMatch(texture.name, "^trite_poster_(1|3|3-1)$")
                            : texture.name == "Whiteboard" || texture.name == "Whiteboard2");
                // A texture whose name or size differs from the expected one is left untouched.
                // This keeps other art that shares a material name from being replaced.
                if (!translatable) continue;
                // Cunningham sheets are grouped under one prefix whatever their moon. The listed
                // moons use their own name plus a dot, and Trite and the empty-moon whiteboard use
                // no prefix. For example, Polarus with "quietsign" gives "Polarus.quietsign.png".
                string resourcePrefix = isCunninghamSheet
                    ? "Cunningham."
                    : isEtern || isCentrus || isFilitrios || isExtort || isPolarus ||
                        isFissionC || isUtril
                        ? moon + "."
                        : "";
                // Categories with one fixed image map to a constant resource name. The others
                // append the matched texture name, so one material can map to several images, such
                // as "LogReader.Ter_3.png".
                string resource = isRouteDownloadTerminal
                    ? "LogReader." + texture.name + ".png"
                    : isDonnahueNote
                    ? "Cosmocos.DonnahueNote.png"
                    : isTask2Note
                    ? "Faith.TravellersNote2.png"
                    : isChasmNote
                    ? "Junic.ChasmNote.png"
                    : isMerchantNote
                    ? "Gratar.TakerstSign.png"
                    : isCrystalWarning
                    ? "Cubatres.CrystalWarning.png"
                    : isArtMuseumBoard || isClassicArtNote
                    ? "ArtMuseum." + texture.name + ".png"
                    : isEmpraPlayerSticker
                    ? "Empra." + texture.name + ".png"
                    : isEmpraDiary
                    ? "Empra.Diary." + texture.name + ".png"
                    : isAlcatrasPrisonNote
                    ? "Alcatras." + texture.name + ".png"
                    : isAtlanticaWetNote
                    ? "Atlantica." + texture.name + ".png"
                    : isAcidirLostNote
                    ? "Acidir." + texture.name + ".png"
                    : isRepressStickerBoard || isRepressWarningStickers || isRepressBinStickers
                    ? "Repress." + texture.name + ".png"
                    : isSewiredNoSignalScreen || isRelaySignalScreen
                    ? "Monitor." + texture.name + ".png"
                    : isGloom ? "Gloom.Poster.png"
                    : resourcePrefix + texture.name + ".png";
                // The slot keeps its original texture when the resource is absent or fails to
                // decode.
                if (TryLoadTranslatedTexture(texture, resource, out Texture2D translated))
                    material.SetTexture(property, translated);
            }
        }

        /// <summary>
        /// Returns a decoded texture for an embedded resource name, loading it once and reusing it
        /// afterwards. Every later material that asks for the same resource gets the same Texture2D
        /// object. That object keeps the name and the filter and wrap modes copied from the first
        /// original texture.
        /// </summary>
        private static bool TryLoadTranslatedTexture(Texture original, string resource, out Texture2D translated)
        {
            if (TranslatedTextures.TryGetValue(resource, out translated)) return true;
            // A null stream means no resource has that name. Such misses are not cached, so the
            // lookup repeats on each call.
            using (Stream input = typeof(ScrapDisplayPlugin).Assembly.GetManifestResourceStream(resource))
            {
                if (input == null) return false;
                using (MemoryStream output = new MemoryStream())
                {
                    input.CopyTo(output);
                    // The 2x2 size is only a placeholder; LoadImage resizes the texture to the
                    // decoded image. The final true argument tells LoadImage to drop the CPU-side
                    // pixel copy after upload.
                    translated = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                    if (!ImageConversion.LoadImage(translated, output.ToArray(), true))
                    {
                        // A failed decode destroys the placeholder so no empty texture is left
                        // behind. The resource is not cached and will be tried again later.
                        Object.Destroy(translated);
                        translated = null;
                        return false;
                    }
                }
            }
            translated.name = original.name + " (Korean)";
            translated.filterMode = original.filterMode;
            translated.wrapMode = original.wrapMode;
            TranslatedTextures.Add(resource, translated);
            return true;
        }

        /// <summary>
        /// Swaps textures listed in WesleyTextureMaterials, keyed by the stripped material name.
        /// The registration's ToyStore flag must equal toyStoreBadge, so entries flagged one way
        /// are skipped by callers passing the other value.
        /// </summary>
        private static void TranslateWesleyTextureMaterial(Material material,
            bool toyStoreBadge = false)
        {
            if (material == null) return;
            string materialName = material.name;
            if (materialName.EndsWith(" (Instance)", StringComparison.Ordinal))
                materialName = materialName.Substring(0, materialName.Length - " (Instance)".Length);
            if (!WesleyTextureMaterials.TryGetValue(materialName, out TextureRegistration registration) ||
                registration.ToyStore != toyStoreBadge) return;
            string resource = registration.Path;
            string texture = registration.Texture;
            // Both property names are tried so that materials using either texture slot name can
            // be handled. Missing properties are skipped.
            foreach (string property in new[] { "_BaseColorMap", "_MainTex" })
            {
                if (!material.HasProperty(property)) continue;
                Texture original = material.GetTexture(property);
                // The original must match the registered texture name, width and height exactly.
                // This avoids replacing a different texture that happens to sit on a material with
                // the same name.
                if (original == null || original.name != texture ||
                    original.width != registration.Width || original.height != registration.Height) continue;
                // The decoded image must have the same size as the original, or the slot is left
                // as it is. The decoded texture is cached even when the sizes differ.
                if (TryLoadTranslatedTexture(original, "WesleyTexture." + resource + ".png", out Texture2D translated) &&
                    original.width == translated.width && original.height == translated.height)
                    material.SetTexture(property, translated);
            }
        }

        /// <summary>
        /// Runs both translation paths on one material. The registered-texture pass uses the
        /// default toyStoreBadge of false.
        /// </summary>
        private static void TranslateLocalizedMaterial(Material material, string moon)
        {
            TranslateBoardMaterial(material, moon);
            TranslateWesleyTextureMaterial(material);
        }

        /// <summary>
        /// This is called every frame from the HUD hook, so it logs only when the status string
        /// changes. A repeated status is silent until a different one comes in between.
        /// </summary>
        private void ReportVideoSubtitleStatus(string status, string details)
        {
            if (videoSubtitleStatus == status) return;
            videoSubtitleStatus = status;
            Logger.LogInfo("Wesley video subtitles: " + status + " | " + details);
        }

        private void InitializeVideoSubtitles(Harmony harmony)
        {
            // The audio subtitle setup and the HUD Update hook are installed before the cassette
            // loader check. Route and event audio subtitles therefore still update when that
            // loader type is absent.
            InitializeRouteAudioSubtitles();
            InitializeEventAudioSubtitles(harmony);
            harmony.Patch(
                AccessTools.Method(typeof(HUDManager), "Update"),
                postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(UpdateVideoSubtitlesFromHud)));
            Logger.LogInfo("Wesley subtitles: runtime r35-berunah-audio; HUD Update hook installed.");
            // The loader type is resolved by name at runtime, so the plugin still loads without
            // that assembly and video subtitles are simply turned off.
            Type cassetteLoader = AccessTools.TypeByName("WesleyMoonScripts.Components.LevelCassetteLoader");
            if (cassetteLoader == null)
            {
                Logger.LogInfo("Wesley video subtitles: cassette loader is not installed.");
                return;
            }
            cassetteScreenPlayer = AccessTools.Field(cassetteLoader, "screenPlayer");
            if (cassetteScreenPlayer == null)
            {
                Logger.LogWarning("Wesley video subtitles: screenPlayer field was not found.");
                return;
            }

            Assembly assembly = GetType().Assembly;
            // Each table row needs exactly three tab-separated fields: the clip name used as the
            // key, then the resource holding its subtitle track. The third field is not read.
            // Blank lines, lines starting with '#' and rows whose resource is "-" are skipped.
            using (Stream manifest = assembly.GetManifestResourceStream("WesleyVideoSubtitles.tsv"))
            using (StreamReader reader = new StreamReader(manifest))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                        continue;
                    string[] fields = line.Split('\t');
                    if (fields.Length != 3 || fields[1] == "-")
                        continue;
                    // Any exception while opening, parsing or adding one track is logged, and only
                    // that row is skipped.
                    try
                    {
                        using (Stream subtitleStream = assembly.GetManifestResourceStream(fields[1]))
                        using (StreamReader subtitleReader = new StreamReader(subtitleStream))
                            videoSubtitles.Add(fields[0], WesleySubtitleTrack.Read(subtitleReader));
                    }
                    catch (Exception exception)
                    {
                        Logger.LogWarning("Could not read video subtitles for " + fields[0] + ": " + exception);
                    }
                }
            }

            // Both hooks send the loader instance to RegisterSubtitlePlayer so its screenPlayer is
            // captured once the object spawns or loads a cassette.
            foreach (string methodName in new[] { "OnNetworkSpawn", "LoadCassette" })
            {
                MethodInfo method = AccessTools.Method(cassetteLoader, methodName);
                if (method != null)
                    harmony.Patch(method,
                        postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(RegisterSubtitlePlayer)));
                else Logger.LogWarning("Wesley video subtitle hook was not found: " + methodName);
            }
            // The Update postfix registers the player every frame as well, which catches a
            // screenPlayer assigned after the other hooks ran. RegisterSubtitlePlayer's Contains
            // check keeps this from adding duplicates.
            harmony.Patch(
                AccessTools.Method(cassetteLoader, "Update"),
                postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(RegisterSubtitlePlayer)));
            Logger.LogInfo("Wesley video subtitles loaded: " + videoSubtitles.Count + " tracks.");
        }

        /// <summary>
        /// A static Harmony postfix; Harmony supplies the patched loader object as __instance. It
        /// reads the screenPlayer field by reflection and adds the VideoPlayer to subtitlePlayers
        /// once.
        /// </summary>
        private static void RegisterSubtitlePlayer(Component __instance)
        {
            if (ReferenceEquals(instance, null) || instance.cassetteScreenPlayer == null) return;
            // The pattern match also fails when the field holds null, so loaders without a screen
            // player are ignored.
            if (!(instance.cassetteScreenPlayer.GetValue(__instance) is VideoPlayer player)) return;
            // This is Unity's overloaded null test, which also rejects a destroyed player still
            // held by the field.
            if (player != null && !instance.subtitlePlayers.Contains(player))
            {
                instance.subtitlePlayers.Add(player);
                instance.Logger.LogInfo("Wesley video subtitles: registered player " +
                    player.name + " at " + player.transform.position);
            }
        }

        /// <summary>
        /// The HUD Update postfix that drives video subtitle updates. ReferenceEquals checks for a
        /// plain C# null, while the logged instance != null uses Unity's check and shows whether
        /// the plugin object has been destroyed.
        /// </summary>
        private static void UpdateVideoSubtitlesFromHud()
        {
            if (ReferenceEquals(instance, null)) return;
            // The flag makes the start message appear only on the first HUD frame.
            if (!instance.videoSubtitleHudTickStarted)
            {
                instance.videoSubtitleHudTickStarted = true;
                instance.Logger.LogInfo("Wesley video subtitles: HUD frame updates started; plugin Unity object alive=" +
                    (instance != null));
            }
            instance.UpdateVideoSubtitles();
        }

        private void UpdateVideoSubtitles()
        {
            GameNetworkManager network = GameNetworkManager.Instance;
            PlayerControllerB localPlayer = network == null ? null : network.localPlayerController;
            // When there is no camera, any shown line is hidden at once so it does not stay on
            // screen after the local player or camera goes away.
            Camera listeningCamera = SelectSubtitleCamera(localPlayer == null ? null : localPlayer.gameplayCamera);
            if (listeningCamera == null || !listeningCamera.isActiveAndEnabled)
            {
                ReportVideoSubtitleStatus("waiting-camera", "local player or gameplay camera is unavailable");
                ShowVideoSubtitle("");
                return;
            }
            VideoPlayer bestPlayer = null;
            WesleySubtitleTrack bestTrack = null;
            // Distances are compared squared, so 900 limits video subtitles to players within 30
            // units. A player 20 units away gives 400 and can be chosen, while one 40 units away
            // gives 1600 and is not.
            float bestDistance = 900f;
            int playingCount = 0;
            string firstMissingClip = "";
            float nearestUnmappedPlayerDistance = float.PositiveInfinity;
            // The loop runs backwards so that RemoveAt on destroyed players does not skip the next
            // entry.
            for (int index = subtitlePlayers.Count - 1; index >= 0; index--)
            {
                VideoPlayer player = subtitlePlayers[index];
                if (player == null) { subtitlePlayers.RemoveAt(index); continue; }
                // Paused players still count, so their subtitle at the current time stays visible.
                // Stopped players and players without a clip are ignored.
                if (!player.isActiveAndEnabled || !player.isPlaying && !player.isPaused || player.clip == null) continue;
                playingCount++;
                // The clip name is the key into the table loaded at startup. An unknown clip is
                // remembered for the status message only.
                if (!videoSubtitles.TryGetValue(player.clip.name, out WesleySubtitleTrack track))
                {
                    firstMissingClip = player.clip.name;
                    continue;
                }
                Vector3 playerPosition = player.transform.position;
                float distance = (playerPosition - listeningCamera.transform.position).sqrMagnitude;
                // A player at or beyond the current best squared distance is skipped. This keeps
                // the closest mapped player, and the smallest skipped distance is kept for the
                // status message.
                if (distance >= bestDistance)
                {
                    nearestUnmappedPlayerDistance = Mathf.Min(nearestUnmappedPlayerDistance, distance);
                    continue;
                }
                bestPlayer = player;
                bestTrack = track;
                bestDistance = distance;
            }
            string routeTitle;
            string routeKey;
            // Route audio is given the best video's squared distance (900 when no video
            // qualified). When it takes the frame, its text replaces any video subtitle.
            if (TrySelectRouteAudioSubtitle(listeningCamera, bestDistance, out routeTitle, out routeKey))
            {
                if (routeTitle.Length == 0) ReportVideoSubtitleStatus("route-audio-gap", routeKey);
                ShowVideoSubtitle(routeTitle);
                return;
            }
            if (bestPlayer == null)
            {
                // The status names the first reason found in this order: no registered players,
                // nothing playing, playing mapped clips all out of range, or only unmapped clips
                // playing.
                string status = subtitlePlayers.Count == 0 ? "waiting-player"
                    : playingCount == 0 ? "waiting-playback"
                    : !float.IsPositiveInfinity(nearestUnmappedPlayerDistance) ? "outside-range"
                    : "unmapped-clip";
                ReportVideoSubtitleStatus(status,
                    "registered=" + subtitlePlayers.Count + ", playing=" + playingCount + ", clip=" + firstMissingClip +
                    ", nearest distance=" + Mathf.Sqrt(nearestUnmappedPlayerDistance));
                ShowVideoSubtitle("");
                return;
            }
            // The track is looked up by the player's current playback time in seconds. An empty
            // result means a gap between cues and hides the panel.
            string title = bestTrack.TextAt(bestPlayer.time);
            if (title.Length == 0) ReportVideoSubtitleStatus("subtitle-gap", bestPlayer.clip.name);
            ShowVideoSubtitle(title);
        }

        /// <summary>
        /// Draws one subtitle line on the overlay, or hides the panel for empty text. The panel
        /// stays hidden until a HUD font is available.
        /// </summary>
        private void ShowVideoSubtitle(string text)
        {
            if (text.Length == 0)
            {
                if (subtitlePanel != null) subtitlePanel.SetActive(false);
                return;
            }
            TMP_FontAsset font = GetWesleyHudFont();
            if (font == null)
            {
                ReportVideoSubtitleStatus("waiting-font", "HUD font is unavailable");
                if (subtitlePanel != null) subtitlePanel.SetActive(false);
                return;
            }
            // The canvas is built on the first non-empty line. The code after this relies on
            // subtitleLabel and subtitlePanel being set once subtitleCanvas exists.
            if (subtitleCanvas == null) CreateVideoSubtitleCanvas(font);
            // Font and text are assigned only when they change, so the frame-by-frame calls with
            // the same line do not reset the label each time.
            if (subtitleLabel.font != font) subtitleLabel.font = font;
            if (subtitleLabel.text != text) subtitleLabel.text = text;
            subtitlePanel.SetActive(true);
            // Because status logging is change-based, this reports canvas and label state only
            // when display starts after another status.
            ReportVideoSubtitleStatus("displaying",
                "canvas=" + subtitleCanvas.activeInHierarchy + ", label=" + subtitleLabel.isActiveAndEnabled +
                ", font=" + font.name);
        }
    }
}
