/*
 * Stand-in for Unity Netcode for GameObjects: the networked behaviour base class, with only
 * the ownership flag the plug-in reads and the spawn call that a mod overrides, and a networked variable that tells its listeners of each
 * new value.
 */
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsOwner { get; set; }

        public virtual void OnNetworkSpawn() { }
    }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        public OnValueChangedDelegate OnValueChanged;
        T value;

        public T Value
        {
            get { return value; }
            set { T previous = this.value; this.value = value; OnValueChanged?.Invoke(previous, value); }
        }
    }
}
