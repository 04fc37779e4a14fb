/*
 * Current user as returned by the api/user route: numeric id and name.
 */
namespace OutlookAddInForPortal.DataSource.Models
{
    public class User
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
