/*
 * Stand-in for MrovLib, a library of terminal content types: the store entry that wraps an item.
 * Assembly Stubs; the plug-in finds it by full name.
 */
namespace MrovLib.ContentType
{
    public class BuyableItem
    {
        public Item Item;
    }
}
