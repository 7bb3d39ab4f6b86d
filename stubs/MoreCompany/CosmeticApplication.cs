/*
 * Stand-in for the MoreCompany mod's cosmetics (its own assembly, MoreCompany, because the camera
 * fix finds the type by assembly-qualified name): the component on a player's rig that lists the
 * cosmetic objects spawned on that player.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MoreCompany.Cosmetics
{
    public class CosmeticApplication : MonoBehaviour
    {
        public List<Component> spawnedCosmetics = new List<Component>();
    }
}
