/*
 * Answer of the api route, carrying only the portal's version string.
 */
namespace OutlookAddInForPortal.DataSource.Models
{
    public class ApiRoot
    {
        public string Version { get; set; }
    }
}
