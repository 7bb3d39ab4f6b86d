/*
 * Stand-in for the Brutal Company Minus mod (assembly BrutalCompanyMinus in the game, found here by
 * full type name): its HUD panel, whose text follows a networked string, and the network class
 * whose client call shows a tip on the HUD.
 */
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace BrutalCompanyMinus
{
    public class UI : MonoBehaviour
    {
        public TextMeshProUGUI letter;
        public TextMeshProUGUI panelText;

        // Unity calls Start before the first frame; here the host does. The panel shows the
        // server's text now and again each time it changes.
        public void Start()
        {
            letter.text = "K";
            panelText.text = Net.Instance.textUI.Value.ToString();
            Net.Instance.textUI.OnValueChanged += (previous, current) => panelText.text = current.ToString();
        }
    }

    public class Net : NetworkBehaviour
    {
        public static Net Instance;
        public NetworkVariable<FixedString4096Bytes> textUI = new NetworkVariable<FixedString4096Bytes>();

        private void Awake() { Instance = this; }

        public void DisplayTipClientRpc(string headerText, string bodyText, bool isWarning)
        {
            HUDManager.Instance.DisplayTip(headerText, bodyText, isWarning);
        }
    }
}
