/*
 * Answer of the api/properties route, holding only a name string.
 */
namespace OutlookAddInForPortal.DataSource.Models
{
    public class SystemProperties
    {
        public string Name { get; set; }
    }
}
