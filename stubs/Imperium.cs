/*
 * Stand-in for the Imperium mod's player manager (found here by full type name): toggling the HUD
 * hides or shows the game's HUD, and hiding it also hides the local player's cursor tip and icon.
 */
using GameNetcodeStuff;

namespace Imperium.Core.Lifecycle
{
    public class PlayerManager
    {
        public void ToggleHUD(bool isHidden)
        {
            HUDManager.Instance.HideHUD(isHidden);
            if (!isHidden) return;
            PlayerControllerB player = GameNetworkManager.Instance.localPlayerController;
            player.cursorTip.gameObject.SetActive(false);
            player.cursorIcon.gameObject.SetActive(false);
        }
    }
}
