/*
 * Stand-in for the Contracted mod (plug-in com.y4ngz.company; the plug-in finds its types by full
 * name on this plug-in's assembly): the ship monitor's contract screen, the contract HUD with its
 * card and rows, the terminal's contract catalogue and planet info, and the end-of-round
 * performance report. Each writes the English text that the plug-in translates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BepInEx;
using TMPro;
using UnityEngine;
using Y4NGZCompany.Experience.UITheme;

namespace Y4NGZCompany.Contracts
{
    [BepInPlugin("com.y4ngz.company", "Contracted", "1.0.0")]
    public class ContractedPlugin : BaseUnityPlugin { }
}

namespace Y4NGZCompany.Experience.UITheme
{
    // A checklist row of the HUD card: its label, whether it is done, and its value.
    public class HudCheckRow
    {
        public readonly string Label;
        public readonly bool Done;
        public readonly string Value;

        public HudCheckRow(string label, bool done, string value) { Label = label; Done = done; Value = value; }
    }

    // A caption and its value in the report's footer.
    public class HudRoundEndFooterCell
    {
        public readonly string Caption;
        public readonly string Value;

        public HudRoundEndFooterCell(string caption, string value) { Caption = caption; Value = value; }
    }
}

namespace Y4NGZCompany.Contracts._Shared
{
    public static class MoonContractShipMonitorText
    {
        // The ship monitor's lines: the moon orbited, the contract, its status, weather and reward.
        public static string Build(string planet, string objective, string status, string weather, string reward)
        {
            return string.Join("\n", "ORBITING: " + planet, "CONTRACT", objective,
                "Status: " + status, "Weather: " + weather, "Reward: " + reward);
        }
    }

    public class MoonContractShipMonitor : MonoBehaviour
    {
        public TMP_Text screen;

        private void Awake() { screen = gameObject.AddComponent<TextMeshProUGUI>(); }

        public void Refresh(string objective)
        {
            screen.text = objective == null ? "No active contract" : "Contract: " + objective;
        }
    }

    // The contract card on the HUD: a title, the objective, a status block and a side slot.
    public class ContractHUDManager : MonoBehaviour
    {
        public TMP_Text title, objective, status, side;

        private void Awake()
        {
            title = gameObject.AddComponent<TextMeshProUGUI>();
            objective = gameObject.AddComponent<TextMeshProUGUI>();
            status = gameObject.AddComponent<TextMeshProUGUI>();
            side = gameObject.AddComponent<TextMeshProUGUI>();
        }

        public void ApplyLiveTitle(string moon) { title.text = "Contract · " + moon; }
        public void ApplyObjectiveText(string text) { objective.text = text; }
        public void BuildStatusText(bool done) { status.text = done ? "Status: Complete" : "Status: In progress"; }
        public void RebuildSideText(int collected, int quota) { side.text = "COLLECTED: $" + collected + "/$" + quota; }
        public void RestyleLiveCard() { title.text = "Live contract"; }
        public void ShowStatusBlock(string outcome) { status.text = "Status: " + outcome; }
        public void FadeInStatusBlock() { status.text = "Status: In progress"; }
        public void StopStatusFade() { status.text = "Status: Complete"; }
        public void OpenSectionsOnlyCard() { title.text = "Objectives"; }
        public void BuildSideSlot(string label, int value) { side.text = label + ": " + value; }

        // Types the text into the label one character a frame.
        public IEnumerator TypewriterText(TMP_Text label, string text)
        {
            for (int shown = 1; shown <= text.Length; shown++)
            {
                label.text = text.Substring(0, shown);
                yield return null;
            }
        }
    }

    public static class ContractHudCardSource
    {
        // The card's text: the title, the day and score counters, then objective, status and footer.
        public static string Write(string title, int day, int collected, int quota, int kills, int deaths,
            int seconds, string objective, string status, string footer)
        {
            return title + " (day " + day + ")\n" + objective + "\n" + status + " $" + collected + "/$" + quota +
                   "\n" + kills + "/" + deaths + " " + seconds + "s\n" + footer;
        }
    }

    public static class ContractHudCardRows
    {
        public static HudCheckRow Row(string label, bool done)
        {
            return new HudCheckRow(label, done, done ? "Complete" : "In progress");
        }

        public static void AppendLive(List<HudCheckRow> rows, string objective)
        {
            rows.Add(new HudCheckRow("Objective", false, objective));
        }
    }

    // The terminal's contract listing.
    public static class MoonContractCatalogueFormatter
    {
        public static string FormatContractTag(bool active) { return active ? "[Contract]" : "[No contract]"; }

        public static string FormatContractLine(string moon, string objective, int reward)
        {
            return "* " + moon + "  Contract: " + objective + "  Reward: $" + reward;
        }

        public static string FormatContractsCommand(IList<string> lines)
        {
            return "CONTRACTS\n\n" + (lines.Count == 0 ? "No active contract" : string.Join("\n", lines));
        }
    }

    // The mod's postfix on the terminal's text: the moon's info page gets its contract line.
    public static class MoonContractTerminalTextPatch
    {
        public static void AppendPlanetInfoContract(ref string modifiedDisplayText, string objective)
        {
            if (objective != null) modifiedDisplayText += "\nContract: " + objective + "\n";
        }
    }

    // The end-of-round report: it finds the game's report labels by their text and restyles them.
    public class ContractPerformanceReportUi : MonoBehaviour
    {
        public TMP_Text title, collected, grade;
        public TMP_FontAsset reportFont;

        private void Awake()
        {
            title = gameObject.AddComponent<TextMeshProUGUI>();
            collected = gameObject.AddComponent<TextMeshProUGUI>();
            grade = gameObject.AddComponent<TextMeshProUGUI>();
        }

        public static bool IsPerformanceReportTitleCandidate(TMP_Text label)
        {
            return label != null && label.text != null && label.text.Trim() == "PERFORMANCE REPORT";
        }

        public static bool IsContractTitle(string text)
        {
            return text != null && Regex.IsMatch(text.Trim(), "^CONTRACT · (SUCCESS|FAILED|COMPLETE|VOID)$");
        }

        // The amount after the stock label, or null when the text is another label.
        public static string NormalizeCollectedText(string text)
        {
            return text.StartsWith("COLLECTED") ? text.Substring("COLLECTED".Length).TrimStart(':', ' ') : null;
        }

        public static string NormalizeGradeText(string text)
        {
            return text.StartsWith("GRADE") ? text.Substring("GRADE".Length).TrimStart(':', ' ') : null;
        }

        public static bool IsVanillaBottomRowLabel(string text)
        {
            return text.StartsWith("COLLECTED") || text.StartsWith("GRADE");
        }

        public void ApplyPrefabReport() { title.text = "PERFORMANCE REPORT"; }
        public void ShowStagedReport(string outcome) { title.text = "CONTRACT · " + outcome; }
        public void Restore() { title.text = "PERFORMANCE REPORT"; }

        public TMP_Text CreateText(string text)
        {
            TMP_Text label = gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        public void ShowFooterTexts(int amount, string letter)
        {
            collected.text = "COLLECTED: $" + amount;
            grade.text = "GRADE: " + letter;
        }

        public void ShowSettledAmounts(int amount) { collected.text = "Reward: $" + amount; }

        public static void FillRoundEndFooterCells(List<HudRoundEndFooterCell> cells, int amount, string letter)
        {
            cells.Add(new HudRoundEndFooterCell("COLLECTED", "$" + amount));
            cells.Add(new HudRoundEndFooterCell("GRADE", letter));
        }

        public void ApplyReportFont(TMP_Text label) { label.font = reportFont; }
    }
}
