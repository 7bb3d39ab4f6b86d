/*
 * Stand-in for Unity Netcode for GameObjects: the networked behaviour base class, with only
 * the ownership flag the plug-in reads.
 */
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsOwner { get; set; }
    }
}
