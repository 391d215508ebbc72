/*
 * Loads the embedded jsconfig1 JSON resource and checks that its locales array lists "ru" then
 * "en". It also checks that each locale gives a non-blank value for every name in Names.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RenneRo.Tests
{
    public class LangTests
    {
        private static readonly string[] Names =
        {
            "AcceptDealer", "AcceptProizv", "BBackText", "BNextText", "CheckBLicense", "DealerVer", "DisAccept",
            "Done", "DoneInstall", "DownloadArchive", "ECBackUp", "ECBot", "ECLaser", "ECShip", "ECTetris",
            "ErrorLogin1", "ErrorLogin2", "ErrorLogin3", "Exit", "Extract", "ExtractArchive", "InstallDealer",
            "LCreateShortCuts", "LabelTypeInstall", "Login", "LoginPassProiz", "Password", "ProizVer",
            "TechSupport", "TextLicense", "mainName"
        };

        [Fact]
        public void EmbeddedTableHoldsRussianThenEnglishWithEveryName()
        {
            JArray locales = (JArray)JObject.Parse(Properties.Resources.jsconfig1)["locales"];

            Assert.Equal(new[] { "ru", "en" }, locales.Select(l => (string)l["name"]));
            foreach (JToken locale in locales)
            {
                // ToDictionary throws on a name repeated within one locale, so a duplicate also
                // fails the test.
                var values = locale["values"].ToDictionary(v => (string)v["name"], v => (string)v["value"]);
                // A name missing from a locale makes values[name] throw KeyNotFoundException,
                // which fails the test; the second argument puts the blank key's name in the
                // failure message.
                Assert.All(Names, name => Assert.False(string.IsNullOrWhiteSpace(values[name]), name));
            }
        }
    }
}
