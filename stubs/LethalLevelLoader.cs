/*
 * Stand-in for LethalLevelLoader: the extended content it registers and its terminal manager,
 * with only the members the plug-in reads and patches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LethalLevelLoader
{
    public class ExtendedLevel : ScriptableObject
    {
        public TerminalNode InfoNode;
        public SelectableLevel SelectableLevel;
    }

    public class ExtendedEnemyType : ScriptableObject
    {
        public TerminalNode EnemyInfoNode;
    }

    public class ExtendedStoryLog : ScriptableObject
    {
        public TerminalNode StoryLogNode;
    }

    public static class PatchedContent
    {
        public static List<ExtendedLevel> ExtendedLevels { get; } = new List<ExtendedLevel>();
    }

    public static class TerminalManager
    {
        public static void CreateEnemyTypeTerminalData(ExtendedEnemyType extendedEnemyType) { }

        public static void CreateStoryLogTerminalData(ExtendedStoryLog extendedStoryLog) { }

        public static string GetSimulationResultsText(ExtendedLevel extendedLevel) { return ""; }
    }
}
