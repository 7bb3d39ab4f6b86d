/*
 * Stand-in for the Hung to Dry mod (namespace SpiderCocoon, found here by full type name): the
 * cocoon that holds a caught player and its rescue timer, the struggle prompt, abandoned cocoons,
 * the settings sent by the host, the pet spider, the stowaway and the favourite spider, each
 * writing its English message; and the version check, which shows a tip.
 */
namespace SpiderCocoon
{
    public class Cocoon
    {
        public string rescueText;
        public void UpdateRescue(int seconds) { rescueText = "Rescue in " + TimeSuffix(seconds); }
        public string TimeSuffix(int seconds) { return seconds + "s"; }
    }

    public class CocoonRunner
    {
        public string prompt;
        public void OnGUI() { prompt = "Struggle free: [Space]"; }
    }

    public class AbandonedCocoons
    {
        public int count;
        public string status;
        public void Tick() { if (count > 0) status = "Abandoned cocoons nearby"; }
    }

    public class ConfigSync
    {
        public string status;
        public void Apply() { status = "Settings received from the host"; }
    }

    public class SpiderPet
    {
        public string name = "Spider";
        public string status;
        public string Label() { return name + " (pet)"; }
        public void Rename(string newName) { name = newName; status = "Renamed to " + newName; }
        public void LocalTick() { status = "Following you"; }
        public void Tick() { status = "Hungry"; }
        public void Died() { status = "Dead"; }
    }

    public class Stowaway
    {
        public string status;
        public string ScanText() { return "Stowaway"; }
        public void PetBy(string player) { status = "Petted by " + player; }
    }

    public class SpiderFavourite
    {
        public string status;
        public void Petted() { status = "Happy"; }
    }

    public static class VersionCheck
    {
        public static string lastTip;
        public static void Tip(string message) { lastTip = message; }
    }
}
