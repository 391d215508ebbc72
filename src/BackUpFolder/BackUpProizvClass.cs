/*
 * Backs up the production program, whose folder under Program Files (x86) is named by
 * GlobalClass.nameApplication, into a new timestamped folder under the public folder's BackUp
 * directory on a BackgroundWorker. Progress percentages go to the main window's production bar and
 * label. The work runs in three passes: recreate the directory tree, copy every file with
 * overwrite, then copy four settings and database files found under the public folder while
 * keeping their relative paths. The completion handler then passes the main window's
 * sql.PathFileNewVersion to the production installer.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace RenneRo.BackUpFolder
{
    /// <summary>
    /// Класс бэкапа производства
    /// </summary>
    public class BackUpProizvClass
    {
        /// <summary>
        /// Объект главного окна
        /// </summary>
        MainWindow w;
        /// <summary>
        /// Конструктор объекта бэкапа
        /// </summary>
        /// <param name="_w">Главное окно</param>
        public BackUpProizvClass(MainWindow _w)
        {
            w = _w;
        }

        /// <summary>
        /// Метод, делающий бэкап файлов производства
        /// </summary>
        public void BackUpProizv(Object sender)
        {

            // Создание и запуск фонового потока
            BackgroundWorker worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,

            };
            worker.DoWork += BackUpProizv_DoWork;
            worker.ProgressChanged += BackUpProizv_ProgressChanged;
            worker.RunWorkerCompleted += BackUpProizv_Completed;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Метод, срабатывающий, когда закончился бэкап файлов производства
        /// </summary>
        /// <param name="sender">Фоновый поток, выполняющий задачу</param>
        /// <param name="e">Аргументы события</param>
        private void BackUpProizv_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork ends whether or not it threw, because e.Error is not checked; the
            // installer then uses the local archive or downloads from this path.
            w.installProizv.CheckAndStartInstall(w.sql.PathFileNewVersion);
        }
      
        /// <summary>
        /// Метод, срабатывающий при обновлении кол-ва скопированных файлов производства
        /// </summary>
        /// <param name="sender">Фоновый поток, выполняющий задачу</param>
        /// <param name="e">Аргументы события</param>
        private void BackUpProizv_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Raised on the thread that started the worker, so the controls can be set directly.
            w.PBProcessProizv.Value = e.ProgressPercentage;
            string TEmpo = w.PBProcessProizv.Value.ToString();
            TEmpo += "%";
            w.TBPercentProizv.Text = TEmpo;
        }
       
        /// <summary>
        /// Метод, выполняющий бэкап файлов производства
        /// </summary>
        /// <param name="sender">Фоновый поток, выполняющий задачу</param>
        /// <param name="e">Аргументы события</param>
        private void BackUpProizv_DoWork(System.Object sender, DoWorkEventArgs e)
        {
            string sourceDirectory = @"C:\Program Files (x86)\";
            // The source folder name comes from GlobalClass.nameApplication, the same folder the
            // installer later extracts into.
            sourceDirectory += GlobalClass.nameApplication;
            string destDirectory = GlobalClass.publicFolder;
            DateTime Data = DateTime.Now;
            string destTempoDirectory = GlobalClass.publicFolder;
            destTempoDirectory += @"\BackUp\";
            Directory.CreateDirectory(destTempoDirectory);
            // The timestamp goes down to the second: runs within the same second reuse one folder,
            // and File.Copy's overwrite flag replaces the earlier files.
            destTempoDirectory += Data.ToString("dd.MM.yyyy_HH-mm-ss");
            Directory.CreateDirectory(destTempoDirectory);

            double I = 0;
            I = Directory.GetFiles(sourceDirectory, "*.*", SearchOption.AllDirectories).Length / 100d;
            int i = 0;
            double currentProgress = 0;
            foreach (string dirPath in Directory.GetDirectories(sourceDirectory, "*",
                SearchOption.AllDirectories))
            {
                // Replacing the source prefix maps each path into the backup folder, so empty
                // folders are recreated too.
                Directory.CreateDirectory(dirPath.Replace(sourceDirectory, destTempoDirectory));
                currentProgress = i / I;

                (sender as BackgroundWorker).ReportProgress((int)currentProgress);
                i++;
            }
            i = 0;
            foreach (string newPath in Directory.GetFiles(sourceDirectory, "*.*",
                SearchOption.AllDirectories))
            {
                File.Copy(newPath, newPath.Replace(sourceDirectory, destTempoDirectory), true);
                currentProgress = i / I;

                (sender as BackgroundWorker).ReportProgress((int)currentProgress);
                i++;
            }
            I = Directory.GetFiles(destDirectory, "*.*", SearchOption.AllDirectories).Length / 100d;
            i = 0;
            currentProgress = 0;
            foreach (string newPath in Directory.GetFiles(destDirectory, "*.*",
                SearchOption.AllDirectories))
            {
                if (newPath.Contains(@"NorviNo\SettingsPath._ec") || newPath.Contains(@"NorviNo\CurrSettings.ini") || newPath.Contains(@"NorviNo\Settings.ini") || newPath.Contains(@"NorviNo\DataBase.mdb"))
                {
                    // The parent folder is created first, since these relative paths were not
                    // recreated by the earlier passes.
                    Directory.CreateDirectory(Path.GetDirectoryName(newPath.Replace(destDirectory, destTempoDirectory)));
                    File.Copy(newPath, newPath.Replace(destDirectory, destTempoDirectory), true);
                    currentProgress = i / I;

                    (sender as BackgroundWorker).ReportProgress((int)currentProgress);
                    i++;
                }
            }
        }
    }
}
