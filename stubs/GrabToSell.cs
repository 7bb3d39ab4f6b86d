/*
 * Stand-in for the GrabToSell mod (found here by full type name): its HUD postfix, which shows the
 * sell hint only while the ship is at the company building.
 */
namespace GrabToSell
{
    public static class HUDPatch
    {
        public static bool hintShown;

        public static void Postfix()
        {
            if (StartOfRound.Instance.currentLevel.sceneName != "CompanyBuilding")
            {
                hintShown = false;
                return;
            }
            hintShown = true;
        }
    }
}
