/*
 * Stand-in for LethalLevelLoader: the extended content it registers and its terminal manager,
 * with only the members the plug-in reads and patches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace LethalLevelLoader
{
    public class ExtendedLevel : ScriptableObject
    {
        public TerminalNode InfoNode;
        public SelectableLevel SelectableLevel;
        // Stand-in data: the interiors the level can generate, by name, with their rarity.
        public Dictionary<string, int> DungeonRarities = new Dictionary<string, int>();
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
        // Each gives the content its terminal node, named after the asset, when it came without one.
        public static void CreateEnemyTypeTerminalData(ExtendedEnemyType extendedEnemyType)
        {
            if (extendedEnemyType.EnemyInfoNode == null) extendedEnemyType.EnemyInfoNode = new TerminalNode { creatureName = extendedEnemyType.name };
        }

        public static void CreateStoryLogTerminalData(ExtendedStoryLog extendedStoryLog)
        {
            if (extendedStoryLog.StoryLogNode == null) extendedStoryLog.StoryLogNode = new TerminalNode { creatureName = extendedStoryLog.name };
        }

        // The simulate command's page: the moon, then each interior's share of the total rarity.
        public static string GetSimulationResultsText(ExtendedLevel extendedLevel)
        {
            StringBuilder text = new StringBuilder("Simulating arrival to ").Append(extendedLevel.SelectableLevel.PlanetName);
            text.Append("\nAnalyzing potential remnants found on surface.\nListing generated probabilities below.\n\nPOSSIBLE STRUCTURES:\n");
            int total = extendedLevel.DungeonRarities.Values.Sum();
            foreach (KeyValuePair<string, int> dungeon in extendedLevel.DungeonRarities)
                text.Append("* ").Append(dungeon.Key).Append("   // ").Append(dungeon.Value * 100 / total).Append("%\n");
            return text.ToString();
        }
    }
}
