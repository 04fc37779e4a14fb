// Stands in for Outlook: loads the add-in as Outlook would, raising its startup, and keeps it
// loaded until Enter is pressed.
using System;

namespace Outlook
{
    static class Program
    {
        static void Main()
        {
            new OutlookAddIn.ThisAddIn().ThisAddIn_Startup(null, EventArgs.Empty);
            Console.WriteLine("The add-in started. Press Enter to quit.");
            Console.ReadLine();
        }
    }
}
