/*
 * Stand-in for the GeneralImprovements mod (assembly GeneralImprovements in the game, found here by
 * full type name): the ship's med station, whose triggers and scan node sit under this component.
 */
using UnityEngine;

namespace GeneralImprovements.Items
{
    public class MedStationItem : MonoBehaviour { }
}
