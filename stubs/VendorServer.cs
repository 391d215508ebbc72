// Заглушка: стоит на месте сервера производителя, к которому обращается SQLConnect.
// HttpListener на 127.0.0.1 (свободный порт) отвечает только на те запросы, что делает
// SQLConnect, и только тем, что дал ему создатель: адрес архива дилера, учетные записи,
// ссылки на лицензию. В программу не входит, ее подключают тесты.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenneRo.Stubs
{
    public class VendorServer : IDisposable
    {
        private class Account
        {
            public string Password;
            public string PathFileNewVersion;
            public string NameApplication;
            public bool? PayInRub;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly Dictionary<int, string> licenceLinks = new Dictionary<int, string>();
        private readonly string dealerArchive;

        public string Url { get; }

        // dealerArchive: адрес архива дилера (null - сервер отвечает 404)
        public VendorServer(string dealerArchive)
        {
            this.dealerArchive = dealerArchive;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        // payInRub: null - в ответе нет PayInRUB
        public void AddAccount(string login, string password, string pathFileNewVersion, string nameApplication, bool? payInRub)
        {
            accounts[login] = new Account { Password = password, PathFileNewVersion = pathFileNewVersion, NameApplication = nameApplication, PayInRub = payInRub };
        }

        public void AddLicenceLink(int payInRub, string link)
        {
            licenceLinks[payInRub] = link;
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                int status = 200;
                object answer = null;
                string path = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
                if (path == "GET /install/URLDealer")
                {
                    if (dealerArchive == null) { status = 404; }
                    else { answer = new[] { new { PathFileNewVersion = dealerArchive } }; }
                }
                else if (path == "POST /api/v1/manufacturer/auth/token")
                {
                    answer = SignIn(ParseForm(body));
                    if (answer == null) { status = 401; }
                }
                else if (path == "POST /install/LinkLic")
                {
                    JObject element = new JObject();
                    if (licenceLinks.TryGetValue((int)JObject.Parse(body)["PayInRub"], out string link))
                    {
                        element["ValueSettings"] = link;
                    }
                    answer = new JArray(element);
                }
                else
                {
                    status = 404;
                }
                context.Response.StatusCode = status;
                byte[] bytes = Encoding.UTF8.GetBytes(answer == null ? "" : JsonConvert.SerializeObject(answer));
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private JObject SignIn(Dictionary<string, string> form)
        {
            string login, password;
            if (!form.TryGetValue("username", out login) || !form.TryGetValue("password", out password)
                || !accounts.TryGetValue(login, out Account account) || account.Password != password)
            {
                return null;
            }
            JObject answer = new JObject
            {
                ["path_file_new_version"] = account.PathFileNewVersion,
                ["NameApplication"] = account.NameApplication
            };
            if (account.PayInRub.HasValue) { answer["PayInRUB"] = account.PayInRub.Value; }
            return answer;
        }

        private static Dictionary<string, string> ParseForm(string body)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&'))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                if (parts.Length == 2)
                {
                    form[WebUtility.UrlDecode(parts[0])] = WebUtility.UrlDecode(parts[1]);
                }
            }
            return form;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
