/*
 * Stand-in for Wesley's Interior Tools (found here by full type name): the autopsy objective,
 * whose server call names the organs to take on its boards, and the hint panel beside it; the
 * crafting station, with its recipes, material display and prompt; and the day counter, whose
 * warning shows the distress countdown.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using Unity.Netcode;
using UnityEngine;

namespace WesleysInteriorTools.Features
{
    public class AutopsyObjective : NetworkBehaviour
    {
        public List<TMP_Text> NameTexts = new List<TMP_Text>();
        public List<TMP_Text> MorgueNameTexts = new List<TMP_Text>();

        // Each organ is named on the objective's board and again on the morgue's.
        public void SetupAutopsyValuesClientRpc(string[] organs)
        {
            for (int index = 0; index < organs.Length; index++)
            {
                if (index < NameTexts.Count) NameTexts[index].text = organs[index];
                if (index < MorgueNameTexts.Count) MorgueNameTexts[index].text = organs[index];
            }
        }
    }

    public class AutopsyHint : MonoBehaviour
    {
        public TMP_Text text;

        public void SetText(string hint) { text.text = hint; }
    }

    // A recipe: what it makes ("Boombox 1x") and the ingredients, by number, and amounts it takes.
    public class CraftableItem
    {
        public string Name;
        public int[] Ingredients;
        public int[] Amounts;
    }

    public class FactoryCraftingStation : NetworkBehaviour
    {
        static readonly string[] ingredientNames = { "Plastic stock", "Steel", "Circuit boards", "Copper wiring", "Lithium",
            "Rubber", "Cables", "Chemicals", "Processed materials" };

        public List<CraftableItem> Recipes = new List<CraftableItem>();
        public int[] Stock = new int[ingredientNames.Length];
        public TMP_Text recipeText;
        public TMP_Text promptText;
        public TMP_Text materialsText;
        int selected;

        public static string getNameOfIngredient(int ingredient)
        {
            return ingredientNames[ingredient];
        }

        // The material display lists each material in stock, one to a line: "> Steel - 3".
        public override void OnNetworkSpawn()
        {
            StringBuilder display = new StringBuilder("MATERIALS");
            for (int index = 0; index < Stock.Length; index++)
                if (Stock[index] > 0)
                    display.Append("\n> ").Append(getNameOfIngredient(index)).Append(" - ").Append(Stock[index]);
            materialsText.text = display.ToString();
        }

        public void UpdateSelectedItemClientRpc(int index)
        {
            selected = index;
            CraftableItem item = Recipes[index];
            StringBuilder recipe = new StringBuilder(item.Name);
            for (int ingredient = 0; ingredient < item.Ingredients.Length; ingredient++)
                recipe.Append("\n").Append(getNameOfIngredient(item.Ingredients[ingredient])).Append(" - ").Append(item.Amounts[ingredient]);
            recipeText.text = recipe.ToString();
        }

        public bool CheckIfEnoughItems()
        {
            CraftableItem item = Recipes[selected];
            bool enough = true;
            for (int ingredient = 0; ingredient < item.Ingredients.Length; ingredient++)
                if (Stock[item.Ingredients[ingredient]] < item.Amounts[ingredient]) enough = false;
            promptText.text = enough ? "> Fabricate item y/n?" : "Not enough resources";
            return enough;
        }
    }

    // The second argument picks the message: 0 the countdown, anything else its corrupted cry.
    public class DayCounterEvent : NetworkBehaviour
    {
        public TMP_Text countdownText;

        public void PlayWarningClientRpc(int daysLeft, int message)
        {
            countdownText.text = message == 0 ? daysLeft + " DAYS" : daysLeft + " HELP";
        }
    }
}
