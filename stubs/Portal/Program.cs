// Stands in for the portal: serves the routes that the portal client calls, from memory, on
// 127.0.0.1. Usage: Portal.exe <port> <data.json>, where the data file maps each read-only route
// (api, api/user, api/properties, api/modules) to its answer.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OutlookAddInForPortal.DataSource.Models;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Portal
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening and serves requests on a background thread.
        /// </summary>
        public static void Start(string port, string dataFile)
        {
            var data = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(dataFile));
            var tickets = new List<Ticket>();
            int logCount = 0;
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string path = context.Request.Url.AbsolutePath.Trim('/');
                    string[] parts = path.Split('/');
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    bool post = context.Request.HttpMethod == "POST";
                    Ticket ticket = parts.Length > 2 && parts[1] == "tickets" && int.TryParse(parts[2], out int id) && id >= 1 && id <= tickets.Count ? tickets[id - 1] : null;
                    object answer = null;
                    if (!post && data.TryGetValue(path, out JToken read))
                    {
                        answer = read;
                    }
                    else if (post && path == "api/messages")
                    {
                        // A message's headers end at its first empty line.
                        string headers = Regex.Split(body, @"\r?\n\r?\n")[0];
                        Match subject = Regex.Match(headers, @"^Subject:[ \t]*(.*?)\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                        tickets.Add(new Ticket { Id = tickets.Count + 1, Subject = subject.Groups[1].Value, Logs = new List<RequestLog>() });
                        answer = tickets.Count;
                    }
                    else if (ticket != null && !post && parts.Length == 3)
                    {
                        answer = ticket;
                    }
                    else if (ticket != null && post && parts.Length == 4 && parts[3] == "logs")
                    {
                        ticket.Logs.Add(JsonConvert.DeserializeObject<RequestLog>(body));
                        answer = ++logCount;
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(answer == null ? "Not found" : JsonConvert.SerializeObject(answer));
                    context.Response.StatusCode = answer == null ? 404 : 200;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }
    }
}
