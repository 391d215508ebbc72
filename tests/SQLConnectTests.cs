/*
 * Runs SQLConnect against a VendorServer on a free local port and passes the server address as
 * both constructor arguments. The tests fix what SQLConnect gives back for each server answer: the
 * dealer archive address, or an empty string on 404; the CheckProizv return codes and the fields
 * that call fills; and the licence link chosen by PayInRub.
 */
using System.Threading.Tasks;
using RenneRo.Stubs;
using Xunit;

namespace RenneRo.Tests
{
    public class SQLConnectTests
    {
        [Fact]
        public async Task DealerArchiveAddress()
        {
            using (VendorServer server = new VendorServer("http://files.test/InstallNorviNoDealer.zip"))
            {
                Assert.Equal("http://files.test/InstallNorviNoDealer.zip", await new SQLConnect(server.Url, server.Url).GetURLDealer());
            }
            using (VendorServer server = new VendorServer(null))
            {
                // With null the server answers 404 with an empty body, which GetURLDealer is
                // expected to turn into an empty string.
                Assert.Equal("", await new SQLConnect(server.Url, server.Url).GetURLDealer());
            }
        }

        [Fact]
        public async Task ManufacturerSignIn()
        {
            using (VendorServer server = new VendorServer(null))
            {
                // The space in the password checks that the form body SQLConnect sends decodes
                // back to the same text in ParseForm.
                server.AddAccount("maker", "pass word", "http://files.test/Maker.zip", "MakerApp", true);
                server.AddAccount("nofile", "p", "", "MakerApp", false);
                server.AddAccount("nopay", "p", "http://files.test/Maker.zip", "MakerApp", null);
                server.AddAccount("nullfile", "p", null, "MakerApp", true);
                SQLConnect sql = new SQLConnect(server.Url, server.Url);

                // Code 0 means success, and the server's true for PayInRUB is expected to read
                // back as 1.
                Assert.Equal(0, await sql.CheckProizv("maker", "pass word"));
                Assert.Equal("http://files.test/Maker.zip", sql.PathFileNewVersion);
                Assert.Equal("MakerApp", sql.NameApplication);
                Assert.Equal(1, sql.PayInRub);

                // A wrong password makes the server answer 401 with an empty body, which is
                // expected as code 2.
                Assert.Equal(2, await sql.CheckProizv("maker", "wrong"));
                // An empty path_file_new_version here and a null one below are both expected as
                // code 1, and an answer with no PayInRUB as code 3.
                Assert.Equal(1, await sql.CheckProizv("nofile", "p"));
                Assert.Equal(3, await sql.CheckProizv("nopay", "p"));
                Assert.Equal(1, await sql.CheckProizv("nullfile", "p"));
            }
        }

        [Fact]
        public async Task LicenceLinkFollowsPayInRub()
        {
            using (VendorServer server = new VendorServer(null))
            {
                server.AddAccount("rub", "p", "http://files.test/Maker.zip", "MakerApp", true);
                server.AddAccount("other", "p", "http://files.test/Maker.zip", "MakerApp", false);
                server.AddLicenceLink(1, "http://files.test/licence-rub.pdf");
                SQLConnect sql = new SQLConnect(server.Url, server.Url);

                // The same SQLConnect is reused, so GetLinkLic is expected to send the PayInRub
                // set by the latest CheckProizv.
                await sql.CheckProizv("rub", "p");
                await sql.GetLinkLic();
                Assert.Equal("http://files.test/licence-rub.pdf", sql.LinkLic);

                // No link is registered for this account's PayInRub, so the server answers with an
                // element that lacks ValueSettings, and LinkLic is expected to hold a fixed
                // fallback address.
                await sql.CheckProizv("other", "p");
                await sql.GetLinkLic();
                Assert.Equal("https://vendor.example/files/LS/Лицензионное%20соглашение%20ИП.pdf", sql.LinkLic);
            }
        }
    }
}
