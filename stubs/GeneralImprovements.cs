/*
 * Stand-in for the GeneralImprovements mod (assembly GeneralImprovements in the game, found here by
 * full type name): the ship's med station, whose triggers and scan node sit under this component;
 * its HUD postfix, which writes the value of the scrap last scanned; the description of an
 * entity's health that its scan shows; and its ship monitors, each a list of screens that show one
 * text.
 */
using System.Collections.Generic;
using TMPro;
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

    public static class MonitorsHelper
    {
        public static List<TextMeshProUGUI> _moonMonitorTexts = new List<TextMeshProUGUI>();
        public static List<TextMeshProUGUI> _weatherMonitorTexts = new List<TextMeshProUGUI>();
        public static List<TextMeshProUGUI> _fancyWeatherMonitorTexts = new List<TextMeshProUGUI>();
        public static List<TextMeshProUGUI> _profitQuotaTexts = new List<TextMeshProUGUI>();
        public static List<TextMeshProUGUI> _deadlineTexts = new List<TextMeshProUGUI>();

        public static void UpdateMoonMonitors()
        {
            UpdateGenericTextList(_moonMonitorTexts, "ORBITING: " + StartOfRound.Instance.currentLevel.PlanetName);
        }

        public static void UpdateWeatherMonitors(string weather)
        {
            UpdateGenericTextList(_weatherMonitorTexts, "Weather: " + weather);
        }

        // The fancy weather monitors draw the weather as character art.
        public static void UpdateFancyWeatherMonitors(string art)
        {
            UpdateGenericTextList(_fancyWeatherMonitorTexts, art);
        }

        // Copies the game's own profit quota and deadline screens onto the extra monitors.
        public static void CopyProfitQuotaAndDeadlineTexts(string profitQuota, string deadline)
        {
            UpdateGenericTextList(_profitQuotaTexts, profitQuota);
            UpdateGenericTextList(_deadlineTexts, deadline);
        }

        private static void UpdateGenericTextList(List<TextMeshProUGUI> texts, string text)
        {
            foreach (TextMeshProUGUI label in texts)
                label.text = text;
        }
    }
}
