// Заглушка: стоит на месте COM-библиотеки Windows Script Host (IWshRuntimeLibrary),
// которой нет вне Windows. Ярлык .lnk она не делает: Save пишет по пути ярлыка
// небольшой текстовый файл с путем к цели.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private string pathLink;

        public string TargetPath { get; set; }

        public WshShortcut(string PathLink)
        {
            pathLink = PathLink;
        }

        public void Save()
        {
            File.WriteAllText(pathLink, TargetPath);
        }
    }
}
