/*
 * Log entry posted to a ticket's logs route, carrying only its text.
 */
namespace OutlookAddInForPortal.DataSource.Models
{
    public class RequestLog
    {
        public string Text { get; set; }
    }
}
