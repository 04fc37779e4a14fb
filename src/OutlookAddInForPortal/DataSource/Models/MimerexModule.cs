/*
 * One entry of the list returned by the api/modules route, known by name.
 */
namespace OutlookAddInForPortal.DataSource.Models
{
    public class MimerexModule
    {
        public string Name { get; set; }
    }
}
