/*
 * Stand-in for the CustomStoryLogs mod (plug-in Yorimor.CustomStoryLogs; found here by full type
 * name): its registered logs by id, the ones unlocked, and the unlock message from the server.
 */
using System.Collections.Generic;

namespace CustomStoryLogs
{
    public class CustomLogData
    {
        public string LogName;
        public bool Hidden;
    }

    public class CustomStoryLogs
    {
        public static Dictionary<int, CustomLogData> RegisteredLogs = new Dictionary<int, CustomLogData>();
        public static List<int> UnlockedLogs = new List<int>();

        public static List<int> GetUnlockedList() { return UnlockedLogs; }

        public static void ReceiveUnlockMsgFromServer(int id)
        {
            if (!UnlockedLogs.Contains(id)) UnlockedLogs.Add(id);
        }
    }
}
