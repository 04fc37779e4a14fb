/*
 * Enumerates three authentication methods; values number zero upward in declaration order.
 */
namespace OutlookAddInForPortal.DataSource.Models
{
    public enum AuthMethods
    {
        Windows,
        UserPasswd,
        AAD
    }
}
