/*
 * Checks how OutlookItemSubjectComparer groups items under LINQ Distinct.
 */
using System.Linq;
using OutlookAddIn;
using Xunit;

public class OutlookItemSubjectComparerTests
{
    [Fact]
    public void DistinctKeepsOneItemPerSubject()
    {
        var items = new[]
        {
            new OutlookItem { Subject = "Printer" },
            new OutlookItem { Subject = "Printer" },
            new OutlookItem { Subject = "printer" },
            new OutlookItem { Subject = null },
            new OutlookItem { Subject = null },
        };

        var distinct = items.Distinct(new OutlookItemSubjectComparer()).ToList();

        // Distinct keeps first occurrences: the second "Printer" goes, "printer" stays because it
        // differs in case, and both null subjects stay.
        Assert.Equal(new[] { items[0], items[2], items[3], items[4] }, distinct);
    }
}
