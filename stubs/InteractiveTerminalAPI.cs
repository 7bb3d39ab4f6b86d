/*
 * Stand-in for InteractiveTerminalAPI, the library that draws interactive terminal screens: its
 * text wrapping, a boxed screen, a page of screens and the application base that each screen
 * application derives from. Assembly Stubs; the plug-in finds Tools.WrapText by full name.
 */
using System.Collections.Generic;
using System.Text;
using InteractiveTerminalAPI.UI.Page;
using InteractiveTerminalAPI.UI.Screen;

namespace InteractiveTerminalAPI.Util
{
    public static class Tools
    {
        // Breaks text into lines of at most availableLength characters between the two paddings;
        // with indentRight each line is padded so that the right padding lines up.
        public static string WrapText(string text, int availableLength, string leftPadding = "", string rightPadding = "", bool indentRight = true)
        {
            StringBuilder wrapped = new StringBuilder();
            void Write(string row) => wrapped.Append(leftPadding).Append(indentRight ? row.PadRight(availableLength) : row).Append(rightPadding).Append('\n');
            string line = "";
            foreach (string word in text.Split(' '))
            {
                if (line.Length > 0 && line.Length + 1 + word.Length > availableLength)
                {
                    Write(line);
                    line = word;
                }
                else line = line.Length == 0 ? word : line + " " + word;
            }
            Write(line);
            return wrapped.ToString();
        }
    }
}

namespace InteractiveTerminalAPI.UI.Screen
{
    public class BoxedScreen
    {
        public string Title;
        public List<string> elements = new List<string>();

        // The title and each element, wrapped inside a box of the given width.
        public string GetText(int width)
        {
            string rule = new string('─', width - 2);
            StringBuilder text = new StringBuilder("╭").Append(rule).Append("╮\n");
            text.Append(Util.Tools.WrapText(Title, width - 4, "│ ", " │")).Append("├").Append(rule).Append("┤\n");
            foreach (string element in elements) text.Append(Util.Tools.WrapText(element, width - 4, "│ ", " │"));
            return text.Append("╰").Append(rule).Append("╯\n").ToString();
        }
    }
}

namespace InteractiveTerminalAPI.UI.Page
{
    public class PageCursorElement
    {
        public BoxedScreen[] elements;
        public int pageIndex;

        public BoxedScreen GetCurrentScreen() { return elements[pageIndex]; }
    }
}

namespace InteractiveTerminalAPI.UI.Application
{
    public abstract class InteractiveTerminalApplication
    {
        public BoxedScreen currentScreen;
        public PageCursorElement currentPage;

        public abstract string GetApplicationText();
    }
}
