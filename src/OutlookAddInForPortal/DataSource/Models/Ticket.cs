/*
 * Ticket as read from api/tickets/{id}: its id, its subject and its list of request logs.
 */
using System.Collections.Generic;

namespace OutlookAddInForPortal.DataSource.Models
{
    public class Ticket
    {
        public int Id { get; set; }
        public string Subject { get; set; }
        public List<RequestLog> Logs { get; set; }
    }
}
