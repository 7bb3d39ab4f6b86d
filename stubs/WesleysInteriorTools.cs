/*
 * Stand-in for Wesley's Interior Tools (found here by full type name): the autopsy objective,
 * whose server call names the organs to take on its boards, and the hint panel beside it.
 */
using System.Collections.Generic;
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
}
