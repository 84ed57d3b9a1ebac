// Stand-in for the interface through which the hotkey program loads its plug-ins: the five
// members that ShortKeys implements.
namespace ZenbeDex.HotkeyControl
{
    public interface IHCtrl
    {
        void ConfigPlugin(ref string[] hotkeyParam, ref string[] plugin);
        string Display(string[] hotkeyParam);
        void Load(string[] pluginParam);
        void Run(string[] hotkeyParam);
        void UnLoad();
    }
}
