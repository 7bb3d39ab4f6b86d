/*
 * Stand-in for the ButteryFixes mod (found here by full type name): its postfix on the game's
 * round penalty, which writes the line with the casualties and the bodies recovered.
 */
namespace ButteryFixes.Patches.General
{
    public static class HUDManagerPatches
    {
        public static string penaltyText;

        public static void HUDManager_Post_ApplyPenalty(int playersDead, int bodiesInsured, int penaltyPercent)
        {
            penaltyText = string.Format("{0} casualties: -{1}%\n({2} bodies recovered)", playersDead, penaltyPercent, bodiesInsured);
        }
    }
}
