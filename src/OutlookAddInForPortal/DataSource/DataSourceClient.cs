/*
 * Every call builds its own WebClient and resolves its route against one base address. Reads turn
 * the JSON answer into the requested model. Writes send raw bytes and parse the answer as an int
 * id. GetIdFromText supplies ids for the ticket routes.
 */
using Newtonsoft.Json;
using OutlookAddInForPortal.DataSource.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace OutlookAddInForPortal.DataSource
{
    /// <summary>
    /// Reads from and writes to the portal's JSON API over HTTP.
    /// </summary>
    class DataSourceClient : IDataSourceClient
    {
        private readonly Uri baseAddress;

        public DataSourceClient(string baseAddress)
        {
            this.baseAddress = new Uri(baseAddress.TrimEnd('/') + "/");
        }

        public int CreateRequestLog(int ticketId, RequestLog log)
        {
            return Post($"api/tickets/{ticketId}/logs", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(log)));
        }

        /// <summary>
        /// Reads the ticket id written as #digits, e.g. in a reply's subject; 0 where there is none.
        /// </summary>
        public int GetIdFromText(string text)
        {
            Match match = Regex.Match(text, @"#(\d+)");
            // Only the first match counts: "RE: [#12] Printer" gives 12, and digits beyond int
            // range make int.Parse throw.
            return match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }

        public User GetCurrentUser() => Get<User>("api/user");

        public ApiRoot GetRoot() => Get<ApiRoot>("api");

        public Ticket GetTicket(int ticketId) => Get<Ticket>($"api/tickets/{ticketId}");

        public int UploadReceivedMessage(byte[] messageBytes) => Post("api/messages", messageBytes);

        public IEnumerable<MimerexModule> GetModules() => Get<List<MimerexModule>>("api/modules");

        public SystemProperties GetSystemProperties() => Get<SystemProperties>("api/properties");

        private T Get<T>(string path)
        {
            using (var client = new WebClient())
            {
                // A non-success status makes DownloadString throw WebException, so a missing
                // ticket surfaces as an exception, not as null.
                return JsonConvert.DeserializeObject<T>(client.DownloadString(new Uri(baseAddress, path)));
            }
        }

        private int Post(string path, byte[] body)
        {
            using (var client = new WebClient())
            {
                return JsonConvert.DeserializeObject<int>(Encoding.UTF8.GetString(client.UploadData(new Uri(baseAddress, path), body)));
            }
        }
    }
}
