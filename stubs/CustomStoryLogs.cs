/*
 * Stand-in for the CustomStoryLogs mod (plug-in Yorimor.CustomStoryLogs; found here by full type
 * name): its registered logs by id, the ones unlocked, the unlock message from the server, its
 * Harmony patches on the game's terminal, and its tool for placing logs on a moon.
 */
using System.Collections.Generic;
using System.Text;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace CustomStoryLogs
{
    public class CustomLogData
    {
        public string ModGUID;
        public string LogName;
        public string LogText;
        public bool Hidden;
    }

    [BepInPlugin("Yorimor.CustomStoryLogs", "CustomStoryLogs", "1.0.0")]
    public class CustomStoryLogs : BaseUnityPlugin
    {
        public static Dictionary<int, CustomLogData> RegisteredLogs = new Dictionary<int, CustomLogData>();
        public static List<int> UnlockedLogs = new List<int>();

        private void Awake()
        {
            new Harmony("Yorimor.CustomStoryLogs").CreateClassProcessor(typeof(Patches.TerminalPatches)).Patch();
        }

        public static List<int> GetUnlockedList() { return UnlockedLogs; }

        // Unlocks the log and tells the player which one was found.
        public static void ReceiveUnlockMsgFromServer(int id)
        {
            if (!UnlockedLogs.Contains(id)) UnlockedLogs.Add(id);
            if (HUDManager.Instance != null && RegisteredLogs.TryGetValue(id, out CustomLogData log))
                HUDManager.Instance.DisplayTip("New story log", "Found '" + log.LogName + "'");
        }
    }
}

namespace CustomStoryLogs.Patches
{
    [HarmonyPatch(typeof(Terminal))]
    public static class TerminalPatches
    {
        // Adds a node for each registered log to the terminal's log files, typed by its title.
        [HarmonyPatch("Start"), HarmonyPostfix]
        public static void AddCustomLogs(Terminal __instance)
        {
            foreach (KeyValuePair<int, CustomLogData> pair in CustomStoryLogs.RegisteredLogs)
                __instance.logEntryFiles.Add(new TerminalNode
                {
                    name = "CustomLog" + pair.Key, creatureName = pair.Value.LogName,
                    storyLogFileID = pair.Key, displayText = pair.Value.LogText
                });
        }

        // A log that is not unlocked yet does not open.
        [HarmonyPatch("LoadNewNode"), HarmonyPrefix]
        public static bool LoadCustomLog(Terminal __instance, TerminalNode node)
        {
            return node == null || !CustomStoryLogs.RegisteredLogs.ContainsKey(node.storyLogFileID) ||
                CustomStoryLogs.UnlockedLogs.Contains(node.storyLogFileID);
        }

        // Lists the titles of the unlocked logs that are not hidden below the game's on the log page.
        [HarmonyPatch("TextPostProcess"), HarmonyPostfix]
        public static void AddCustomLogsToTerminalDisplay(TerminalNode node, ref string __result)
        {
            if (node == null || !node.name.Contains("LogsHub")) return;
            StringBuilder page = new StringBuilder(__result.TrimEnd('\n'));
            foreach (int id in CustomStoryLogs.GetUnlockedList())
                if (CustomStoryLogs.RegisteredLogs.TryGetValue(id, out CustomLogData log) && !log.Hidden)
                    page.Append("\n" + log.LogName);
            __result = page.Append('\n').ToString();
        }
    }
}

namespace CustomStoryLogs.Tools
{
    public class LogPlacementTool : MonoBehaviour
    {
        public Transform canvas;
        public bool isToolActive;

        // Opens the tool's menu.
        public void ActivateTool()
        {
            isToolActive = true;
            canvas.gameObject.SetActive(true);
        }
    }

    public class LogPlacementUI : MonoBehaviour
    {
        public TMP_Text statusText;

        // Shows the moon a log would be placed on.
        public void Update()
        {
            StartOfRound round = StartOfRound.Instance;
            statusText.text = round == null || round.inShipPhase ? "Not on a moon!" : round.currentLevel.PlanetName;
        }
    }
}
