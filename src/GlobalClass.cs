/*
 * Holds application-wide settings and state as public static fields that any code can read and
 * change. The constructor is empty because no member belongs to an instance.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO.Compression;


namespace RenneRo
{
    public class GlobalClass
    {
        public static string nameApplication = "NorviNo";
        /// <summary>
        /// typeInstall and numPage both start at 0.
        /// </summary>
        public static int typeInstall = 0;
        public static string publicFolder;
        public static string privateFolder;
        public static string mainFolder;
        public static int numPage = 0;
        public static bool firstInstallDealer;
        public static bool folderNorviNo = false;
        public static bool firstInstallProizv;
        public static string nameArchive; //Имя архива скачивания
        public static int idLang; //id языка
        public static bool NotChaged = false;

        public GlobalClass()
        {

        }
       public static string urlAPI = "https://services.vendor-cloud.example";
       public static string urlAPIServer = "https://api.vendor-cloud.example";
       /// <summary>
       /// This stays null until some code assigns a list.
       /// </summary>
       public static List<Log> global_logs;

    }
}
