/*
 * Stand-in for the ShipWindows mod (assembly ShipWindows in the game, found here by full type name):
 * the shutter switch, whose trigger and scan node sit under this component.
 */
using UnityEngine;

namespace ShipWindows.ShutterSwitch
{
    public class ShutterSwitchBehavior : MonoBehaviour { }
}
