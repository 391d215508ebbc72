/*
 * Copies the installed dealer program folder under Program Files (x86) into a new timestamped
 * folder under the public folder's BackUp directory, working on a BackgroundWorker. Progress
 * percentages go to the main window's dealer bar and label. The copy runs in three passes:
 * recreate the directory tree, copy every file with overwrite, then copy only four settings and
 * database files found under the public folder, keeping their relative paths. When the worker
 * ends, the completion handler hands the main window's dealer URL to its installer, so the install
 * step follows the backup.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace RenneRo.BackUpFolder
{
    /// <summary>
    /// Класс бэкапа дилера
    /// </summary>
    public class BackUpDealerClass
    {
        /// <summary>
        /// Объект главного окна
        /// </summary>
        MainWindow w;
        /// <summary>
        /// Конструктор объекта бэкапа
        /// </summary>
        /// <param name="_w">Главное окно</param>
        public BackUpDealerClass(MainWindow _w)
        {
            w = _w;
        }

        /// <summary>
        /// Метод, делающий бэкап файлов дилера
        /// </summary>
        public void BackUpDealer()
        {

            // Создание и запуск фонового потока
            BackgroundWorker worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,

            };
            worker.DoWork += BackUpDealer_DoWork;
            worker.ProgressChanged += BackUpDealer_ProgressChanged;
            worker.RunWorkerCompleted += BackUpDealer_Completed;
            // Returns at once. DoWork runs on a pool thread, while the progress and completion
            // handlers are raised on the thread that called this, which lets them touch window
            // controls.
            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Метод, срабатывающий, когда закончился бэкап файлов дилера
        /// </summary>
        /// <param name="sender">Фоновый поток, выполняющий задачу</param>
        /// <param name="e">Аргументы события</param>
        private void BackUpDealer_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is not examined, so the install starts whether the copy finished or threw.
            w.installDealer.CheckAndStartInstall(w.urlDealer);
        }

        /// <summary>
        /// Метод, срабатывающий при обновлении кол-ва скопированных файлов дилера
        /// </summary>
        /// <param name="sender">Фоновый поток, выполняющий задачу</param>
        /// <param name="e">Аргументы события</param>
        private void BackUpDealer_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Shows the value read back from the bar, e.g. 40 gives "40%".
            w.PBProcessDealer.Value = e.ProgressPercentage;
            string TEmpo = w.PBProcessDealer.Value.ToString();
            TEmpo += "%";
            w.TBPercentDealer.Text = TEmpo;
        }
        /// <summary>
        /// Метод, выполняющий бэкап файлов дилера
        /// </summary>
        /// <param name="sender">Фоновый поток, выполняющий задачу</param>
        /// <param name="e">Аргументы события</param>
        private void BackUpDealer_DoWork(System.Object sender, DoWorkEventArgs e)
        {
            string sourceDirectory = @"C:\Program Files (x86)\NorviNoDealer";
            string destDirectory = GlobalClass.publicFolder;
            DateTime Data = DateTime.Now;
            string destTempoDirectory = GlobalClass.publicFolder;
            destTempoDirectory += @"\BackUp\";
            Directory.CreateDirectory(destTempoDirectory);
            // One folder is made per run, named day.month.year_hour-minute-second. Two runs in the
            // same second share a folder, and the overwrite flag on File.Copy lets the later one
            // replace files.
            destTempoDirectory += Data.ToString("dd.MM.yyyy_HH-mm-ss");
            Directory.CreateDirectory(destTempoDirectory);

            double I = 0;
            I = Directory.GetFiles(sourceDirectory, "*.*", SearchOption.AllDirectories).Length / 100d;
            int i = 0;
            double currentProgress = 0;
            // Directory pass: replacing the source prefix with the backup folder recreates the
            // tree, including empty folders. Progress here divides the directory index by the
            // file-based I.
            foreach (string dirPath in Directory.GetDirectories(sourceDirectory, "*",
                SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dirPath.Replace(sourceDirectory, destTempoDirectory));
                currentProgress = i / I;

                (sender as BackgroundWorker).ReportProgress((int)currentProgress);
                i++;
            }
            i = 0;
            foreach (string newPath in Directory.GetFiles(sourceDirectory, "*.*",
                SearchOption.AllDirectories))
            {
                // Example mapping: <source>\sub\a.dll becomes <backup folder>\sub\a.dll,
                // overwriting any file already there.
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
                if (newPath.Contains(@"NorviNoDealer\SettingsPath._ec") || newPath.Contains(@"NorviNoDealer\CurrSettings.ini") || newPath.Contains(@"NorviNoDealer\Settings.ini") || newPath.Contains(@"NorviNoDealer\DataBase.mdb"))
                {
                    // The target subfolder may not exist yet, because this part of the tree was
                    // not recreated by the first pass.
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
