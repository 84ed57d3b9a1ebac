// Stand-in for the start of the hotkey program: it loads ShortKeys.dll from its own folder as
// the host loads a plug-in, then configures it or fires it once.
//   HotkeyHost.exe config <hotkeys file> <shortkeys file>
//   HotkeyHost.exe run <hotkeys file> <shortkeys file>
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ZenbeDex.HotkeyControl
{
    public static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 3 || (args[0] != "config" && args[0] != "run"))
            {
                Console.Error.WriteLine("usage: HotkeyHost.exe config|run <hotkeys file> <shortkeys file>");
                return 2;
            }
            IHCtrl plugin = LoadPlugin(args[1]);
            string[] entries = File.Exists(args[2]) ? File.ReadAllLines(args[2]) : null;
            Console.WriteLine(plugin.Display(entries));

            if (args[0] == "config")
            {
                string[] pluginParams = new string[0];
                plugin.ConfigPlugin(ref entries, ref pluginParams);
                File.WriteAllLines(args[2], entries);
            }
            else
            {
                // The host unloads its plug-ins when it closes.
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; plugin.UnLoad(); };
                plugin.Run(entries ?? new string[0]);
            }
            return 0;
        }

        // Reads the host's hotkeys, then creates the class of ShortKeys.dll that implements
        // IHCtrl and calls its Load.
        public static IHCtrl LoadPlugin(string hotkeysFile)
        {
            PluginHelper.Hotkeys = File.ReadAllLines(hotkeysFile);
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, "ShortKeys.dll"));
            IHCtrl plugin = (IHCtrl)Activator.CreateInstance(
                assembly.GetTypes().First(type => typeof(IHCtrl).IsAssignableFrom(type)));
            plugin.Load(new string[0]);
            return plugin;
        }
    }
}
