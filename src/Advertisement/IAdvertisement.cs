/*
 * Contract of the banner rotator: loading and filtering the list, showing by index, stepping
 * forward and back, opening the link, timer control and fades.
 */
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace RenneRo.Advertisement
{
    internal interface IAdvertisement
    {
        void GetImageFromServer();
        void GenerateList(string json);
        Task Show(int index);
        void NextImage();
        void PrevImage();

        void OpenURL();

        void StartTimer();
        void StopTimer();
        void AnimateElementsHidden();
        void AnimateElementsShown();
    }
}
