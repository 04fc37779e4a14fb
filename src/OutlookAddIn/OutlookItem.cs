/*
 * Mail item model whose only data is a settable subject string.
 */
namespace OutlookAddIn
{
    public class OutlookItem
    {
        public string Subject { get; set; }
    }
}
