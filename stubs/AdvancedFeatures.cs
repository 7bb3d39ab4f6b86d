/*
 * Stand-in for the AdvancedFeatures mod's end screen (found here by full type name): a panel of
 * labels with one row of notes for the players, one for the dead and one for the missing. Open
 * copies each player's notes, after their "Notes:" heading, into the players' row; a dead player's
 * note names the cause; the menu's animation writes its heading.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace AdvancedFeatures
{
    public static class Endscreen
    {
        public static GameObject Container;
        public static Transform PlayerNoteContainer;
        public static Transform DeadNoteContainer;
        public static Transform MissingNoteContainer;

        public static void Open(EndOfGameStatUIElements stats)
        {
            for (int index = 0; index < stats.playerNotesText.Length; index++)
            {
                string notes = stats.playerNotesText[index].text;
                if (notes.StartsWith("Notes:")) AddNote(PlayerNoteContainer, notes.Substring("Notes:".Length).Trim());
            }
            Container.SetActive(true);
        }

        public static void AddDeceasedNote(ulong playerId, string playerName, string causeOfDeath)
        {
            AddNote(DeadNoteContainer, playerName + ": " + causeOfDeath);
        }

        public static IEnumerator AnimateMenu(TMP_Text heading)
        {
            heading.text = "Loading report...";
            yield return null;
            heading.text = "Performance Report";
        }

        static void AddNote(Transform row, string text)
        {
            GameObject note = new GameObject("Note");
            note.transform.parent = row;
            note.AddComponent<TextMeshProUGUI>().text = text;
        }
    }
}
