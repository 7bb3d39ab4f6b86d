/*
 * Stand-in for LethalLib, a content library: its shop registrations, where an item taken off sale
 * stays registered and is marked removed. Assembly Stubs; the plug-in finds it by full name.
 */
using System.Collections.Generic;

namespace LethalLib.Modules
{
    public class Items
    {
        public static List<ShopItem> shopItems = new List<ShopItem>();

        public class ShopItem
        {
            public Item item;
            public bool wasRemoved;
        }
    }
}
