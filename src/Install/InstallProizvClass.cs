/*
 * Installs the production program from a zip archive into Program Files (x86), under the folder
 * named by GlobalClass.nameApplication. CheckAndStartInstall prefers an archive with a fixed name
 * next to the running executable, and otherwise downloads the given URL into that directory.
 * Either way the archive's name and path are stored on the main window, and extraction reads them
 * from there, so they must be set before StartExtract runs. Extraction runs on a BackgroundWorker,
 * maps each entry into the install folder, skips entries that resolve outside it, and reports
 * progress with the current entry name. Afterwards the banner timer stops, and shortcuts are
 * created only if extraction succeeded.
 */
using RenneRo.Lang;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;

namespace RenneRo.Install
{
    public class InstallProizvClass
    {
        MainWindow w;
        public InstallProizvClass(MainWindow _w)
        {
            w = _w;
        }
        public void CheckAndStartInstall(string str)
        {

                if (CheckLocalArchive())
                {
                    StartExtract();
                }
                else
                {
                     DownloadFileFromServerProizv(str);
                }



        }

        public bool CheckLocalArchive()
        {
            // BaseDirectory ends with a separator, so plain concatenation yields a path in the
            // executable's folder.
            string archivePath = AppDomain.CurrentDomain.BaseDirectory + "InstallNorviNoProizv" + ".zip";
            if (File.Exists(archivePath))
            {
                w.fullnamearchive = "InstallNorviNoProizv" + ".zip";
                w.archivePath = archivePath;
                return true;
            }
            return false;
        }

        public void DownloadFileFromServerProizv(string str)
        {
            try
            {
                // The file name is the text after the last '/': a URL ending in /files/setup.zip
                // gives setup.zip, and a URL without any '/' is used whole.
                string[] words = str.Split('/');
                string FullName = words[words.Length - 1];
                w.fullnamearchive = FullName;

                w.LLastFile.Text = w.mainLang.Values.Where(x => x.Name == "DownloadArchive").FirstOrDefault().Value + FullName + "..";

                WebClient client = new WebClient();
                Uri uri = new Uri(string.Format("{0}", str));

                string archivePath = AppDomain.CurrentDomain.BaseDirectory + FullName;
                w.archivePath = archivePath;

                client.DownloadProgressChanged += client_DownloadProgressChangedProizv;

                client.DownloadFileAsync(uri, archivePath);

                // The download runs asynchronously. Extraction is started from this completion
                // handler only when args.Error is null; otherwise the error is written to the log.
                client.DownloadFileCompleted += (sender, args) =>
                {
                    if (args.Error != null)
                    {
                        w.WriteLog("Proizv", "Ошибка при скачивании файла. Ошибка: " + args.Error.Message);
                    }
                    else
                    {

                     StartExtract();
                    }

                };

            }
            catch (Exception ex)
            {
                // Catches only failures raised before the download starts, such as a bad URI or a
                // missing language key; download errors arrive through the completion handler.
                w.WriteLog("Proizv", "Ошибка при скачивании файла. Ошибка: " + ex.Message);
            }

        }

        public void StartExtract()
        {
            string tempPath = @"C:\Program Files (x86)\";
            tempPath += GlobalClass.nameApplication;
            // The install folder is created here only when GlobalClass.firstInstallProizv is
            // false; extraction also creates folders as it goes.
            if (!GlobalClass.firstInstallProizv)
            {
                Directory.CreateDirectory(tempPath);
            }
            w.LLastFile.Text = w.mainLang.Values.Where(x => x.Name == "ExtractArchive").FirstOrDefault().Value;
            // Создание и запуск фонового потока
            BackgroundWorker worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,

            };
            worker.DoWork += workerProizv_DoWork;
            worker.ProgressChanged += workerProizv_ProgressChanged;
            worker.RunWorkerCompleted += workerProizv_Completed;
            worker.RunWorkerAsync();
        }

        void client_DownloadProgressChangedProizv(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                // Controls are written only when the percentage or its text actually changes, and
                // any exception here is swallowed.
                if (w.PBProcessProizv.Value != e.ProgressPercentage)
                {
                    w.PBProcessProizv.Value = e.ProgressPercentage;
                }

                if (w.TBPercentProizv.Text != e.ProgressPercentage.ToString() + "%")
                {
                    w.TBPercentProizv.Text = e.ProgressPercentage.ToString() + "%";

                }
            }
            catch
            {

            }
        }

        private void workerProizv_Completed(object sender, RunWorkerCompletedEventArgs e)
        {

            // The banner timer is stopped whether or not extraction succeeded; shortcuts follow
            // only when no exception escaped DoWork.
            w.advertisement.StopTimer();
            if (e.Error == null)
            {
                w.PC.CreateShortCuts(true);
            }
        }

        private void workerProizv_DoWork(System.Object sender, DoWorkEventArgs e)
        {
            // Exceptions rethrown by the extraction end up in e.Error of the completion handler.
            ExtractToArchiveProizv(sender);
        }

        private void workerProizv_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            w.PBProcessProizv.Value = e.ProgressPercentage;
            string TEmpo = w.PBProcessProizv.Value.ToString();
            TEmpo += "%";
            w.TBPercentProizv.Text = TEmpo;
            // fileNameArchive is written by the worker just before it reports, so the label shows
            // the entry that was just processed.
            w.LLastFile.Text = w.mainLang.Values.Where(x => x.Name == "Extract").FirstOrDefault().Value + w.fileNameArchive + "..";
        }

        public void ExtractToArchiveProizv(System.Object sender)
        {
            try
            {
                string tempPath = @"C:\Program Files (x86)\";

                tempPath += GlobalClass.nameApplication;

                int i = 0;
                // The archive path comes from CheckLocalArchive or from the download step.
                ZipArchive zipArchive = ZipFile.OpenRead(w.archivePath);
                double I = 0;

                I = zipArchive.Entries.Count / 100d;

                foreach (ZipArchiveEntry entry in zipArchive.Entries)
                {
                    // Zip entries use '/', so the separators are converted first. Absolute entry
                    // paths are then cut back to the part after the application name: C:\Program
                    // Files (x86)\App\bin\a.dll becomes bin\a.dll. A rooted path without the name
                    // stays rooted, Path.Combine returns it unchanged, and the folder check below
                    // skips it.
                    string path = entry.FullName.Replace('/', '\\');

                    // Если путь абсолютный (начинается с C:\ или \), то превращаем в относительный
                    if (path.StartsWith(@"C:\") || path.StartsWith(@"\"))
                    {
                        int appNameIndex = path.IndexOf(GlobalClass.nameApplication, StringComparison.OrdinalIgnoreCase);
                        if (appNameIndex >= 0)
                        {
                            path = path.Substring(appNameIndex + GlobalClass.nameApplication.Length);
                            if (path.StartsWith(@"\"))
                                path = path.Substring(1);
                        }
                    }

                    string fullPath = Path.Combine(tempPath, path);

                    // Skipped entries still advance i but report no progress.
                    if (!IsInsideFolder(tempPath, fullPath))
                    {
                        w.WriteLog("Proizv", $"Файл \"{entry.FullName}\" находится вне папки установки и пропущен.");
                        i++;
                        continue;
                    }

                    // An empty Name marks a directory entry in the zip.
                    if (entry.Name == "" || path.EndsWith(@"\"))
                    {
                        Directory.CreateDirectory(fullPath);
                    }
                    else
                    {
                        string directory = Path.GetDirectoryName(fullPath);
                        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }

                        try
                        {
                            // Existing files are overwritten; a failure on one entry is logged and
                            // extraction continues with the next.
                            entry.ExtractToFile(fullPath, true);
                        }
                        catch (Exception ex)
                        {
                            w.WriteLog("Proizv", $"Ошибка при распаковке файла \"{fullPath}\". Ошибка: {ex.Message}");
                        }
                    }

                    double currentProgress = i / I;
                    // Pauses 100 ms per entry, so 50 entries take at least 5 seconds.
                    Thread.Sleep(100);
                    w.fileNameArchive = entry.Name;
                    (sender as BackgroundWorker).ReportProgress((int)currentProgress);
                    i++;
                }

                zipArchive.Dispose();
            }
            catch (Exception ex)
            {
                w.WriteLog("Proizv", "Ошибка при распаковке архива. Ошибка: " + ex.Message);
                // Rethrowing lets the worker record the error, so the completion handler skips
                // shortcut creation.
                throw;
            }
        }

        private static bool IsInsideFolder(string basePath, string fullPath)
        {
            // Both paths go through GetFullPath, which resolves .. segments. The root gets a
            // trailing separator so a sibling such as App2 does not pass as inside App, while the
            // second clause accepts the root folder itself.
            string root = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(fullPath);
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                || string.Equals(target.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, root, StringComparison.OrdinalIgnoreCase);
        }

    }
}
