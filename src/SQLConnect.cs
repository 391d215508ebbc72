/*
 * Talks to two HTTP services through one shared HttpClient: the base URL serves installer settings
 * and the server URL serves manufacturer login. CheckProizv stores the update file path, the
 * application name and a payment flag in public fields. GetLinkLic then sends that PayInRub value
 * to fetch the licence link, so it should run after CheckProizv. A non-200 status yields an empty
 * string or code 2, or leaves LinkLic unchanged.
 */
using System.Net.Http;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Text;
using System;
using System.Net;


namespace RenneRo
{
    public class SQLConnect
    {
        private string _url;
        private string _urlServer;
        public string PathFileNewVersion;
        public string NameApplication;
        public string LinkLic;
        /// <summary>
        /// Holds 1 or 0 from the server's PayInRUB boolean, or -1 when that field is absent; it
        /// starts at 0 before any login check.
        /// </summary>
        public int? PayInRub = 0;

        private readonly HttpClient _client;

        // Токен приложения для авторизации запросов
        private string _xAppToken = "YOUR_APP_TOKEN";
		

        public SQLConnect(string url, string urlServer)
        {
            _url = url;
            _client = new HttpClient();
            _urlServer = urlServer;
        }
        
        
        /// <summary>
        /// Expects a JSON array and reads PathFileNewVersion from its first element; an empty array
        /// or a non-array root makes element[0] throw.
        /// </summary>
        public async Task<string> GetURLDealer()
        {
            string url = this._url + "/install/URLDealer";
            HttpResponseMessage response = await _client.GetAsync(url);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var jsonString = await response.Content.ReadAsStringAsync();
                JsonDocument json = JsonDocument.Parse(jsonString);
                JsonElement element = json.RootElement;
                element = element[0];
                if (element.TryGetProperty("PathFileNewVersion", out JsonElement firmElement))
                {
                    return firmElement.GetString();
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        //Проверка авторизации изготовителя (login: login-изготовителя, pass:пароль-изготовителя)
        public async Task<int> CheckProizv(string login, string pass)
        {
            // Returns a status code: 0 when both a new-version path and PayInRUB came back, 3 when
            // the path came but PayInRUB did not, 1 when the path is empty or missing, and 2 for
            // any non-200 status. The login and password are sent as a URL-encoded form.
            string url = this._urlServer + "/api/v1/manufacturer/auth/token";

            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "username", login },
                { "password", pass }
            });

            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = form
            };

            // Добавление токена приложения
            request.Headers.Add("X-App-Token", _xAppToken);

            var response = await _client.SendAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var jsonString = await response.Content.ReadAsStringAsync();
                JsonDocument json = JsonDocument.Parse(jsonString);
                if (json.RootElement.TryGetProperty("path_file_new_version", out JsonElement firmElement))
                {
                    // A JSON null gives a null string, so ?? keeps PathFileNewVersion non-null for
                    // the Length check below.
                    PathFileNewVersion = firmElement.GetString() ?? "";
                }
                else
                {
                    PathFileNewVersion = "";
                }
                if (json.RootElement.TryGetProperty("NameApplication", out JsonElement nameElement))
                {
                    NameApplication = nameElement.GetString();
                }
                else
                {
                    NameApplication = "";
                }
                if (json.RootElement.TryGetProperty("PayInRUB", out JsonElement payElement))
                {
                    // GetBoolean throws if PayInRUB is present but is neither true nor false.
                    PayInRub = payElement.GetBoolean()==true?1:0;
                }
                else
                {
                    PayInRub = -1;
                }
                
                if (PathFileNewVersion.Length > 0)
                {
                    if (PayInRub > -1)
                    {
                        return 0;
                    }
                    else
                    {
                        return 3;
                    }
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 2;
            }
        }
        public async Task GetLinkLic()
        {
            string url = this._url + "/install/LinkLic";
            // The anonymous type serializes as {"PayInRub": n}, where n comes from the last
            // CheckProizv call, or is 0 if none has run.
            string jsonString = JsonSerializer.Serialize(new
            {
                PayInRub
            });
            var data = new StringContent(jsonString, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _client.PostAsync(url, data);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var jsonString2 = await response.Content.ReadAsStringAsync();
                JsonDocument json = JsonDocument.Parse(jsonString2);
                JsonElement element = json.RootElement;
                // Like GetURLDealer, this reads only the first element of the array.
                element = element[0];
                if (element.TryGetProperty("ValueSettings", out JsonElement firmElement))
                {
                    LinkLic = firmElement.GetString();
                }
                else
                {
                    // Used when the first element has no ValueSettings; a non-200 status leaves
                    // LinkLic as it was, which may be null.
                    LinkLic = "https://vendor.example/files/LS/Лицензионное%20соглашение%20ИП.pdf";
                }
            }

        }

    }
}
