/*
 * Stand-in for MoreShipUpgrades (Lategame Upgrades): its terminal applications, each drawing the
 * screen it shows through InteractiveTerminalAPI, and its help entry. Assembly Stubs; the plug-in finds
 * these types by full name.
 */
using InteractiveTerminalAPI.UI.Application;

namespace MoreShipUpgrades.UI.Application
{
    public class UpgradeStoreApplication : InteractiveTerminalApplication
    {
        public override string GetApplicationText() { return currentScreen.GetText(32); }
    }

    public class ContractApplication : InteractiveTerminalApplication
    {
        public override string GetApplicationText() { return currentScreen.GetText(32); }
    }

    public class ConvertPlayerCreditApplication : InteractiveTerminalApplication
    {
        public override string GetApplicationText() { return currentScreen.GetText(32); }
    }

    public class TradePlayerCreditsApplication : InteractiveTerminalApplication
    {
        public override string GetApplicationText() { return currentScreen.GetText(32); }
    }
}

namespace MoreShipUpgrades.UI.TerminalNodes
{
    public static class HelpTerminalNode
    {
        // Adds the upgrades command to the terminal's help page.
        public static void SetupLGUHelpCommand(TerminalNode helpNode)
        {
            helpNode.displayText += "\n> LATEGAME UPGRADES\nTo see the list of upgrades the company provides to support your work.\n";
        }
    }
}
