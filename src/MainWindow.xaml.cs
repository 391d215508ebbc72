/*
 * Runs a WPF installer wizard for two variants, dealer (typeInstall 0) and manufacturer
 * (typeInstall 1). The current page is kept in GlobalClass.numPage, and BNext_Click and
 * BBack_Click read that number together with typeInstall to call either an Init* method here,
 * which swaps grids and texts, or a PagesClass step. All visible texts are looked up by key in the
 * locale that InitLang parsed from an embedded JSON resource, and the locale is chosen from the
 * culture or from the language box. Finishing deletes old desktop items, registers the "ec"
 * extension, runs Update.exe, creates shortcuts, removes the archive, writes the log and exits.
 * Log entries collect in GlobalClass.global_logs until WriteLogAfterClose appends them to a text
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Reflection;
using RenneRo.Advertisement;
using RenneRo.BackUpFolder;
using RenneRo.Install;
using RenneRo.Lang;
using RenneRo.Pages;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace RenneRo
{
    public partial class MainWindow : Window
    {
        #region Data Classes
        /// <summary>
        /// Holds every locale parsed from the embedded JSON, in file order. GlobalClass.idLang and
        /// the language box index go straight into this list, so the order must be Russian first,
        /// then English, to match Items and GetIDLang.
        /// </summary>
        public List<LangClass> langs;

        /// <summary>
        /// Holds the shortcut choices bound to the module check boxes. CheckBox_Click stores each
        /// box state in its row, and CreateShortCutModules reads the rows by their idShortCut
        /// values "1" to "5".
        /// </summary>
        public List<SCClass> SCArray = new List<SCClass>();
        /// <summary>
        /// The locale in use. Each text lookup searches its Values for the first entry with a
        /// matching Name and reads its Value, so every key used in this window must exist in each
        /// locale.
        /// </summary>
        public LangClass mainLang;

        /// <summary>
        /// Stays null when its constructor throws at startup; TBLinkLic_Click checks for that.
        /// </summary>
        public SQLConnect sql;

        public CShortCuts sc;
        public PagesClass PC;

        public InstallDealerClass installDealer;
        public InstallProizvClass installProizv;

        public BackUpDealerClass backUpDealer;
        public BackUpProizvClass backUpProizv;

        public AdvertisementClass advertisement;

        public string archivePath = "";
        public string urlDealer = "";
        /// <summary>
        /// saveLogin and savePass are what WriteLoginTemp stores in the settings file.
        /// </summary>
        public string saveLogin = "";
        public string savePass = "";
        public string fileNameArchive = "";
        /// <summary>
        /// Archive file name, relative to the application base directory. DeleteArchive removes
        /// that file, and WriteUserSettings stores the name with ".zip" cut off.
        /// </summary>
        public string fullnamearchive;
        /// <summary>
        /// Log folder used while GlobalClass.publicFolder is still empty, that is, before any
        /// variant folder has been chosen.
        /// </summary>
        public string pathForLog = @"C:\Users\Public\Documents\NorviNo";

        public bool extractComplete;
        public int ind;
        #endregion

        #region Main Func
        public List<ItemModel> Items { get; set; }

        // Конструктор
        public MainWindow()
        {
            InitializeComponent();
            // On Windows versions below 10 the HTTP stack is set to TLS 1.2 here, before
            // SQLConnect is built later in this constructor.
            if (Environment.OSVersion.Version.Major < 10)
            {
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            }
            // The globals are reset first because InitLang may already call WriteLog, which
            // appends to global_logs. An empty publicFolder makes WriteLogAfterClose fall back to
            // pathForLog.
            GlobalClass.publicFolder = "";
            GlobalClass.global_logs = new List<Log>();
            langs = InitLang();
            // The culture gives idLang, idLang picks mainLang, and UpdateInterface needs mainLang
            // for every text, so these steps must run in this order.
            GlobalClass.idLang = this.GetIDLang();
            mainLang = langs[GlobalClass.idLang];
            UpdateInterface();

            sc = new CShortCuts(this);
            PC = new PagesClass(this);

            installDealer = new InstallDealerClass(this);
            installProizv = new InstallProizvClass(this);

            backUpDealer = new BackUpDealerClass(this);
            backUpProizv = new BackUpProizvClass(this);

            try
            {
                // A failure here is only logged and leaves sql null, so the wizard still opens.
                sql = new SQLConnect(GlobalClass.urlAPI, GlobalClass.urlAPIServer);
            }
            catch (Exception exp)
            {
                // Пишем в лог
                this.WriteLog("SQL", "Ошибка: " + exp.Message);
            }

            // The wizard starts on page 1, the version choice.
            this.InitChooseVersion();
        }

        public void WriteLog(string who, string text)
        {
            // Newline characters are removed from both parts so that each entry stays on one line
            // of the log file. The time stamp uses the current culture's default format, and
            // entries stay in memory until WriteLogAfterClose runs.
            Log log = new Log(who.Replace("\n", ""), text.Replace("\n", ""), DateTime.Now.ToString());
            GlobalClass.global_logs.Add(log);
        }

        public void WriteLogAfterClose()
        {
            // Writes the log to LogInstall.txt in the chosen variant's public folder, or in
            // pathForLog if no variant has set one yet. Each entry becomes "who | text | date".
            string path = "";
            if (GlobalClass.publicFolder.Length == 0)
            {
                path = pathForLog;
            }
            else
            {
                path = GlobalClass.publicFolder;
            }
            string pathLog = path + "\\LogInstall.txt";

            if (Directory.Exists(path) == false) { Directory.CreateDirectory(path); }

            // Opening with OpenOrCreate and closing at once only makes sure the file exists.
            // Existing content is kept, and AppendText then writes at its end.
            FileStream createStream = new FileStream(pathLog, FileMode.OpenOrCreate);
            createStream.Close();

            using (StreamWriter sw = File.AppendText(pathLog))
            {
                foreach (Log log in GlobalClass.global_logs)
                {
                    sw.WriteLine(log.who + " | " + log.text + " | " + log.dateLog);
                }
                // Clearing the list after writing means a later call appends only the entries
                // added since.
                GlobalClass.global_logs.Clear();
            }
        }

        // Описываем экран принятия
        public void InitAcceptWindow(int type)
        {
            // Shows the acceptance grid in place of the type choice. Type 0 (dealer) sets page 2,
            // hides the license link and box, and enables Next at once. Type 1 (manufacturer) sets
            // page 4 and shows the license link and box, with Next disabled until
            // CBAcceptLic_Click sees the box checked. Any other value only swaps the grids and
            // shows Back, leaving numPage unchanged.
            TypeGrid.Visibility = Visibility.Hidden;
            GAccept.Visibility = Visibility.Visible;
            if (type == 0)
            {
                // Дилер
                TBLinkLic.Visibility = Visibility.Hidden;
                CBAcceptLic.Visibility = Visibility.Hidden;
                GlobalClass.numPage = 2;
                LabelChooseVersion.Content = mainLang.Values.Where(x => x.Name == "InstallDealer").FirstOrDefault().Value;
                LAccept.Text = mainLang.Values.Where(x => x.Name == "AcceptDealer").FirstOrDefault().Value;
                LAccept1.Text = mainLang.Values.Where(x => x.Name == "DisAccept").FirstOrDefault().Value;
                BNext.IsEnabled = true;
            }
            else if (type == 1)
            {
                // Производитель
                TBLinkLic.Visibility = Visibility.Visible;
                CBAcceptLic.Visibility = Visibility.Visible;
                GProizv.Visibility = Visibility.Hidden;
                GlobalClass.numPage = 4;
                LabelChooseVersion.Content = mainLang.Values.Where(x => x.Name == "ProizVer").FirstOrDefault().Value;
                TBLinkLic.Content = mainLang.Values.Where(x => x.Name == "TextLicense").FirstOrDefault().Value;
                CBAcceptLic.Content = mainLang.Values.Where(x => x.Name == "CheckBLicense").FirstOrDefault().Value;
                LAccept.Text = mainLang.Values.Where(x => x.Name == "AcceptProizv").FirstOrDefault().Value;
                LAccept1.Text = mainLang.Values.Where(x => x.Name == "DisAccept").FirstOrDefault().Value;
                BNext.IsEnabled = false;
            }
            BBack.Visibility = Visibility.Visible;
            BBack.IsEnabled = true;
        }

        // Описываем экран выбора версии
        public void InitChooseVersion()
        {
            // Page 1: the other grids are hidden, the language choice is enabled again, and Back
            // is hidden because no page comes before this one. Both the constructor and
            // BBack_Click lead here.
            GAccept.Visibility = Visibility.Hidden;
            GProizv.Visibility = Visibility.Hidden;
            TypeGrid.Visibility = Visibility.Visible;
            CBChooseLang.IsEnabled = true;

            GlobalClass.numPage = 1;
            LabelChooseVersion.Content = mainLang.Values.Where(x => x.Name == "LabelTypeInstall").FirstOrDefault().Value;
            CBDealerVer.Content = mainLang.Values.Where(x => x.Name == "DealerVer").FirstOrDefault().Value;
            CBProizvVer.Content = mainLang.Values.Where(x => x.Name == "ProizVer").FirstOrDefault().Value;
            BBack.IsEnabled = false;
            BBack.Visibility = Visibility.Hidden;
        }

        // Описываем процесс установки
        public void InitInstallDealer()
        {
            // Page 3 together with typeInstall 0 is the pair that BNext_Click sends to
            // InitDoneDealer. Both buttons are disabled here and this method does not enable them
            // again.
            GAccept.Visibility = Visibility.Hidden;
            GDealer.Visibility = Visibility.Visible;
            GlobalClass.numPage = 3;
            GlobalClass.typeInstall = 0;

            LabelChooseVersion.Content = mainLang.Values.Where(x => x.Name == "DealerVer").FirstOrDefault().Value;

            BNext.IsEnabled = false;
            BBack.IsEnabled = false;

            // A new ad rotator is built on the dealer image with index 0. The ad click handlers
            // act on whichever instance was created last.
            advertisement = new AdvertisementClass(IDealerAd, 0);
        }

        // Описываем финал установки
        public void InitDoneDealer()
        {
            // Page 4 with typeInstall 0 leads Next, and a confirmed window close, to DoneDealer.
            // Back goes through PC.BackToShortCut.
            GShortCuts.Visibility = Visibility.Hidden;
            GDoneDealer.Visibility = Visibility.Visible;
            GlobalClass.numPage = 4;
            LabelChooseVersion.Content = mainLang.Values.Where(x => x.Name == "DoneInstall").FirstOrDefault().Value;

            BNext.Content = mainLang.Values.Where(x => x.Name == "Done").FirstOrDefault().Value;
            BNext.IsEnabled = true;
            BBack.IsEnabled = true;
        }

        // Описываем финал установки
        public void InitDoneProizv()
        {
            // Uses the same finish grid as the dealer variant, but page 7, which with typeInstall
            // 1 leads to DoneProizv.
            GShortCuts.Visibility = Visibility.Hidden;
            GDoneDealer.Visibility = Visibility.Visible;
            GlobalClass.numPage = 7;
            LabelChooseVersion.Content = mainLang.Values.Where(x => x.Name == "DoneInstall").FirstOrDefault().Value;

            BNext.Content = mainLang.Values.Where(x => x.Name == "Done").FirstOrDefault().Value;
            BNext.IsEnabled = true;
            BBack.IsEnabled = true;
        }

        // Описываем логин/пароль
        public void InitLoginProizv()
        {
            // Page 3 with typeInstall 1. Setting typeInstall here is what makes BNext_Click send
            // Next to PC.CheckLP rather than to the dealer finish. Back from the manufacturer
            // acceptance page also comes here.
            GAccept.Visibility = Visibility.Hidden;
            TypeGrid.Visibility = Visibility.Hidden;
            GProizv.Visibility = Visibility.Visible;
            GlobalClass.numPage = 3;
            GlobalClass.typeInstall = 1;
            LabelChooseVersion.Content = mainLang.Values.Where(x => x.Name == "LoginPassProiz").FirstOrDefault().Value;
            LLogin.Text = mainLang.Values.Where(x => x.Name == "Login").FirstOrDefault().Value;
            LPassword.Text = mainLang.Values.Where(x => x.Name == "Password").FirstOrDefault().Value;
            BBack.Visibility = Visibility.Visible;
            BBack.IsEnabled = true;
        }

        // Описываем процесс установки
        public void InitProizvInstall()
        {
            // Page 5 with both buttons disabled. BNext_Click has no branch for page 5, so Next
            // does nothing on this page.
            GAccept.Visibility = Visibility.Hidden;
            GProizv.Visibility = Visibility.Hidden;
            GProizvInstall.Visibility = Visibility.Visible;
            GlobalClass.numPage = 5;

            LabelChooseVersion.Content = mainLang.Values.Where(x => x.Name == "ProizVer").FirstOrDefault().Value;

            BNext.IsEnabled = false;
            BBack.IsEnabled = false;

            // The manufacturer ad rotator uses its own image and index 1.
            advertisement = new AdvertisementClass(IProizvAd, 1);
        }

        // Проверка дилерской версии
        public bool CheckDealerPath()
        {
            // Sets publicFolder to the dealer documents folder whether or not the program folder
            // exists. mainFolder changes only when the folder exists, so a false result leaves the
            // previous mainFolder in place.
            string path = @"C:\Program Files (x86)\NorviNoDealer";
            GlobalClass.publicFolder = @"C:\Users\Public\Documents\NorviNoDealer";
            if (Directory.Exists(path) == true)
            {
                GlobalClass.mainFolder = path;

                return true;
            }
            else
            {
                return false;
            }
        }

        // Проверка обычной версии
        public bool CheckNorviNoPath()
        {
            // Unlike the other checks, leaves publicFolder unchanged and only sets mainFolder on
            // success.
            string path = @"C:\Program Files (x86)\NorviNo";
            if (Directory.Exists(path) == true)
            {
                GlobalClass.mainFolder = path;

                return true;
            }
            else
            {
                return false;
            }
        }

        // Проверка производственной версии
        public bool CheckProizvPath()
        {
            // Both folders come from GlobalClass.nameApplication, which must be set before the
            // call. A name "App" gives "C:\Program Files (x86)\App" for the check and
            // "C:\Users\Public\Documents\App" as publicFolder. publicFolder is set whatever the
            // result.
            string path = @"C:\Program Files (x86)\";
            path += GlobalClass.nameApplication;

            GlobalClass.publicFolder = @"C:\Users\Public\Documents\";
            GlobalClass.publicFolder += GlobalClass.nameApplication;

            if (Directory.Exists(path) == true)
            {
                GlobalClass.mainFolder = path;

                return true;
            }
            else
            {
                return false;
            }
        }

        // Инициализация языка
        public List<LangClass> InitLang()
        {
            // Expects the resource to hold a "locales" array. Each item has a "name" and a
            // "values" array of "name"/"value" pairs, and becomes one LangClass. On any exception
            // the error is logged and the list is returned as built so far, which can be empty or
            // hold only the earlier locales.
            List<LangClass> temp = new List<LangClass>();
            try
            {
                dynamic langJSON = JsonConvert.DeserializeObject(Properties.Resources.jsconfig1);
                
                foreach(dynamic item in langJSON.locales)
                {
                    List<ValuesLangClass> vals = new List<ValuesLangClass>();
                    string langName = item.name.ToString();
                    foreach (dynamic item2 in item.values)
                    {
                        string name = item2.name.ToString();
                        string val = item2.value.ToString();
                        vals.Add(new ValuesLangClass(name, val));
                    }
                    temp.Add(new LangClass(langName, vals));
                }
                // Возвращаем
                return temp;
            }
            catch (Exception exp)
            {
                // Пишем в лог
                this.WriteLog("InitLang", "Не удалось инициализировать язык. Ошибка: " + exp.Message);

                return temp;
            }
        }

        // Получение id языка
        public int GetIDLang()
        {
            int idLang;

            // Only the exact culture "ru-RU" selects index 0 (Russian). Any other culture, for
            // example "en-US" or "ru-KZ", gives 1 (English).
            string language = System.Globalization.CultureInfo.CurrentCulture.ToString();

            if (language == "ru-RU") { idLang = 0; }
            else { idLang = 1; }

            return idLang;
        }

        // Обновление интерфейса (весь текст)
        public void UpdateInterface()
        {
            // NotChaged stays true while the box receives new items and an index, so
            // CBChooseLang_SelectionChanged returns at once instead of calling back into this
            // method.
            GlobalClass.NotChaged = true;
            Items = new List<ItemModel>
            {
                new ItemModel { ImagePath = "Images/ru.png", Text = "Русский" },
                new ItemModel { ImagePath = "Images/gb.png", Text = "English" }
            };
            CBChooseLang.ItemsSource = Items.ToList();
            CBChooseLang.SelectedIndex = GlobalClass.idLang;
            GlobalClass.NotChaged = false;
            // Always resets the header to the type-choice caption, whatever page is showing.
            LabelChooseVersion.Content = mainLang.Values.Where(x => x.Name == "LabelTypeInstall").FirstOrDefault().Value;
            BNext.Content = mainLang.Values.Where(x => x.Name == "BNextText").FirstOrDefault().Value;
            BBack.Content = mainLang.Values.Where(x => x.Name == "BBackText").FirstOrDefault().Value;
            TBTechSupport.Text = mainLang.Values.Where(x => x.Name == "TechSupport").FirstOrDefault().Value;

            Version version = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;
            Title = string.Format("{0} - v{1}", mainLang.Values.Where(x => x.Name == "mainName").FirstOrDefault().Value, version);

            CBDealerVer.Content = mainLang.Values.Where(x => x.Name == "DealerVer").FirstOrDefault().Value;
            CBProizvVer.Content = mainLang.Values.Where(x => x.Name == "ProizVer").FirstOrDefault().Value;
        }

        private void CBDealerVer_Click(object sender, RoutedEventArgs e)
        {
            // The two version boxes act like radio buttons: checking one clears the other.
            // Clicking the checked one can still leave both cleared.
            if (CBProizvVer.IsChecked == true) { CBProizvVer.IsChecked = false; }
        }
        private void CBProizvVer_Click(object sender, RoutedEventArgs e)
        {
            if (CBDealerVer.IsChecked == true) { CBDealerVer.IsChecked = false; }
        }

        public void BNext_Click(object sender, RoutedEventArgs e)
        {
            // Page 1 goes to PC.SecondPage and page 2 to PC.InstallDealer, both without checking
            // typeInstall. Manufacturer page 4 (acceptance) goes to PC.InstallProizv, manufacturer
            // page 3 (login) to PC.CheckLP, dealer page 3 to InitDoneDealer, manufacturer page 6
            // to InitDoneProizv, dealer page 4 to DoneDealer and manufacturer page 7 to
            // DoneProizv. Page 4 means acceptance for one variant and finish for the other, so
            // typeInstall tells them apart.
            if (GlobalClass.numPage == 1)
            {
                PC.SecondPage();
            }
            else if (GlobalClass.numPage == 2)
            {
                PC.InstallDealer();
            }
            else if(GlobalClass.numPage == 4 && GlobalClass.typeInstall == 1)
            {
                PC.InstallProizv(sender);
            }
            else if (GlobalClass.numPage == 3 && GlobalClass.typeInstall == 1)
            {
                PC.CheckLP();
            }
            else if (GlobalClass.numPage == 3 && GlobalClass.typeInstall == 0)
            {
                this.InitDoneDealer();
            }
            else if (GlobalClass.numPage == 6 && GlobalClass.typeInstall == 1)
            {
                this.InitDoneProizv();
            }
            else if (GlobalClass.numPage == 4 && GlobalClass.typeInstall == 0)
            {
                this.DoneDealer();
            }
            else if (GlobalClass.numPage == 7 && GlobalClass.typeInstall == 1)
            {
                this.DoneProizv();
            }
        }

        private void BBack_Click(object sender, RoutedEventArgs e)
        {
            // Dealer acceptance (page 2) returns to the version choice. Manufacturer page 4
            // returns to the login page with the password cleared, so it must be typed again. Page
            // 3 of either variant returns to the version choice, and both finish pages go to
            // PC.BackToShortCut.
            if (GlobalClass.numPage == 2)
            {
                BNext.IsEnabled = true;
                InitChooseVersion();
            }
            else if (GlobalClass.numPage == 4 && GlobalClass.typeInstall == 1)
            {
                this.InitLoginProizv();
                BNext.IsEnabled = true;
                TBPass.Password = "";
            }
            else if (GlobalClass.numPage == 3)
            {
                InitChooseVersion();
            }
            else if (GlobalClass.numPage == 7)
            {
                PC.BackToShortCut();
            }
            else if (GlobalClass.numPage == 4 && GlobalClass.typeInstall == 0)
            {
                PC.BackToShortCut();
            }
        }

        // Перенос БД в BackUp
        public void TransferDatabase()
        {
            // First backs up the dealer database, then copies the older variant's DataBase.mdb
            // over it. Reversing the two steps would lose the dealer copy. Both folders are
            // searched recursively, and GetFiles throws if either folder is missing; nothing here
            // catches that.
            string pathOld = @"C:\Users\Public\Documents\NorviNo";
            string pathDealer = @"C:\Users\Public\Documents\NorviNoDealer";
            string pathBackUp = pathDealer;
            pathBackUp += "\\BackUp\\";

            Directory.CreateDirectory(pathBackUp);
            DateTime DT = DateTime.Now;

            // The BackUp folder already exists when this listing is taken, so its files are listed
            // too. Their paths have "\BackUp\" between the folder and the file name, so they fail
            // the Contains test and old backups are not copied again.
            string[] files = Directory.GetFiles(pathDealer, "*.*", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                if (file.Contains(@"NorviNoDealer\DataBase.mdb"))
                {
                    string curFile = file.Replace(".mdb", "");
                    // The backup name gets a time stamp before its extension, for example
                    // "DataBase (dd.MM.yyyy_HH-mm-ss).mdb", with a 24-hour hour.
                    curFile += " (" + DT.ToString("dd.MM.yyyy_HH-mm-ss") + ").mdb";
                    // Swapping the dealer folder prefix for the BackUp path puts the stamped copy
                    // inside BackUp. Overwrite is allowed, so a second backup within the same
                    // second replaces the first.
                    File.Copy(file, curFile.Replace(pathDealer, pathBackUp), true);
                }
            }

            files = Directory.GetFiles(pathOld, "*.*", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                if (file.Contains(@"NorviNo\DataBase.mdb"))
                {
                    // Replacing the old folder prefix with the dealer folder puts the old database
                    // at the same relative place in the dealer folder, overwriting the file there.
                    File.Copy(file, file.Replace(pathOld, pathDealer), true);
                }
            }
        }

        // Создание всех ярлыков
        public void CreateShortCutModules()
        {
            // Each SCArray entry whose Create is true and whose idShortCut is one of "1" to "5"
            // gets a desktop link to a fixed executable in GlobalClass.mainFolder; other ids are
            // ignored. The link is skipped when that executable is absent, so modules that are not
            // installed get no link. mainFolder must already be set by one of the Check*Path
            // methods.
            string path = "";
            string IWshShortcutName = "";

            foreach (SCClass sc in SCArray)
            {
                if (sc.idShortCut == "1" && sc.Create == true)
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\NorviNoBot.lnk";
                    IWshShortcutName = GlobalClass.mainFolder + "\\NorviNoBot.exe";
                    if (File.Exists(IWshShortcutName))
                    {
                        this.CreateShortCut(path, IWshShortcutName);
                    }
                }
                if (sc.idShortCut == "2" && sc.Create == true)
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\NorviNoLazer.lnk";
                    IWshShortcutName = GlobalClass.mainFolder + "\\NorviNoLaser.exe";
                    if (File.Exists(IWshShortcutName))
                    {
                        this.CreateShortCut(path, IWshShortcutName);
                    }
                }
                if (sc.idShortCut == "3" && sc.Create == true)
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\Tetris.lnk";
                    IWshShortcutName = GlobalClass.mainFolder + "\\Tetris.exe";
                    if (File.Exists(IWshShortcutName))
                    {
                        this.CreateShortCut(path, IWshShortcutName);
                    }
                }
                if (sc.idShortCut == "4" && sc.Create == true)
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\NorviNoShipmentJournal.lnk";
                    IWshShortcutName = GlobalClass.mainFolder + "\\NorviNoShipmentJournal.exe";
                    if (File.Exists(IWshShortcutName))
                    {
                        this.CreateShortCut(path, IWshShortcutName);
                    }
                }
                if (sc.idShortCut == "5" && sc.Create == true)
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\ECDBBackUpMaster.lnk";
                    IWshShortcutName = GlobalClass.mainFolder + "\\ECDBBackUpMaster.exe";
                    if (File.Exists(IWshShortcutName))
                    {
                        this.CreateShortCut(path, IWshShortcutName);
                    }
                }
            }
        }

        // Создание ярлыка
        public void CreateShortCut(string ShortcutPath, string TargetPath)
        {
            // Uses the Windows Script Host shell object: CreateShortcut returns a shortcut object
            // for the .lnk path and Save writes it to disk. Only the target is set.
            IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(ShortcutPath);
            shortcut.TargetPath = TargetPath;
            shortcut.Save();
        }

        // Хеширование
        public string GetStringHash(string str)
        {
            //Используем произвольную соль
            string salt = str + "<HASH_SALT>";

            // Appends a fixed suffix to the input and hashes its UTF-8 bytes with SHA-256, giving
            // a 32-byte digest and 64 lowercase hex characters. The same login always gives the
            // same string, which WriteLoginTemp relies on for its key.
            using (System.Security.Cryptography.SHA256 sha256 = System.Security.Cryptography.SHA256.Create())
            {
                byte[] dataSHA256 = System.Text.Encoding.UTF8.GetBytes(salt);
                byte[] digestSHA256 = sha256.ComputeHash(dataSHA256);

                return DigestToStr(digestSHA256);
            }
        }

        private string DigestToStr(byte[] digest)
        {
            // Each byte becomes exactly two lowercase hex digits through "x2", for example 10
            // gives "0a" and 255 gives "ff", so the output is twice as long as the input array.
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

            for (int i = 0; i < digest.Length; i++)
            {
                stringBuilder.Append(digest[i].ToString("x2"));
            }
            return stringBuilder.ToString();
        }

        // Записываем логин и пароль производителя
        public void WriteLoginTemp()
        {
            try
            {
                // The login is stored as typed in CurrSettings.ini under publicFolder, so
                // publicFolder must already point to the variant's folder, as CheckProizvPath sets
                // it. Any failure, including creating the folder, is only logged.
                if (!Directory.Exists(GlobalClass.publicFolder)) { Directory.CreateDirectory(GlobalClass.publicFolder); }

                INIClass iniClass = new INIClass(GlobalClass.publicFolder + @"\CurrSettings.ini");
                iniClass.Write("Login", saveLogin, "Login");
                // Пароль хранится зашифрованным, ключ - хеш логина
                iniClass.Write("Pass", EncryptClass.Encrypt(savePass, GetStringHash(saveLogin)), "Login");
            }
            catch (Exception exp)
            {
                this.WriteLog("INI", exp.Message);
            }
        }

        // Удаление ярлыков на рабочем столе
        public void SearchFilesDesktop(bool forDealer = false)
        {
            // Deletes a fixed list of old link and executable names from the current user's
            // desktop, one per step. Each step strips the previous name from the path and appends
            // the next. File.Delete does not fail for missing files, so only other errors reach
            // the catch; such an error stops the remaining deletions and is logged under "Dealer"
            // or "Proizv".
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            try
            {
                if (forDealer == false)
                {
                    // Производственная версия                
                    path += "\\NorviNo.lnk";
                    File.Delete(path);

                    path = path.Replace("\\NorviNo.lnk", "");
                    path += "\\";
                    // In the manufacturer branch the names come from GlobalClass.nameApplication;
                    // with "App" this step deletes "App.lnk" and the next one "App.exe".
                    path += GlobalClass.nameApplication;
                    path += ".lnk";
                    File.Delete(path);

                    path = path.Replace("\\" + GlobalClass.nameApplication + ".lnk", "");
                    path = path + "\\" + GlobalClass.nameApplication + ".exe";
                    File.Delete(path);

                    path = path.Replace("\\" + GlobalClass.nameApplication + ".exe", "");
                    path += "\\NorviNo.exe";
                    File.Delete(path);
                }
                else
                {
                    // Дилерская версия
                    path += "\\NorviNoDealer.lnk";
                    File.Delete(path);

                    path = path.Replace("\\NorviNoDealer.lnk", "");
                    path += "\\NorviNo Dealer.lnk";
                    File.Delete(path);

                    path = path.Replace("\\NorviNo Dealer.lnk", "");
                    path += "\\NorviNo.lnk";
                    File.Delete(path);

                    path = path.Replace("\\NorviNo.lnk", "");
                    path += "\\NorviNoDEMO.lnk";
                    File.Delete(path);

                    path = path.Replace("\\NorviNoDEMO.lnk", "");
                    path += "\\NorviNoDealer.exe";
                    File.Delete(path);

                    path = path.Replace("\\NorviNoDealer.exe", "");
                    path += "\\NorviNo.exe";
                    File.Delete(path);
                }
            }
            catch (Exception exp)
            {
                string LOG = "Ошибка при удалении файлов NorviNo на рабочем столе. Ошибка: " + exp.Message;
                if (forDealer) { WriteLog("Dealer", LOG); }
                else { WriteLog("Proizv", LOG); }
            }
        }

        // Связывание расширения файлов с приложением
        public static void AssociateExtension(string applicationExecutablePath, string extension)
        {
            // Registers the extension per user under HKCU\Software\Classes, so no administrator
            // rights are needed. For "ec", ".ec" gets the default value "ec_auto_file", and that
            // key holds the icon and open-command subkeys. CreateSubKey reuses keys that already
            // exist, and the values are overwritten.
            RegistryKey classesRootKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true);

            // Create .БРД key
            string fileExtensionKeyName = "." + extension;
            RegistryKey fileExtensionKey = classesRootKey.CreateSubKey(fileExtensionKeyName);
            fileExtensionKey.SetValue(string.Empty, extension + "_auto_file");

            // Create БРД_auto_file key
            string exeFileTypeKeyName = extension + "_auto_file";
            RegistryKey exeFileTypeKey = classesRootKey.CreateSubKey(exeFileTypeKeyName);

            // Create sheel/DefaultIcon key and set file icon value
            RegistryKey fileIconExtensionKey = exeFileTypeKey.CreateSubKey("DefaultIcon");
            fileIconExtensionKey.SetValue(string.Empty, applicationExecutablePath + ",0");

            // Create Shell/Open key
            RegistryKey openCommandKey = exeFileTypeKey.CreateSubKey("Shell");
            openCommandKey.SetValue(string.Empty, "Open");

            // Create Shell/Open/Command key: the application opens the file
            RegistryKey commandKey = openCommandKey.CreateSubKey(@"Open\Command");
            // Quoting both the executable path and %1 keeps paths with spaces as one argument; the
            // shell replaces %1 with the path of the file being opened.
            commandKey.SetValue(string.Empty, "\"" + applicationExecutablePath + "\" \"%1\"");
        }

        // Запуск обновления
        public void StartUpdate(string path)
        {
            Process myProc = new Process();
            // The path must end with a backslash because "Update.exe" is appended directly.
            myProc.StartInfo.FileName = path + "Update.exe";
            myProc.EnableRaisingEvents = true;
            myProc.Start();
            // Blocks the calling thread until the updater exits, so the finish routine goes on
            // only after the update. Start throws if the file is missing; the callers catch and
            // log that.
            myProc.WaitForExit();
        }

        // Удаление архива
        public void DeleteArchive()
        {
            // The archive is expected in the application base directory under fullnamearchive; a
            // missing file raises no error from File.Delete.
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + fullnamearchive);
        }

        // Завершение установки
        public void DoneDealer()
        {
            // Удаляем ярлыки
            this.SearchFilesDesktop(true);
            // Old desktop items were removed just before this because the dealer .lnk name is also
            // in that deletion list, so the fresh link is created only afterwards. Association and
            // updater errors are only logged so the finish goes on, but link creation,
            // DeleteArchive and the log write have no catch here.
            try
            {
                AssociateExtension(@"C:\Program Files (x86)\NorviNoDealer\NorviNo.exe", "ec");
            }
            catch (Exception exp)
            {
                WriteLog("Dealer", "Ошибка при ассоциации файлов. Ошибка: " + exp.Message);
            }

            try
            {
                StartUpdate(@"C:\Program Files (x86)\NorviNoDealer\");
            }
            catch(Exception exp)
            {
                WriteLog("Dealer", "Ошибка при запуске Update.exe. Exception: " + exp.Message);
            }

            // Создаем ярлык приложения
            CreateShortCut(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\NorviNoDealer.lnk",
                            @"C:\Program Files (x86)\NorviNoDealer\NorviNo.exe");

            // Создаем ярлык модуля
            this.CreateShortCutModules();

            // The archive is removed and the log written before Environment.Exit, which ends the
            // process at once, so this is the last chance to write the log.
            DeleteArchive();

            WriteLogAfterClose();

            Environment.Exit(0);
        }

        // Завершение установки
        public void DoneProizv()
        {
            // Записываем настройки
            this.WriteUserSettings();

            // Удаляем ярлыки
            this.SearchFilesDesktop(false);

            // Settings are written first, which needs fullnamearchive and publicFolder to be set
            // already. The desktop cleanup just before this deletes "<nameApplication>.lnk", which
            // is created again further down, so the order matters.
            try
            {
                // With nameApplication "App" the target is "C:\Program Files (x86)\App\App.exe".
                AssociateExtension(@"C:\Program Files (x86)\" + GlobalClass.nameApplication + @"\" + GlobalClass.nameApplication + ".exe", "ec");
            }
            catch (Exception exp)
            {
                WriteLog("Proizv", "Ошибка при ассоциации файлов. Ошибка: " + exp.Message);
            }

            try
            {
                StartUpdate(@"C:\Program Files (x86)\" + GlobalClass.nameApplication + @"\");
            }
            catch (Exception exp)
            {
                WriteLog("Proizv", "Ошибка при запуске Update.exe. Exception: " + exp.Message);
            }

            // Создаем ярлык приложения
            CreateShortCut(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + GlobalClass.nameApplication + ".lnk",
                @"C:\Program Files (x86)\" + GlobalClass.nameApplication + "\\" + GlobalClass.nameApplication + ".exe");
            // Создаем ярлык модуля
            this.CreateShortCutModules();

            // As in DoneDealer, the archive is removed and the log written before Exit ends the
            // process.
            DeleteArchive();

            WriteLogAfterClose();

            Environment.Exit(0);
        }
        #endregion

        #region Window Func

        /// <summary>
        /// Confirming exit on a dealer page 4 or a manufacturer page 7 runs the finish routine.
        /// That routine ends the process with Environment.Exit, so the rest of the normal close
        /// does not happen. Answering No cancels the close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The question and caption come from the "Exit" and "mainName" keys. On pages other
            // than the two finish pages, Yes lets the normal close go on, after which
            // Window_Closed writes the log.
            if (MessageBox.Show(mainLang.Values.Where(x => x.Name == "Exit").FirstOrDefault().Value,
                mainLang.Values.Where(x => x.Name == "mainName").FirstOrDefault().Value,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (GlobalClass.numPage == 4 && GlobalClass.typeInstall == 0)
                {
                    this.DoneDealer();
                }
                else if (GlobalClass.numPage == 7 && GlobalClass.typeInstall == 1)
                {
                    this.DoneProizv();
                }
            }
            else
            {
                e.Cancel = true;
                return;
            }
        }

        // Прибиваем все процессы (дилер)
        public void KillProcessDealer()
        {
            // ProcessName carries no ".exe" and must match exactly. Every process with either name
            // is killed, the dealer name first.
            foreach (var p in Process.GetProcesses().Where(pr => pr.ProcessName == "NorviNoDealer"))
            {
                p.Kill();
            }
            foreach (var p in Process.GetProcesses().Where(pr => pr.ProcessName == "NorviNo"))
            {
                p.Kill();
            }
        }

        // Прибиваем все процессы (производитель)
        public void KillProcessProizv()
        {
            // Only the base application name is matched here.
            foreach (var p in Process.GetProcesses().Where(pr => pr.ProcessName == "NorviNo"))
            {
                p.Kill();
            }
        }

        // Открываем ссылку по клику
        private void TBTechSupport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var psi = new ProcessStartInfo();
            psi.FileName = "https://support.example/contacts";
            // With UseShellExecute the shell opens the address in the default browser rather than
            // trying to run it as a program.
            psi.UseShellExecute = true;
            Process.Start(psi);
        }

        // Записываем пользовательские настройки
        public void WriteUserSettings()
        {
            // fullnamearchive is used before the try block, so it must be set when this runs. The
            // ".zip" is cut off, for example "build42.zip" gives "build42", and that is stored as
            // HashFileUpdate. Folder creation and this step throw outside the try.
            if (!Directory.Exists(GlobalClass.publicFolder)) { Directory.CreateDirectory(GlobalClass.publicFolder); }

            GlobalClass.nameArchive = fullnamearchive.Replace(".zip", "");

            // Записываем данные файла
            try
            {
                INIClass iniClass = new INIClass(GlobalClass.publicFolder + @"\CurrSettings.ini");
                // Хеш файла
                if (!iniClass.KeyExists("HashFileUpdate", "AutoUpdate"))
                {
                    iniClass.Write("HashFileUpdate", GlobalClass.nameArchive, "AutoUpdate");
                }
                else
                {
                    // Читаем
                    iniClass.ReadString("HashFileUpdate", "AutoUpdate", 255, "");
                    // Записываем
                    iniClass.Write("HashFileUpdate", GlobalClass.nameArchive, "AutoUpdate");

                }

                // Дату последнего обновления
                if (!iniClass.KeyExists("LastUpdateDate", "AutoUpdate"))
                {
                    // The time is stored in the current culture's default date-time format.
                    iniClass.Write("LastUpdateDate", DateTime.Now.ToString(), "AutoUpdate");
                }
                else
                {
                    // Читаем
                    iniClass.ReadString("LastUpdateDate", "AutoUpdate", 255, "");
                    // Записываем
                    iniClass.Write("LastUpdateDate", DateTime.Now.ToString(), "AutoUpdate");
                }
            }
            catch (Exception exp)
            {
                this.WriteLog("INI", exp.Message);
            }

        }


        // Обратка выбранного модуля
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Each module check box has its SCClass row as DataContext through the item template.
            // Its IsChecked is copied into Create, which CreateShortCutModules reads later.
            var checkbox = (CheckBox)sender;
            SCClass scClass = (SCClass)checkbox.DataContext;
            scClass.Create = checkbox.IsChecked;
        }
        #endregion

        #region Events
        private void CBChooseLang_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Returns early while UpdateInterface is refilling the box.
            if (GlobalClass.NotChaged) { return; }
            // The selected index picks the locale directly. Only the texts set in UpdateInterface
            // change now; labels that an Init* method set for the current page keep the old
            // language until that page is shown again.
            GlobalClass.idLang = CBChooseLang.SelectedIndex;
            mainLang = langs[GlobalClass.idLang];
            UpdateInterface();
        }

        private void CBAcceptLic_Click(object sender, RoutedEventArgs e)
        {
            // Next stays enabled exactly while the license box is ticked.
            BNext.IsEnabled = CBAcceptLic.IsChecked.Value;
        }

        private void TBLinkLic_Click(object sender, RoutedEventArgs e)
        {
            // Nothing opens when the startup connection failed (sql is null) or when no license
            // link was received.
            if (sql?.LinkLic != null) { System.Diagnostics.Process.Start(sql.LinkLic); }
        }

        private void IProizvAd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // advertisement exists only after an install page has been shown; before that these
            // handlers do nothing.
            if (advertisement != null) { advertisement.OpenURL(); }
        }

        private void BPrevAdProizv_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (advertisement != null) { advertisement.PrevImage(); }
        }

        private void BNextAdProizv_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (advertisement != null) { advertisement.NextImage(); }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // On a normal close, writes the entries still held in memory, for example when the
            // user quits before finishing.
            WriteLogAfterClose();
        }
        #endregion
    }
}
