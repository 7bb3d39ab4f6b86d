/*
 * Stand-in for the LethalSnap mod (assembly LethalSnap in the game, found here by full type name):
 * its camera and printed picture items. Their control tips are the tooltips of their item asset,
 * which the game shows through GrabbableObject.SetControlTipsForItem.
 */
namespace LethalSnapProject.Behaviour
{
    public class PolaroidItem : GrabbableObject { }

    public class PictureItem : GrabbableObject { }
}
