/*
 * Declares the calls a data-source client must provide, from fetching the current user, root,
 * tickets, modules and system properties to creating request logs and uploading raw message bytes.
 */
using OutlookAddInForPortal.DataSource.Models;
using System.Collections.Generic;

namespace OutlookAddInForPortal.DataSource
{
    interface IDataSourceClient
    {
        int CreateRequestLog(int ticketId, RequestLog log);

        int GetIdFromText(string text);

        User GetCurrentUser();

        ApiRoot GetRoot();

        Ticket GetTicket(int ticketId);

        int UploadReceivedMessage(byte[] messageBytes);

        IEnumerable<MimerexModule> GetModules();

        SystemProperties GetSystemProperties();
    }
}
