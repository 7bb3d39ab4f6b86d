/*
 * Stand-in for the BaconRPG mod (its own assembly, BaconRPG, because the plug-in looks for that
 * assembly by name and scans its BaconRPG and BaconShared namespaces): the skill menu, which
 * writes its labels through TextMeshPro, and the level-up notice, which shows a HUD tip.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace BaconRPG
{
    public class SkillMenu : MonoBehaviour
    {
        public TMP_Text title;
        public TMP_Text level;
        public TMP_Text points;
        public TMP_Text skills;

        // The title is the menu's heading or the name of the player whose skills are shown; the
        // skills are listed one to a line, numbered.
        public void Refresh(string heading, int playerLevel, int skillPoints, string[] skillNames)
        {
            title.text = heading;
            level.SetText("Level {0}", playerLevel);
            points.text = "<color=yellow>Skill points: " + skillPoints + "</color>";
            StringBuilder list = new StringBuilder();
            for (int index = 0; index < skillNames.Length; index++)
                list.Append(index == 0 ? "" : "\n").Append(index + 1).Append(". ").Append(skillNames[index]);
            skills.text = list.ToString();
        }
    }
}

namespace BaconShared
{
    public static class Notifications
    {
        public static void LevelUp(int level)
        {
            HUDManager.Instance.DisplayTip("LEVEL UP!", "You reached level " + level, false, false, "LC_Tip1");
        }
    }
}
