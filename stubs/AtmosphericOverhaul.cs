/*
 * Stand-in for the Atmospheric Overhaul mod (found here by full type name): the effect that stops
 * the local player's gameplay camera while the game window is unfocused and turns it back on when
 * focus returns.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace AtmosphericOverhaul
{
    public class AtmosphereAndFX : MonoBehaviour
    {
        public bool windowFocused = true;

        public void ThrottleWhenUnfocused(HUDManager hud)
        {
            PlayerControllerB player = GameNetworkManager.Instance.localPlayerController;
            if (!windowFocused)
            {
                player.gameplayCamera.enabled = false;
                return;
            }
            player.gameplayCamera.enabled = true;
        }
    }
}
