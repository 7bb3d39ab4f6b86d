/*
 * Stand-in for the Poltergeist mod (found here by full type name): the ghost's spectator camera,
 * which writes its control list, its teleport message and the tip of what its cursor points at,
 * and the interface of the things a ghost can interact with, with a door as one of them.
 */
using Poltergeist.GhostInteractibles;
using UnityEngine;

namespace Poltergeist
{
    public class SpectatorCamController : MonoBehaviour
    {
        public string controlText;
        public string messageText;
        public string tipText;
        // What the ghost's cursor points at, or null.
        public IGhostInteractible hovered;

        public void UpdateControlText()
        {
            controlText = string.Join("\n", "Next player", "Previous player", "Exit ghost mode");
        }

        public void TeleportToPlayer(string player)
        {
            messageText = "Teleported to " + player;
        }

        public void LateUpdate()
        {
            tipText = hovered == null ? "" : hovered.GetTipText();
        }
    }
}

namespace Poltergeist.GhostInteractibles
{
    public interface IGhostInteractible
    {
        string GetTipText();
    }

    // A door that a ghost opens for power, or whose lock it is picking.
    public class GhostDoor : MonoBehaviour, IGhostInteractible
    {
        public int cost = 10;
        public int lockSeconds;

        public string GetTipText()
        {
            return lockSeconds > 0 ? "Picking lock: " + lockSeconds + " sec." : "Open door [LMB] (" + cost + ")";
        }
    }
}
