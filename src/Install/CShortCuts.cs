/*
 * Collects the desktop shortcuts an update package offers. CheckNewShortClass walks every file
 * under the package folder, at any depth. For each file whose path contains one of five known
 * executable names, it appends to the main window's SCArray an SCClass with a fixed id from "1" to
 * "5", a display name looked up in the window's current language values, and Create set to false.
 * Entries are only appended, so scanning twice, or a package that holds the same executable in two
 * folders, yields duplicate entries.
 */
using RenneRo.Lang;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace RenneRo.Install
{
    public class CShortCuts : ICshortClass
    {
        private MainWindow window;

        public CShortCuts(MainWindow _window)
        {

            window = _window;
        }
        /// <summary>
        /// Метод, проверяющий пакет обновлений, есть ли в нем новые ярлыки
        /// </summary>
        /// <param name="sourcePath">Пусть до папки с пакетом обновлений</param>
        public void CheckNewShortClass(string sourcePath)
        {

            // Matching is a substring test on the full path, so any path that merely contains an
            // executable name also matches.
            foreach (string file in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                if (file.Contains("NorviNoBot.exe"))
                {
                    // The language key must exist: otherwise FirstOrDefault returns null, reading
                    // Value throws, and the scan stops.
                    SCClass Sc = new SCClass()
                    {
                        idShortCut = "1",
                        ShortcutName = window.mainLang.Values.Where(x => x.Name == "ECBot").FirstOrDefault().Value,
                        Create = false
                    };
                    window.SCArray.Add(Sc);
                }
                if (file.Contains("NorviNoLaser.exe"))
                {
                    SCClass Sc = new SCClass()
                    {
                        idShortCut = "2",
                        ShortcutName = window.mainLang.Values.Where(x => x.Name == "ECLaser").FirstOrDefault().Value,
                        Create = false
                    };
                    window.SCArray.Add(Sc);
                }
                if (file.Contains("Tetris.exe"))
                {
                    SCClass Sc = new SCClass()
                    {
                        idShortCut = "3",
                        ShortcutName = window.mainLang.Values.Where(x => x.Name == "ECTetris").FirstOrDefault().Value,
                        Create = false
                    };
                    window.SCArray.Add(Sc);
                }
                if (file.Contains("NorviNoShipmentJournal.exe"))
                {
                    SCClass Sc = new SCClass()
                    {
                        idShortCut = "4",
                        ShortcutName = window.mainLang.Values.Where(x => x.Name == "ECShip").FirstOrDefault().Value,
                        Create = false
                    };
                    window.SCArray.Add(Sc);
                }
                if (file.Contains("ECDBBackUpMaster.exe"))
                {
                    SCClass Sc = new SCClass()
                    {
                        idShortCut = "5",
                        ShortcutName = window.mainLang.Values.Where(x => x.Name == "ECBackUp").FirstOrDefault().Value,
                        Create = false
                    };
                    window.SCArray.Add(Sc);
                }
            }

        }

        public void CreateShortClass()
        {
        }
    }
    /// <summary>
    /// Класс типа для ярлыков
    /// </summary>
    public class SCClass
    {
        /// <summary>
        /// Внутренний айдишник ярлыка
        /// </summary>
        public string idShortCut { get; set; }
        /// <summary>
        /// Имя файла ярлыка
        /// </summary>
        public string ShortcutName { get; set; }

        /// <summary>
        /// Проверка если ли ярлык на рабочем столе
        /// </summary>
        public bool? Create { get; set; }

        /// <summary>
        /// The parameterless constructor lets object initializers, as in CheckNewShortClass, set
        /// the properties.
        /// </summary>
        public SCClass() { }
        public SCClass(string idShortCut, string ShortcutName, bool? Create)
        {
            this.idShortCut = idShortCut;
            this.ShortcutName = ShortcutName;
            this.Create = Create;
        }
    }
}
