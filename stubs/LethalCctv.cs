/*
 * Stand-in for the LethalCCTV mod (plug-in com.y4ngz.company.lethalcctv; the plug-in finds its types
 * by full name on this plug-in's assembly): the ship's camera monitors and their controls, the
 * mainframe terminal, the facility's cameras, drones and company stash with its keypads and vault,
 * and the store row of the CCTV terminal. Each writes the English text that the plug-in translates.
 */
using System.Collections.Generic;
using System.Text;
using BepInEx;
using TMPro;
using UnityEngine;
using Y4NGZCompany.ShipSystems.Surveillance;

namespace Y4NGZCompany.ShipSystems.Surveillance
{
    [BepInPlugin("com.y4ngz.company.lethalcctv", "LethalCCTV", "1.0.0")]
    public class LethalCctvPlugin : BaseUnityPlugin
    {
        private void Awake() { CCTVStickyNoteItem.Register(); }
    }

    // The scan node that the mod adds to an object; each caller passes its own header and subtext.
    internal static class ScanNodes
    {
        internal static ScanNodeProperties Add(GameObject owner, string header, string sub)
        {
            ScanNodeProperties node = owner.AddComponent<ScanNodeProperties>();
            node.headerText = header;
            node.subText = sub;
            return node;
        }
    }

    public class CCTVFocusControlsOverlay : MonoBehaviour
    {
        public TMP_Text label;

        private void Awake() { label = gameObject.AddComponent<TextMeshProUGUI>(); }

        // A heading, then a row per control: the key in a noparse tag, then what it does.
        public static string BuildText()
        {
            return string.Join("\n", "CCTV controls", "<noparse>[W/S]</noparse>  Next camera",
                "<noparse>[Q]</noparse>  Exit");
        }

        public void SetText(string text) { label.text = text; }
    }

    public class CCTVVanillaMonitorButtons : MonoBehaviour
    {
        public string nextTip, previousTip;

        public void RefreshHoverTips() { nextTip = "Next camera"; previousTip = "Previous camera"; }
    }

    public static class CCTVTerminalUnlockable
    {
        public static void AnnounceVanillaStoreInstall() { HUDManager.Instance.DisplayTip("CCTV Terminal", "Installed"); }
    }

    public static class CCTVAccessButton
    {
        public static ScanNodeProperties BuildScanNode(GameObject owner)
        {
            return ScanNodes.Add(owner, "CCTV Terminal", "Ship surveillance");
        }
    }

    // The note with the camera codes: its item and its prefab, registered when the mod starts.
    public static class CCTVStickyNoteItem
    {
        public static Item ItemProperties { get; private set; }
        public static GameObject Prefab { get; private set; }

        internal static void Register()
        {
            ItemProperties = BuildItemProperties();
            Prefab = new GameObject("CCTVStickyNote");
            BuildScanNode(Prefab);
        }

        public static Item BuildItemProperties()
        {
            return new Item { itemName = "Sticky note", toolTips = new[] { "Read note", "Drop" } };
        }

        public static ScanNodeProperties BuildScanNode(GameObject owner)
        {
            return ScanNodes.Add(owner, "Sticky note", "Camera codes");
        }
    }

    // The ship monitor in camera mode: a camera label, status line and plates on the left screen,
    // a heat strip and radar on the right.
    public class CCTVVanillaMonitorDisplay : MonoBehaviour
    {
        public TMP_Text left, right;
        public int camera = 1, cameras = 4, crew;
        public string risk = "?", target = "", mode;

        private void Awake()
        {
            left = gameObject.AddComponent<TextMeshProUGUI>();
            right = gameObject.AddComponent<TextMeshProUGUI>();
        }

        public void CreateRightHeatStrip() { right.text = "HEAT"; }
        public void OnRightHeatProfileChanged() { right.text = "RISK " + risk; }
        public void CreateLeftCameraLabel() { left.text = "CAM " + camera; }
        public void CreateLeftRecIndicator() { left.text = "REC"; }
        public void CreateLeftStatusLine() { left.text = "LIVE"; }
        public void CreateLeftSignalLostPlate() { left.text = "SIGNAL LOST - CAM " + camera; }
        public void RefreshLeftCameraAndPageLabels() { left.text = "CAM " + camera + "/" + cameras; }
        public void RefreshLeftScreenFurniture() { left.text = "CREW / " + crew; }
        public void ApplyLeftLiveState(bool live) { left.text = live ? "LIVE" : "OFFLINE"; }
        public void CreateRightRigUi() { right.text = "RADAR MAP  " + target; }
        public void SyncRightMonitor() { right.text = "RADAR / " + target; }

        // Whether the label shows the signal-lost plate of this camera.
        public bool SignalLostTextMatches(string text) { return text == "SIGNAL LOST - CAM " + camera; }

        public void SetCctvModeActive(bool active) { mode = active ? "CCTV" : "Ship monitor"; }
    }

    public class QuadMonitor : MonoBehaviour
    {
        public TMP_Text page;

        private void Awake() { page = gameObject.AddComponent<TextMeshProUGUI>(); }

        public void UpdatePageIndicator(int index, int count) { page.text = "PAGE " + index + "/" + count; }

        // A text object of the focused camera's frame, placed and styled in code.
        public static TMP_Text CreateFocusChromeText(GameObject parent, string name, string text, float x, float y,
            float width, float height, float size, TMP_FontAsset font, Material material)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            TMP_Text label = child.AddComponent<TextMeshProUGUI>();
            label.text = text;
            label.fontSize = size;
            label.font = font;
            label.fontSharedMaterial = material;
            return label;
        }
    }

    public class MonitorFocus : MonoBehaviour
    {
        public int feed = -1;

        public string GetActiveFeedLabel() { return feed < 0 ? "NO FEED" : "CAM " + (feed + 1); }

        public bool TryExecuteCommand(string command, out string reply)
        {
            bool known = command == "exit";
            reply = known ? "Exit" : "Unknown command";
            return known;
        }
    }

    public static class CctvTargetCache
    {
        // The label of each objective marker, read from the contract objects by member name.
        public static List<string> CollectObjectiveMarkers(IEnumerable<object> objectives)
        {
            List<string> labels = new List<string>();
            foreach (object objective in objectives) labels.Add(ReadMemberString(objective, "Label"));
            return labels;
        }

        private static string ReadMemberString(object target, string member)
        {
            return target.GetType().GetProperty(member)?.GetValue(target) as string;
        }
    }

    public static class VanillaRadarFeed
    {
        public static void DrawStyledLabel(TMP_Text label, string name) { label.text = name.ToUpperInvariant(); }
    }
}

namespace Y4NGZCompany.ShipSystems.Surveillance
{
    public class MainframeTerminalMenu
    {
        public readonly List<string> labels = new List<string> { "Cameras", "Intercom", "Help" };

        public string Label(int index) { return labels[index]; }
    }

    public class MainframeTerminalFlow
    {
        public bool Locked, Online = true, Armed, PaOn;
        public int Difficulty = 1;
        public string ResultText { get; set; } = "";
        public string Notice { get; set; } = "";
        public List<string> Codes = new List<string>();
        public MainframeTerminalMenu Menu = new MainframeTerminalMenu();
    }

    // The mainframe's screens, built line by line with their columns padded.
    public static class MainframeTerminalScreens
    {
        public static string Build(MainframeTerminalFlow flow)
        {
            StringBuilder text = new StringBuilder();
            AppendBanner(text);
            if (flow.Locked) AppendLocked(text);
            else { AppendStatusBlock(text, flow); AppendMenu(text, flow.Menu); AppendResult(text, flow); }
            return text.Append(Footer()).ToString();
        }

        public static string StatusLabel(bool online) { return online ? "ONLINE" : "OFFLINE"; }
        public static string DescribeUnavailable(string reason) { return "UNAVAILABLE: " + reason.ToUpperInvariant(); }
        public static string DifficultyTag(int level) { return level > 2 ? "HARD" : "EASY"; }
        public static string SecurityWord(bool armed) { return armed ? "ARMED" : "DISARMED"; }
        public static void AppendBanner(StringBuilder text) { text.AppendLine("COMPANY MAINFRAME"); }
        public static void AppendBoot(StringBuilder text) { text.AppendLine("BOOTING"); }
        public static void AppendLocked(StringBuilder text) { text.AppendLine("ACCESS LOCKED"); }

        public static void AppendStatusBlock(StringBuilder text, MainframeTerminalFlow flow)
        {
            text.AppendLine("STATUS".PadRight(10) + StatusLabel(flow.Online));
            text.AppendLine("SECURITY".PadRight(10) + SecurityWord(flow.Armed));
        }

        public static void AppendMenu(StringBuilder text, MainframeTerminalMenu menu)
        {
            for (int index = 0; index < menu.labels.Count; index++) text.AppendLine(MenuLine(index + 1, menu.Label(index)));
        }

        public static string MenuLine(int number, string label) { return "[" + number + "] " + label; }
        public static string Footer() { return "Type a number"; }
        public static void AppendGame(StringBuilder text, MainframeTerminalFlow flow) { text.AppendLine("DIFFICULTY".PadRight(10) + DifficultyTag(flow.Difficulty)); }
        public static void AppendResult(StringBuilder text, MainframeTerminalFlow flow) { text.AppendLine(flow.ResultText).AppendLine(flow.Notice); }
        public static void AppendLockout(StringBuilder text) { text.AppendLine("LOCKED OUT"); }

        public static void AppendCodes(StringBuilder text, MainframeTerminalFlow flow)
        {
            for (int index = 0; index < flow.Codes.Count; index++) text.AppendLine(flow.Codes[index]);
        }

        public static void AppendIntercom(StringBuilder text, MainframeTerminalFlow flow) { text.AppendLine("INTERCOM").AppendLine(PaStatusLine(flow.PaOn)); }
        public static string PaStatusLine(bool on) { return "PA SYSTEM".PadRight(10) + (on ? "ONLINE" : "OFFLINE"); }
        public static void AppendHelp(StringBuilder text) { text.AppendLine("HELP"); }
        public static string LockersWord(int count) { return count == 1 ? "LOCKER" : "LOCKERS"; }
    }

    public class MainframeTerminalPages : MonoBehaviour
    {
        private TMP_InputField _field;
        public MainframeTerminalFlow flow = new MainframeTerminalFlow();

        private void Awake() { _field = gameObject.AddComponent<TMP_InputField>(); _field.textComponent = gameObject.AddComponent<TextMeshProUGUI>(); }

        public void Render() { _field.text = MainframeTerminalScreens.Build(flow); }
    }

    public class MainframeInteractionController : MonoBehaviour
    {
        public bool locked, active;
        public string status;

        public string CurrentPrompt() { return locked ? "Locked" : "Access mainframe"; }
        public void Activate() { active = true; status = "Mainframe active"; }
    }
}

namespace Y4NGZCompany.Core.Compat
{
    public static class VanillaStoreRows
    {
        // Adds the row to the store page unless it is there; an installed item keeps its row.
        public static string Apply(string page, string row, bool installed)
        {
            return page.Contains(row) ? page : page + row + "\n";
        }
    }
}

namespace Y4NGZCompany.Facility.Security
{
    public class CctvPlanetCardSession
    {
        public string header;

        public void Refresh(int cameras) { header = cameras > 0 ? "SECURITY CAMERAS" : "NO CAMERAS"; }
    }

    public static class MainframeProtocolDirector
    {
        public static void Announce(bool lockdown)
        {
            HUDManager.Instance.DisplayTip("MAINFRAME", lockdown ? "Lockdown engaged" : "Lockdown lifted");
        }
    }

    // The mark over a target on the HUD, with the seconds it stays marked.
    public class SecurityMarkHud : MonoBehaviour
    {
        public TMP_Text label;
        public float seconds;

        private void Awake() { label = gameObject.AddComponent<TextMeshProUGUI>(); }

        public void LateUpdate() { label.text = seconds > 0 ? "MARKED " + seconds.ToString("0.0") + "s" : ""; }
    }
}

namespace Y4NGZCompany.Facility.Cameras
{
    public class CCTVCamera : MonoBehaviour
    {
        public ScanNodeProperties scanNode;

        public void EnsureCameraScanNode()
        {
            if (scanNode == null) scanNode = ScanNodes.Add(gameObject, "Security camera", "Online");
        }

        public void UpdateCameraScanNodeStatus(bool online) { scanNode.subText = online ? "Online" : "Offline"; }
    }
}

namespace Y4NGZCompany.Facility.Security.Drone
{
    public static class SecurityDroneAssets
    {
        public static void AddDroneScanNode(GameObject drone)
        {
            ScanNodes.Add(drone, "Security drone", "Hostile");
        }
    }
}

namespace Y4NGZCompany.Facility.Stash
{
    // The company stash: its lockers, and the keypad that opens them once the code is known.
    public class CompanyStashController : MonoBehaviour
    {
        public List<ScanNodeProperties> lockers = new List<ScanNodeProperties>();
        public bool keypadEnabled;

        public void EnsureScanNodes(int count)
        {
            while (lockers.Count < count) lockers.Add(ScanNodes.Add(gameObject, "Company stash", "Locked"));
        }

        public void UpdateLockerScanNode(int index, bool open) { lockers[index].subText = open ? "Opened" : "Locked"; }
        public string GetKeypadDisabledTip() { return "Keypad disabled"; }
        public string GetKeypadButtonTip(string key) { return keypadEnabled ? "Press [" + key + "]" : GetKeypadDisabledTip(); }
    }

    public class CompanyStashKeypadInteractor : MonoBehaviour
    {
        public TMP_Text display;
        public int length = 4;

        private void Awake() { display = gameObject.AddComponent<TextMeshProUGUI>(); }

        public void SetDisplayText(string code)
        {
            display.text = code.Length < length ? "NEED " + (length - code.Length) + " MORE" : code;
        }

        public string ButtonLabel(string key) { return "Press [" + key + "]"; }
    }

    public class CompanyStashKeypadButton : MonoBehaviour
    {
        public bool usable;
        public string hoverTip;

        public void RefreshState() { hoverTip = usable ? "Press button" : "Keypad disabled"; }
    }

    public class VaultInteractor : MonoBehaviour
    {
        public string prompt;

        public void SetControlPromptVisible(bool visible) { prompt = visible ? "Open vault" : ""; }
    }

    // The vault's keypad screen: a title, a display of the digits typed and a button per key.
    public class VaultKeypadOverlay : MonoBehaviour
    {
        public string title, code = "", correct = "1234";
        public TMP_Text display;
        public List<TMP_Text> buttons = new List<TMP_Text>();

        public void EnsureBuilt()
        {
            if (display != null) return;
            title = "VAULT KEYPAD";
            display = NewText("");
            foreach (string key in new[] { "1", "2", "3", "4", "CLEAR", "ENTER" }) CreateButton(key);
        }

        public TMP_Text NewText(string text)
        {
            TMP_Text label = gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        public void CreateButton(string key) { buttons.Add(NewText(key)); }
        public void Open() { EnsureBuilt(); code = ""; display.text = "ENTER CODE"; }
        public void OnDigitPressed(int digit) { code += digit; display.text = code; }
        public void OnClearPressed() { code = ""; display.text = "ENTER CODE"; }
        public void OnSubmitPressed() { SubmitCode(code); }
        public void SubmitCode(string entered) { display.text = entered == correct ? "ACCESS GRANTED" : "ACCESS DENIED"; }
    }
}
