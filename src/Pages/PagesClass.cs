/*
 * Drives the installer's page flow for the two install types, dealer and producer (Proizv), by
 * acting on controls and methods of the MainWindow passed in. SecondPage routes by the version
 * checkboxes. InstallDealer and InstallProizv choose between stopping the running program plus a
 * backup and starting the archive install, depending on flags from the window's path checks. Both
 * installs end in CreateShortCuts, which shows the shortcut page or skips to the done page. Page
 * numbers, the install folder and the application name are shared with other classes through
 * GlobalClass fields.
 */
using System;
using System.Linq;
using System.Windows;

namespace RenneRo.Pages
{
    /// <summary>
    /// 
    /// Класс в котором находятся все загружаемые страницы приложения вынесенный с MainWindow.cs
    /// 
    /// </summary>
    public class PagesClass : IPages
    {
        private MainWindow w;

        public PagesClass(MainWindow _w)
        {
            w = _w;
        }

        /// <summary>
        /// Метод, загружающий вторую страницу для дилера и производителя
        /// </summary>
        public void SecondPage()
        {
            // Once the second page is entered, the language can no longer be changed.
            w.CBChooseLang.IsEnabled = false;

            // If neither checkbox is ticked, nothing else happens, but the language box stays
            // disabled.
            if (w.CBDealerVer.IsChecked == true)
            {
                w.InitAcceptWindow(0);
            }
            else if (w.CBProizvVer.IsChecked == true)
            {
                w.InitLoginProizv();
            }
        }

        /// <summary>
        /// Метод для установки программы для дилера
        /// </summary>
        public async void InstallDealer()
        {
            if (w.CBDealerVer.IsChecked == true)
            {
                w.InitInstallDealer();

                // Both flags are set before CheckAndStartInstall because StartExtract reads
                // firstInstallDealer when deciding whether to create the folder.
                GlobalClass.firstInstallDealer = w.CheckDealerPath();

                GlobalClass.folderNorviNo = w.CheckNorviNoPath();

                try
                {
                    // If the request fails, w.urlDealer keeps its previous value and the flow
                    // continues with it.
                    w.urlDealer = await w.sql.GetURLDealer();
                }
                catch (Exception ex)
                {
                    w.WriteLog("URLDealer", "Ошибка при получении URL для дилера. Ошибка: " + ex.Message);
                }

                // This branch stops the process and runs the backup, and does not start a download
                // here.
                if (GlobalClass.firstInstallDealer == true)
                {
                    try
                    {
                        w.KillProcessDealer();
                    }
                    catch (Exception ex)
                    {
                        w.WriteLog("Dealer", "Ошибка при остановки процесса \"NorviNo\" у дилера. Ошибка: " + ex.Message);
                    }
                    // вызов бэкап дилера 
                    w.backUpDealer.BackUpDealer();
                }
                else if (GlobalClass.folderNorviNo == true)
                {
                    try
                    {
                        // A failed database transfer is logged and the install still goes ahead.
                        w.TransferDatabase();
                    }
                    catch (Exception ex)
                    {
                        w.WriteLog("Dealer", "Ошибка при переносе базы данных. Ошибка: " + ex.Message);
                    }
                    try
                    {
                        // DownloadFileFromServer logs its own errors, so this mainly catches what
                        // escapes CheckLocalArchive or StartExtract.
                        w.installDealer.CheckAndStartInstall(w.urlDealer);
                    }
                    catch (Exception ex)
                    {
                        w.WriteLog("Dealer", "Ошибка при скачивании архива с сервера. Ошибка: " + ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        w.installDealer.CheckAndStartInstall(w.urlDealer);
                    }
                    catch (Exception ex)
                    {
                        w.WriteLog("Dealer", "Ошибка при скачивании архива с сервера. Ошибка: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Проверка логина и пароля производителя
        /// </summary>
        public async void CheckLP()
        {
            // Result codes: 0 accepts, while 2, 1 and 3 show ErrorLogin1, ErrorLogin2 and
            // ErrorLogin3. Any other value does nothing.
            int num = await w.sql.CheckProizv(w.TBLogin.Text, w.TBPass.Password);

            if (num == 0)
            {
                // The awaited call completes before accept window 1 is shown.
                await w.sql.GetLinkLic();
                w.InitAcceptWindow(1);
            }
            else if (num == 2)
            {
                MessageBox.Show(w.mainLang.Values.Where(x => x.Name == "ErrorLogin1").FirstOrDefault().Value,
                                w.mainLang.Values.Where(x => x.Name == "mainName").FirstOrDefault().Value,
                                MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else if (num == 1)
            {
                MessageBox.Show(w.mainLang.Values.Where(x => x.Name == "ErrorLogin2").FirstOrDefault().Value,
                                w.mainLang.Values.Where(x => x.Name == "mainName").FirstOrDefault().Value,
                                MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else if (num == 3)
            {
                MessageBox.Show(w.mainLang.Values.Where(x => x.Name == "ErrorLogin3").FirstOrDefault().Value,
                                w.mainLang.Values.Where(x => x.Name == "mainName").FirstOrDefault().Value,
                                MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Метод для установки программы для производителя
        /// </summary>
        public async void InstallProizv(object sender)
        {
            // Credentials are checked again here rather than reusing CheckLP's result.
            int num = await w.sql.CheckProizv(w.TBLogin.Text, w.TBPass.Password);


            if (num == 0)
            {
                // Without a download path, the ErrorLogin2 message is shown and nothing is saved
                // or started.
                if (w.sql.PathFileNewVersion == "" || w.sql.PathFileNewVersion == null)
                {
                    MessageBox.Show(w.mainLang.Values.Where(x => x.Name == "ErrorLogin2").FirstOrDefault().Value,
                                    w.mainLang.Values.Where(x => x.Name == "mainName").FirstOrDefault().Value,
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // The fallback name "NorviNo" feeds CreateShortCuts, which builds the install
                // folder from it.
                if (w.sql.NameApplication == null || w.sql.NameApplication.Length == 0 || w.sql.NameApplication == "")
                {
                    GlobalClass.nameApplication = "NorviNo";
                }
                else
                {
                    GlobalClass.nameApplication = w.sql.NameApplication;
                }

                // The credentials are kept on the window before the install page opens.
                w.saveLogin = w.TBLogin.Text;
                w.savePass = w.TBPass.Password;

                w.InitProizvInstall();

                // The result picks between stopping the process plus a backup and a direct archive
                // install.
                GlobalClass.firstInstallProizv = w.CheckProizvPath();

                if (GlobalClass.firstInstallProizv == true)
                {
                    try
                    {
                        w.KillProcessProizv();
                    }
                    catch (Exception ex)
                    {
                        w.WriteLog("Proizv", "Ошибка при завершении процесса NorviNo. Ошибка: " + ex.Message);
                    }
                    // вызов бэкап производителя 
                    try
                    {
                        // sender is passed through unchanged to the backup.
                        w.backUpProizv.BackUpProizv(sender);
                    }
                    catch (Exception ex)
                    {
                        w.WriteLog("Proizv", "Ошибка при бэкапе. Ошибка: " + ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        w.installProizv.CheckAndStartInstall(w.sql.PathFileNewVersion);
                    }
                    catch (Exception ex)
                    {
                        w.WriteLog("Proizv", "Ошибка при скачивании архива с сервера. Ошибка: " + ex.Message);
                    }
                }
                // Runs after either branch, even when that branch only logged an error.
                w.WriteLoginTemp();
            }
            else if (num == 2)
            {
                MessageBox.Show(w.mainLang.Values.Where(x => x.Name == "ErrorLogin1").FirstOrDefault().Value,
                                w.mainLang.Values.Where(x => x.Name == "mainName").FirstOrDefault().Value,
                                MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else if (num == 1)
            {
                MessageBox.Show(w.mainLang.Values.Where(x => x.Name == "ErrorLogin2").FirstOrDefault().Value,
                                w.mainLang.Values.Where(x => x.Name == "mainName").FirstOrDefault().Value,
                                MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else if (num == 3)
            {
                MessageBox.Show(w.mainLang.Values.Where(x => x.Name == "ErrorLogin3").FirstOrDefault().Value,
                                w.mainLang.Values.Where(x => x.Name == "mainName").FirstOrDefault().Value,
                                MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Страница создания ярлыков после установки
        /// Если ярлыков для создания нет, то сразу открывается страница завершения установки
        /// </summary>
        public void CreateShortCuts(bool proizv)
        {
            // With nameApplication "NorviNo" this gives C:\Program Files (x86)\NorviNo.
            string appPath = "C:\\Program Files (x86)\\";
            appPath += GlobalClass.nameApplication;
            string appPathDealer = "C:\\Program Files (x86)\\NorviNoDealer";

            if (proizv == true)
            {
                // Page 6 for the producer and 3 for the dealer; BackToShortCut uses the same
                // mapping through typeInstall.
                GlobalClass.numPage = 6;
                w.GProizvInstall.Visibility = Visibility.Hidden;
                GlobalClass.mainFolder = appPath;
                w.sc.CheckNewShortClass(appPath);
            }
            else
            {
                GlobalClass.numPage = 3;
                w.GDealer.Visibility = Visibility.Hidden;
                GlobalClass.mainFolder = appPathDealer;
                w.sc.CheckNewShortClass(appPathDealer);
            }

            w.GShortCuts.Visibility = Visibility.Visible;

            // SCArray is read after CheckNewShortClass; when it is empty the shortcut page is
            // skipped and the matching done page opens.
            if (w.SCArray.Count == 0)
            {
                if (proizv == true)
                {
                    w.InitDoneProizv();
                }
                else
                {
                    w.InitDoneDealer();
                }
                w.BBack.IsEnabled = false;
            }
            else
            {
                // ToList hands ItemsSource a new list object on each call.
                w.IControlShortCuts.ItemsSource = w.SCArray.ToList();
                w.LabelChooseVersion.Content = w.mainLang.Values.Where(x => x.Name == "LCreateShortCuts").FirstOrDefault().Value;

                w.BNext.IsEnabled = true;
                w.BBack.IsEnabled = false;
            }
        }

        /// <summary>
        /// Возврат к созданию обновления ярлыков
        /// </summary>
        public void BackToShortCut()
        {
            // A typeInstall other than 0 or 1 leaves numPage unchanged.
            if (GlobalClass.typeInstall == 1)
            {
                GlobalClass.numPage = 6;
            }
            else if (GlobalClass.typeInstall == 0)
            {
                GlobalClass.numPage = 3;
            }

            w.GDoneDealer.Visibility = Visibility.Hidden;
            w.GShortCuts.Visibility = Visibility.Visible;

            w.IControlShortCuts.ItemsSource = w.SCArray.ToList();
            w.LabelChooseVersion.Content = w.mainLang.Values.Where(x => x.Name == "LCreateShortCuts").FirstOrDefault().Value;
            w.BNext.Content = w.mainLang.Values.Where(x => x.Name == "BNextText").FirstOrDefault().Value;

            // These button states match CreateShortCuts' non-empty branch, and BNext's caption is
            // restored as well.
            w.BNext.IsEnabled = true;
            w.BBack.IsEnabled = false;
        }

        /// <summary>
        /// Завершение установки дилера
        /// </summary>
        public void DoneDealer()
        {
            // Forwards to the window's method of the same name, so this class adds no steps of its
            // own.
            w.DoneDealer();
        }

        /// <summary>
        /// Завершение установки производителя
        /// </summary>
        public void DoneProizv()
        {
            w.DoneProizv();
        }
    }
}
