/*
 * Stand-in for the LethalHUD mod (found here by full type name): its health number and bar, the
 * inventory total, the clock, the stats line and the loot pop-up, each writing its English label.
 */
using System.Collections;
using UnityEngine;

namespace LethalHUD.HUD
{
    public class PlayerHPDisplay : MonoBehaviour
    {
        public string text;
        public void UpdateNumber(int health) { text = health > 0 ? health + " HP" : "DEAD"; }
    }

    public class ScrapValueDisplay : MonoBehaviour
    {
        public string text;
        public void UpdateInventoryTotal(int total) { text = "Total: $" + total; }
    }

    public class ClockController : MonoBehaviour
    {
        public string text;
        // Inside the ship the clock is replaced by a label.
        public bool TryOverrideClock(bool inShip)
        {
            if (inShip) text = "In ship";
            return inShip;
        }
    }
}

namespace LethalHUD.CustomHUD.Refs
{
    public class LHHealthBarRefs : MonoBehaviour
    {
        public string label;
        // The bar's label is padded to sit in its middle.
        public void UpdateHealthUI(int health) { label = health > 0 ? "Health" : " DEAD "; }
    }
}

namespace LethalHUD.Misc
{
    public class StatsDisplay : MonoBehaviour
    {
        public string text;
        public void UpdateStatsText(int deaths) { text = "Deaths: " + deaths; }
    }

    public class LootInfoManager : MonoBehaviour
    {
        public string text;
        // Shows the value of the loot picked up for one frame, then clears it.
        public IEnumerator DisplayCoroutine(int value)
        {
            text = "Loot: $" + value;
            yield return null;
            text = "";
        }
    }
}
