/*
 * Installs the dealer build from a zip archive into C:\Program Files (x86)\NorviNoDealer. The
 * archive is either one already next to the executable or one downloaded from a URL, and
 * CheckAndStartInstall picks which. Both paths record the archive name and full path on the
 * window, and ExtractToArchive later opens w.archivePath, so that field must be set before
 * StartExtract runs. Extraction runs on a BackgroundWorker whose progress handler updates the
 * window's progress bar, percent text and status label. On success the completion handler moves on
 * to shortcut creation, and errors go to w.WriteLog under the "Dealer" tag.
 */
using RenneRo.Lang;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;

namespace RenneRo.Install
{
    /// <summary>
    /// 
    /// Класс для установки у дилера
    /// 
    /// </summary>
    public class InstallDealerClass
    {
        /// <summary>
        /// Window whose controls, language table and shared fields every method here reads or
        /// writes; it is set once by the constructor.
        /// </summary>
        private MainWindow w;
        public InstallDealerClass(MainWindow _w)
        {
            w = _w;
        }

        /// <summary>
        /// Начало установки
        /// </summary>
        /// <param name="str">Ссылка с сервера на файл .zip</param>
        public void CheckAndStartInstall(string str)
        {
            // A local archive takes precedence over the server: when it exists the URL is ignored
            // and extraction starts at once.
            if (CheckLocalArchive() == true)
            {
                StartExtract();
            }
            else
            {
                DownloadFileFromServer(str);
            }
        }

        /// <summary>
        /// Проверка на наличие локального архива
        /// </summary>
        /// <returns>True/False</returns>
        public bool CheckLocalArchive()
        {
            string archName = AppDomain.CurrentDomain.BaseDirectory + "InstallNorviNoDealer.zip";

            bool file = File.Exists(archName);

            if (file == false)
            {
                return false;
            }
            else
            {
                // The window fields are set only when the file exists; on a miss they are left as
                // they were for DownloadFileFromServer to fill.
                w.fullnamearchive = "InstallNorviNoDealer.zip";
                w.archivePath = archName;
                return true;
            }
        }

        /// <summary>
        /// Скачивание файла с сервера
        /// </summary>
        /// <param name="str">Ссылка для файла</param>
        public void DownloadFileFromServer(string str)
        {
            try
            {
                string[] tmps = str.Split('/');
                // For "a/b/Setup.zip" the split gives "Setup.zip" as the last element; that name
                // becomes both the status text and the local file name.
                string fullnamearchive = tmps[tmps.Length - 1];

                w.fullnamearchive = fullnamearchive;

                // If the "DownloadArchive" key is absent, FirstOrDefault yields null and the
                // .Value access throws; the catch below logs it and no download starts.
                w.LLastFileDealer.Text = w.mainLang.Values.Where(x => x.Name == "DownloadArchive").FirstOrDefault().Value + fullnamearchive + "..";

                WebClient myWebClient = new WebClient();

                Uri myStringWebResource = new Uri($"{str}");

                // The file is saved in the application folder under its server name, so
                // CheckLocalArchive finds it on a later run only if that name is
                // InstallNorviNoDealer.zip.
                string pathArchive = AppDomain.CurrentDomain.BaseDirectory + fullnamearchive;

                w.archivePath = pathArchive;

                myWebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                myWebClient.DownloadFileAsync(myStringWebResource, pathArchive);
                myWebClient.DownloadFileCompleted += (sender, args) =>
                {
                    // Extraction starts only after a download without error; a failed download is
                    // logged and nothing further happens.
                    if (args.Error != null)
                    {
                        w.WriteLog("Dealer", "Ошибка при скачивании архива. Ошибка: " + args.Error.Message);
                    }
                    else
                    {
                        StartExtract();
                    }
                };
            }
            catch (Exception ex)
            {
                w.WriteLog("Dealer", "Ошибка при скачивании архива. Ошибка: " + ex.Message);
            }
        }

        /// <summary>
        /// Запуск распаковки архива
        /// </summary>
        public void StartExtract()
        {
            // создание папки установки
            string setupdirectory = "C:\\Program Files (x86)\\NorviNoDealer";
            
            // The folder is created here only when GlobalClass.firstInstallDealer is false, and
            // PagesClass.InstallDealer sets that flag before this runs. ExtractToArchive also
            // creates missing parent folders itself.
            if (GlobalClass.firstInstallDealer == false)
            {
                Directory.CreateDirectory(setupdirectory);
            }

            w.LLastFileDealer.Text = w.mainLang.Values.Where(x => x.Name == "ExtractArchive").FirstOrDefault().Value;

            BackgroundWorker worker = new BackgroundWorker()
            {
                WorkerReportsProgress = true
            };
            worker.DoWork += worker_DoWork;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.RunWorkerCompleted += worker_Completed;
            // RunWorkerAsync returns at once; ProgressChanged and RunWorkerCompleted are raised
            // later through the synchronization context captured at this call.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Worker для добавления прогресса и процентов
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            ExtractToArchive(sender);
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The percent text is read back from the bar, so a report of 40 shows "40%".
            // fileNameArchive was written by the worker just before it reported.
            w.PBProcessDealer.Value = e.ProgressPercentage;     
            string percent = w.PBProcessDealer.Value.ToString();
            percent += "%";
            w.TBPercentDealer.Text = percent;

            w.LLastFileDealer.Text = w.mainLang.Values.Where(x => x.Name == "Extract").FirstOrDefault().Value + w.fileNameArchive + "..";
        }

        /// <summary>
        /// Завершение Worker'а при завершении процесса
        /// </summary>
        private void worker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // Runs only when ExtractToArchive finished without throwing; because it rethrows
                // after logging, a failed extraction stops here and no shortcuts are created.
                w.PC.CreateShortCuts(false);
            }
         }

        /// <summary>
        /// Отображение процентов скачивания архива
        /// </summary>
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                // Each control is set only when its value changes, and any exception while
                // updating is swallowed.
                if (w.PBProcessDealer.Value != e.ProgressPercentage)
                {
                    w.PBProcessDealer.Value = e.ProgressPercentage;
                }

                if (w.TBPercentDealer.Text != e.ProgressPercentage.ToString() + "%")
                {
                    w.TBPercentDealer.Text = e.ProgressPercentage.ToString() + "%";
                }
            }
            catch { }
        }

        /// <summary>
        /// Распаковка архива
        /// </summary>
        /// <param name="sender">Для обращения к Worker'у</param>
        public void ExtractToArchive(object sender)
        {
            try
            {
                string dealerDir = "C:\\Program Files (x86)\\NorviNoDealer";
                string dealerDirFull = Path.GetFullPath(dealerDir).TrimEnd('\\');
                string dealerDirPrefix = dealerDirFull + "\\";
                
                //Открытие архива
                int i = 0;
                ZipArchive archive = ZipFile.OpenRead(w.archivePath);
                double sizeFile = 0;
                // Entries per one percent: with 250 entries sizeFile is 2.5, so entry index 100
                // reports 100 / 2.5 = 40%.
                sizeFile = (archive.Entries.Count / 100d);
                //Построчное чтение из архива с записью в локальный файл
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string entryPath = entry.FullName.Replace('/', '\\');

                    // A rooted entry is rebased onto the install folder by keeping the text after
                    // the first "NorviNoDealer". For example, "C:/Program Files
                    // (x86)/NorviNoDealer/bin/a.exe" becomes "bin\a.exe".
                    if (entryPath.StartsWith("C:\\") || entryPath.StartsWith("\\"))
                    {
                        int index = entryPath.IndexOf("NorviNoDealer", StringComparison.OrdinalIgnoreCase);
                        if (index >= 0)
                        {
                            entryPath = entryPath.Substring(index + "NorviNoDealer".Length);
                            if (entryPath.StartsWith("\\"))
                                entryPath = entryPath.Substring(1);
                        }
                    }

                    // A rooted entry that still lacks the folder name stays rooted, so
                    // Path.Combine returns it unchanged. GetFullPath also resolves ".." segments,
                    // which lets the check below skip anything landing outside the folder.
                    string fullPath = Path.GetFullPath(Path.Combine(dealerDir, entryPath));
                    // The second test covers an entry that resolves to the install folder itself,
                    // such as "NorviNoDealer/" rebased to an empty path.
                    bool insideDealerDir = fullPath.StartsWith(dealerDirPrefix, StringComparison.OrdinalIgnoreCase)
                                           || string.Equals(fullPath.TrimEnd('\\'), dealerDirFull, StringComparison.OrdinalIgnoreCase);

                    if (!insideDealerDir)
                    {
                        w.WriteLog("Dealer", "Файл \"" + entry.FullName + "\" находится вне папки установки и пропущен.");
                    }
                    else if (string.IsNullOrEmpty(entry.Name) || entryPath.EndsWith("\\"))
                    {
                        Directory.CreateDirectory(fullPath);
                    }
                    else
                    {
                        string folder = Path.GetDirectoryName(fullPath);
                        
                        if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }

                        try
                        {
                            // Existing files are replaced; a failure on one file is logged and the
                            // loop goes on to the next entry.
                            entry.ExtractToFile(fullPath, overwrite: true);
                        }
                        catch (Exception ex)
                        {
                            w.WriteLog("Dealer", "Ошибка при распаковке файла \"" + fullPath + "\". Ошибка: " + ex.Message);
                        }
                    }

                    // Uses i before it is incremented, so with 250 entries the last report is 249
                    // / 2.5 = 99.6, cast to 99.
                    double percent = (i / sizeFile);
                    // Each entry adds a 150 ms pause, so 250 entries add about 37.5 seconds.
                    System.Threading.Thread.Sleep(150); 
                    w.fileNameArchive = entry.Name;

                    (sender as BackgroundWorker).ReportProgress((int)percent);
                    i++;
                }
                archive.Dispose();
            }
            catch (Exception ex)
            {
                w.WriteLog("Dealer", "Ошибка при распаковке архива. Ошибка: " + ex.Message);
                // Rethrowing makes e.Error non-null in worker_Completed, which skips shortcut
                // creation.
                throw;
            }
        }
    }
}
