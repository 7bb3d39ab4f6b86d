/*
 * Stand-in for the game's own types (global namespace and GameNetcodeStuff): plain fields and
 * methods with the shapes the plug-in reads and patches. The game itself is not here.
 */
using System.Collections.Generic;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public bool isPlayerDead;
        public bool isPlayerControlled;
        public string playerUsername;
        public SkinnedMeshRenderer thisPlayerModel;
        public TextMeshProUGUI cursorTip;
        public Image cursorIcon;
        public Camera gameplayCamera;
        public GrabbableObject currentlyHeldObject;
    }
}

public class Item : ScriptableObject
{
    public string itemName;
    public string[] toolTips;
}

public class Battery
{
    public float charge;
    public bool empty;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public Battery insertedBattery;

    public virtual void SetControlTipsForItem()
    {
        HUDManager.Instance?.ChangeControlTipMultiple(itemProperties.toolTips, true, itemProperties);
    }
}

public class TerminalNode : ScriptableObject
{
    public string displayText;
    public int storyLogFileID = -1;
    public bool acceptAnything;
    public string creatureName;
}

public class Terminal : MonoBehaviour
{
    public TMP_InputField screenText;
    public int textAdded;
    public bool terminalInUse;
    public TerminalNode currentNode;
    public List<TerminalNode> logEntryFiles = new List<TerminalNode>();
    public List<int> unlockedStoryLogs = new List<int>();
    public List<int> newlyUnlockedStoryLogs = new List<int>();
    public Item[] buyableItemsList = new Item[0];
    public SelectableLevel[] moonsCatalogueList = new SelectableLevel[0];

    // Unity calls Start before the first frame; here the host does. The game's own setup isn't
    // needed here; mods hook it.
    public void Start() { }

    // Lists the unlocked story logs where the page asks for them, each newly unlocked one marked.
    public string TextPostProcess(string modifiedDisplayText, TerminalNode node)
    {
        System.Text.StringBuilder logs = new System.Text.StringBuilder();
        foreach (int id in unlockedStoryLogs.FindAll(id => id < logEntryFiles.Count))
            logs.Append(logEntryFiles[id].creatureName + (newlyUnlockedStoryLogs.Contains(id) ? " (NEW)" : "") + "\n");
        return modifiedDisplayText.Replace("[currentUnlockedLogsList]", logs.ToString());
    }

    public void LoadNewNode(TerminalNode node)
    {
        currentNode = node;
        screenText.text = TextPostProcess(node.displayText, node);
    }

    public void OnSubmit()
    {
        TerminalNode node = ParsePlayerSentence();
        if (node != null) LoadNewNode(node);
    }

    public TerminalNode ParsePlayerSentence()
    {
        string typed = RemovePunctuation(screenText.text.Substring(screenText.text.Length - textAdded));
        return logEntryFiles.Find(n => n != null && string.Equals(n.creatureName, typed, System.StringComparison.OrdinalIgnoreCase));
    }

    public string RemovePunctuation(string s)
    {
        System.Text.StringBuilder kept = new System.Text.StringBuilder();
        foreach (char c in s)
            if (!char.IsPunctuation(c)) kept.Append(c);
        return kept.ToString().Trim();
    }
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText;
    public string subText;
}

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance;

    public TextMeshProUGUI planetInfoHeaderText;
    public TextMeshProUGUI[] controlTipLines = new TextMeshProUGUI[0];
    private Dictionary<Animator, PlayerControllerB> spectatingPlayerBoxes = new Dictionary<Animator, PlayerControllerB>();
    private float yOffsetAmount;
    private int boxesAdded;

    public TextMeshProUGUI tipsPanelHeader;
    public TextMeshProUGUI tipsPanelBody;

    /// <summary>
    /// This stub only sets the header and body texts; in the game isWarning selects the warning
    /// style, and useSave with prefsKey lets a tip be shown only once.
    /// </summary>
    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1")
    {
        tipsPanelHeader.text = headerText;
        tipsPanelBody.text = bodyText;
    }

    /// <summary>
    /// The clearAllOther argument is ignored in this stub; in the game, passing true also blanks
    /// the other control tip lines.
    /// </summary>
    public void ChangeControlTip(int toolTipNumber, string changeTo, bool clearAllOther = false)
    {
        if (toolTipNumber < controlTipLines.Length) controlTipLines[toolTipNumber].text = changeTo;
    }

    public void ChangeControlTipMultiple(string[] allLines, bool holdingItem = false, Item itemProperties = null)
    {
        for (int i = 0; i < controlTipLines.Length; i++)
            controlTipLines[i].text = allLines != null && i < allLines.Length ? allLines[i] : "";
    }

    /// <summary>
    /// Empty in this stub, so nothing is hidden; the game hides its HUD when hide is true and shows
    /// it again when false.
    /// </summary>
    public void HideHUD(bool hide) { }

    // Gives each dead player without one a spectator box, stacked 70 units below the last.
    public void UpdateBoxesSpectateUI()
    {
        foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
        {
            if (!player.isPlayerDead || spectatingPlayerBoxes.ContainsValue(player)) continue;
            Animator box = new GameObject("Spectate box: " + player.playerUsername, typeof(RectTransform)).AddComponent<Animator>();
            yOffsetAmount -= 70f;
            ((RectTransform)box.transform).anchoredPosition = new Vector2(0f, yOffsetAmount);
            spectatingPlayerBoxes.Add(box, player);
            boxesAdded++;
        }
    }
}

public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public string sceneName;
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; set; }

    public SelectableLevel currentLevel;
    public bool inShipPhase = true;
    public Transform elevatorTransform;
    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; set; }

    public PlayerControllerB localPlayerController;
}

public class DeadBodyInfo : MonoBehaviour
{
    public int playerObjectId;
    public bool detachedHead;
    public Transform detachedHeadObject;
}

public class HangarShipDoor : NetworkBehaviour
{
    public GameObject hydraulicsDisplay;

    private void Start() { SetScreenDisplay(); }

    public void SetScreenDisplay() { }
}

public class EndOfGameStatUIElements : MonoBehaviour
{
    public TextMeshProUGUI[] playerNotesText = new TextMeshProUGUI[0];
}

public class RoundManager : NetworkBehaviour
{
    public void GeneratedFloorPostProcessing() { }
}

public class InteractTrigger : NetworkBehaviour { }
