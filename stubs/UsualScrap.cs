/*
 * Stand-in for the Usual Scrap mod's defibrillator (found here by full type name): holding the
 * button readies the paddles, letting go looks for a dead player's body and, while uses and
 * battery remain, asks the server to revive that player, who then lives and is controlled again.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace UsualScrap.Behaviors
{
    public class DefibrillatorScript : GrabbableObject
    {
        private int useLimit = 3;
        private bool ReadyingDefib;

        public void ItemActivate(bool used, bool buttonDown = true)
        {
            ReadyingDefib = buttonDown;
            if (!buttonDown && useLimit > 0 && insertedBattery != null && !insertedBattery.empty)
                FindBody();
        }

        public void ChargeBatteries()
        {
            insertedBattery.charge = 1f;
            insertedBattery.empty = false;
        }

        private void FindBody()
        {
            foreach (Transform hit in FindObjectsOfType<Transform>(false))
            {
                if (hit.TryGetComponent(out DeadBodyInfo body) && StartOfRound.Instance.allPlayerScripts[body.playerObjectId].isPlayerDead)
                {
                    useLimit--;
                    insertedBattery.charge -= 0.5f;
                    insertedBattery.empty = insertedBattery.charge <= 0f;
                    RevivePlayerServerRpc(body.playerObjectId, new Vector3());
                    return;
                }
            }
        }

        public void RevivePlayerServerRpc(int playerId, Vector3 position)
        {
            RevivePlayer(playerId, position);
        }

        public void RevivePlayer(int playerId, Vector3 position)
        {
            PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerId];
            player.isPlayerDead = false;
            player.isPlayerControlled = true;
        }
    }
}
