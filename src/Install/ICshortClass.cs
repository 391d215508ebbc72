/*
 * Contract for scanning an update package for shortcuts and creating them.
 */
namespace RenneRo.Install
{
    internal interface ICshortClass
    {
        void CheckNewShortClass(string sourcePath);
        void CreateShortClass();
    }
}
