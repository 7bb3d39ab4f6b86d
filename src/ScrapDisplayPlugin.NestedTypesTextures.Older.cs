/*
 * Nested data holders and translation scopes for the plugin. Each HUD translation class wraps one
 * TSV table, read through ReadTerminalTable, in a TranslationScope paired with
 * VanillaGameplayLabels, except HungToDry, which pairs with a new empty dictionary.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using BepInEx;
using HarmonyLib;
using LCKP;
using UnityEngine;

#nullable enable
#pragma warning disable CS8600, CS8601, CS8602, CS8603, CS8614, CS8618, CS8625, CS8632

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Mutable texture record with path, texture name, pixel size and ToyStore flag; fields
        /// stay null, zero or false until assigned.
        /// </summary>
        private sealed class TextureRegistration
        {
            internal string Path;
            internal string Texture;
            internal int Width;
            internal int Height;
            internal bool ToyStore;
        }

        private static class PoltergeistHudTranslations
        {
            /// <summary>
            /// Being static readonly, Scope is initialized before its first read, so this table is
            /// read once per class.
            /// </summary>
            internal static readonly TranslationScope Scope = new(ReadTerminalTable("PoltergeistText.tsv"), VanillaGameplayLabels);
        }

        private static class LethalHudTranslations
        {
            internal static readonly TranslationScope Scope = new(ReadTerminalTable("LethalHudText.tsv"), VanillaGameplayLabels);
        }

        private static class GeneralImprovementsHudTranslations
        {
            internal static readonly TranslationScope Scope = new(ReadTerminalTable("GeneralImprovementsText.tsv"), VanillaGameplayLabels);
        }

        private static class AdvancedFeaturesHudTranslations
        {
            internal static readonly TranslationScope Scope = new(ReadTerminalTable("AdvancedFeaturesText.tsv"), VanillaGameplayLabels);
        }

        /// <summary>
        /// Immutable title and text pair; the readonly fields can only be set by the constructor.
        /// </summary>
        private sealed class TerminalLoreEntry
        {
            internal readonly string Title;
            internal readonly string Text;

            internal TerminalLoreEntry(string title, string text)
            {
                Title = title;
                Text = text;
            }
        }

        private static class HungToDryHudTranslations
        {
            internal static readonly TranslationScope Scope = new(ReadTerminalTable("HungToDryText.tsv"), new Dictionary<string, string>());
        }

        /// <summary>
        /// Groups an AudioSource, its clip, and float start and pitch values.
        /// </summary>
        private sealed class EventSpeech
        {
            internal AudioSource Source;
            internal AudioClip Clip;
            internal float Start;
            internal float Pitch;
        }
    }
}
