// Stand-in for the hotkey program's PluginHelper: it lists the host's hotkeys, which the start
// reads from a file, and "runs" a hotkey by printing one line.
using System;

namespace ZenbeDex.HotkeyControl
{
    public static class PluginHelper
    {
        internal static string[] Hotkeys = new string[0];

        public static object[] GetInformation(string information)
        {
            if (information != "ListHotkeys")
            {
                throw new NotSupportedException(information);
            }
            return Hotkeys;
        }

        public static void RunHotkey(string hotkey)
        {
            Console.WriteLine("Hotkey run: " + hotkey);
        }
    }
}
