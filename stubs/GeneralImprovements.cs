/*
 * Stand-in for the GeneralImprovements mod (assembly GeneralImprovements in the game, found here by
 * full type name): the ship's med station, whose triggers and scan node sit under this component;
 * its HUD postfix, which writes the value of the scrap last scanned; and the description of an
 * entity's health that its scan shows.
 */
using UnityEngine;

namespace GeneralImprovements.Items
{
    public class MedStationItem : MonoBehaviour { }
}

namespace GeneralImprovements.Patches
{
    public static class HUDManagerPatch
    {
        public static int scannedValue;
        public static string scrapText;

        public static void Update()
        {
            scrapText = scannedValue > 0 ? "Scanned: $" + scannedValue : "Nothing scanned";
        }
    }
}

namespace GeneralImprovements.Utilities
{
    public static class ObjectHelper
    {
        public static string GetEntityHealthDescription(int health, int maxHealth)
        {
            return health <= 0 ? "Dead" : health * 2 < maxHealth ? "Injured" : "Healthy";
        }
    }
}
