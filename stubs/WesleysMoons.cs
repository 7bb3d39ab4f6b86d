/*
 * Stand-in for Wesley's Moons' scripts (found here by full type name): the level cassette, whose
 * tape, when it ends, names the route it has discovered.
 */
namespace WesleyMoonScripts.Components
{
    public class LevelCassetteLoader : UnityEngine.MonoBehaviour
    {
        public string levelName;

        public void TapeEnded()
        {
            HUDManager.Instance.DisplayTip("Route Discovered!", "Location: " + levelName, false, false, "LC_Tip1");
        }
    }
}
