/*
 * Rotates advertising banners in a WPF Image. The JSON list fetched from the server is filtered to
 * the entries whose typeClient matches this client, the first one is shown, and a 5-second
 * DispatcherTimer then steps through the rest with a fade. The constructor starts the fetch at
 * once. If the request or the parsing throws, a second 5-second timer keeps calling the fetch
 * until one succeeds, and the flag set on success makes its next tick stop it. Show records the
 * current index and stores each banner's click-through address in Image.Tag, which OpenURL later
 * hands to the shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace RenneRo.Advertisement
{
    /// <summary>
    /// Data item for one banner as deserialized from the server JSON. Link is used as the image
    /// source, URL as the click-through address, and typeClient decides which kind of client the
    /// banner is kept for.
    /// </summary>
    public class Advertisement
    {
        private int ID { get; set; }
        public string Name { get; set; }
        public string Link { get; set; }
        public string URL { get; set; }
        public int typeClient { get; set; }
        public Advertisement() { }
        public Advertisement(int ID, string Name, string Link, string URL, int typeClient)
        {
            this.ID = ID;
            this.Name = Name;
            this.Link = Link;
            this.URL = URL;
            this.typeClient = typeClient;
        }
    }

    public class AdvertisementClass : IAdvertisement
    {
        private Image image;
        private List<Advertisement> ads;
        /// <summary>
        /// Index of the banner on screen. Next and Prev step from it, and Show updates it even when
        /// loading the image fails, so rotation moves past a broken entry.
        /// </summary>
        private int currentAdIndex;
        private int typeClient;
        /// <summary>
        /// Rotation timer, null until the first successful fetch; NextImage and PrevImage do
        /// nothing while it is null.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Retry timer for the initial fetch. It is created at most once, because the catch block
        /// only starts it while it is null.
        /// </summary>
        private DispatcherTimer timerForStart;
        /// <summary>
        /// Set after a successful fetch; the retry timer checks it on its next tick and stops
        /// itself.
        /// </summary>
        private bool stopTimerForStart;

        private string url = "https://banners.example";


        public AdvertisementClass(Image image, int typeClient)
        {
            this.typeClient = typeClient;
            this.image = image;
            // The fetch starts here but is async void, so the constructor returns before any
            // banner is loaded, and failures are handled only inside the method.
            GetImageFromServer();
        }

        public async void GetImageFromServer()
        {
            try
            {
                // A new HttpClient is made per attempt. Any failure in the request, in
                // deserializing or in filtering falls to the catch below.
                GenerateList(await new HttpClient().GetStringAsync(url + "/adv"));
                if (ads != null && ads.Count > 0)
                {
                    await Show(0);
                }
                // Success is recorded even when the filtered list is empty; the rotation timer
                // then runs, but NextImage returns on an empty list.
                stopTimerForStart = true;
                StartTimer();
            }
            catch
            {
                // Only the first failure creates the retry timer; later failures leave the running
                // timer to call again in 5 seconds.
                if (timerForStart == null)
                {
                    StartTimerForStart();
                }
            }


        }

        /// <summary>
        /// Метод функции фильтрации рекламы по типу клиента
        /// </summary>
        public void GenerateList(string json)
        {
            ads = JsonConvert.DeserializeObject<List<Advertisement>>(json);

            int n = ads.Count;
            int i = 0;

            // Filters in place: on removal the next element slides into index i, so i advances
            // only when an item is kept while n shrinks. Example with typeClient 1 and types
            // [1,2,1]: keep at 0 (i=1), remove at 1 (n=2), keep the shifted item at 1 (i=2), and
            // the loop ends with two ads.
            while (i != n)
            {

                if (ads[i].typeClient != typeClient)
                {
                    ads.Remove(ads[i]);
                    n--;
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Метод функции просмотра рекламных блоков
        /// </summary>
        public async Task Show(int index)
        {
            // An index past the end of the list leaves both the image and currentAdIndex
            // unchanged.
            if (ads == null || index >= ads.Count)
            {
                return;
            }

            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // Link supplies the picture; a relative or malformed address throws in the Uri
                // constructor and lands in the catch.
                bitmap.UriSource = new Uri(ads[index].Link);
                bitmap.EndInit();

                image.Source = bitmap;
                // The click-through address rides on the Image control, so OpenURL can read it
                // without knowing the index.
                image.Tag = ads[index].URL;
                currentAdIndex = index;
            }
            catch (Exception ex)
            {
                currentAdIndex = index;
            }
        }

        /// <summary>
        /// Метод функции отображения последующего рекламного блока
        /// </summary>
        public async void NextImage()
        {
            if (ads == null || timer == null || image == null)
            {
                return;
            }

            if (ads.Count == 0)
            {
                return;
            }

            // Disabling the timer during the switch keeps a tick from starting another switch;
            // re-enabling it afterwards restarts the 5-second countdown.
            timer.IsEnabled = false;
            // Show finishes without yielding, so the fade-in below replaces this fade-out almost
            // at once; on screen the banner drops to transparent and fades back in over 300 ms.
            AnimateElementsHidden();
            // Wraps to the start: with 3 ads and current index 2, (2 + 1) % 3 = 0.
            int nextAdIndex = (currentAdIndex + 1) % ads.Count;
            await Show(nextAdIndex);
            AnimateElementsShown();
            timer.IsEnabled = true;
        }

        /// <summary>
        /// Метод функции отображения предыдущего рекламного блока
        /// </summary>
        public async void PrevImage()
        {
            if (ads == null || timer == null || image == null)
            {
                return;
            }

            if (ads.Count == 0)
            {
                return;
            }

            timer.IsEnabled = false;
            AnimateElementsHidden();
            // Adding Count keeps the left operand non-negative, since C# % keeps the sign of the
            // dividend: with 3 ads and index 0, (0 - 1 + 3) % 3 = 2.
            int nextAdIndex = (currentAdIndex - 1 + ads.Count) % ads.Count;
            await Show(nextAdIndex);
            AnimateElementsShown();
            timer.IsEnabled = true;
        }

        /// <summary>
        /// Метод функции открывания URL ссылки на рекламный блок
        /// </summary>
        public void OpenURL()
        {
            // Tag stays null until a banner has been shown, and then nothing is opened.
            string url = image.Tag as string;
            if (url != null)
            {
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };
                // UseShellExecute lets the OS open the address with its default handler, such as
                // the browser.
                Process.Start(psi);
            }
        }

        /// <summary>
        /// Метод функции запуска таймера автоматической смены рекламных блоков 
        /// </summary>
        public void StartTimer()
        {
            // A fresh timer is created on each call, and StopTimer affects only the latest one.
            timer = new DispatcherTimer();
            timer.Tick += timer_Tick;
            timer.Interval = new TimeSpan(0, 0, 5);
            timer.Start();
        }

        /// <summary>
        /// Метод функции действия таймера автоматической смены рекламных блоков 
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // With one banner there is nothing to rotate to. ads is non-null here because this
            // timer is created only after GenerateList has succeeded.
            if (ads.Count == 1)
            {
                return;
            }

            NextImage();
        }

        /// <summary>
        /// Метод функции остановки таймера автоматической смены рекламных блоков 
        /// </summary>
        public void StopTimer()
        {
            if (timer != null)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// Метод функции анимации скрытия рекламного блока
        /// </summary>
        public void AnimateElementsHidden()
        {
            DoubleAnimation DA = new DoubleAnimation();
            DA.From = 1;
            DA.To = 0;
            DA.Duration = TimeSpan.FromMilliseconds(300);
            image.BeginAnimation(Image.OpacityProperty, DA);
        }

        /// <summary>
        /// Метод функции анимации отображения рекламного блока
        /// </summary>
        public void AnimateElementsShown()
        {
            DoubleAnimation DA = new DoubleAnimation();
            DA.From = 0;
            DA.To = 1;
            DA.Duration = TimeSpan.FromMilliseconds(300);
            image.BeginAnimation(Image.OpacityProperty, DA);
        }

        public void StartTimerForStart()
        {
            timerForStart = new DispatcherTimer();
            timerForStart.Tick += timerForStart_Tick;
            timerForStart.Interval = new TimeSpan(0, 0, 5);
            timerForStart.Start();
        }

        private void timerForStart_Tick(object sender, EventArgs e)
        {
            try
            {
                // Checked first, so the tick after a success stops the timer instead of fetching
                // again.
                if (stopTimerForStart)
                {
                    StopTimerForStart();
                }
                else
                {
                    // Each retry is another fire-and-forget fetch; its failures are caught inside
                    // that method, not here.
                    GetImageFromServer();
                }

            }
            catch { }
        }

        public void StopTimerForStart()
        {
            timerForStart.Stop();
        }
    }
}
