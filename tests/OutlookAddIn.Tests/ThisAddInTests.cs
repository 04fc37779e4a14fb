/*
 * Runs the add-in's startup against a live local portal server and checks the portal client it
 * builds, end to end. Reads come from sample.json, while uploads and logs go to the server's
 * in-memory ticket list.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using OutlookAddIn;
using OutlookAddInForPortal.DataSource;
using OutlookAddInForPortal.DataSource.Models;
using Xunit;

public class ThisAddInTests
{
    readonly IDataSourceClient client;

    // Starts a portal stand-in on a free port, puts its address into the registry stand-in and
    // raises the add-in's startup.
    public ThisAddInTests()
    {
        // Port 0 lets the OS pick a free port, which is read and then released for the portal to
        // bind.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        Portal.Program.Start(port.ToString(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.json"));

        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Environment.SetEnvironmentVariable("REGISTRY_DIR", root);
        string key = Directory.CreateDirectory(Path.Combine(root, "HKEY_LOCAL_MACHINE", "SOFTWARE", "OutlookAddInForPortal")).FullName;
        // Value PortalUrl of key SOFTWARE\OutlookAddInForPortal in the local-machine hive,
        // pointing at the server just started.
        File.WriteAllText(Path.Combine(key, "PortalUrl"), $"http://127.0.0.1:{port}/");

        var addIn = new ThisAddIn();
        addIn.ThisAddIn_Startup(null, EventArgs.Empty);
        client = addIn.dataSourceClient;
    }

    [Fact]
    public void ReadsRootUserPropertiesAndModules()
    {
        Assert.Equal("1.0", client.GetRoot().Version);
        Assert.Equal("Alice", client.GetCurrentUser().Name);
        Assert.Equal("Help desk", client.GetSystemProperties().Name);
        Assert.Equal(new[] { "Tickets", "Reports" }, client.GetModules().Select(m => m.Name));
    }

    [Fact]
    public void UploadedMessageBecomesATicketWithItsSubject()
    {
        // The body's own Subject line follows the blank line, so it must not win over the header
        // "Printer".
        int id = client.UploadReceivedMessage(Encoding.UTF8.GetBytes("From: a@b.c\r\nSubject: Printer\r\n\r\nSubject: body"));

        Assert.Equal("Printer", client.GetTicket(id).Subject);
    }

    [Fact]
    public void RequestLogIsKeptOnItsTicket()
    {
        int id = client.UploadReceivedMessage(Encoding.UTF8.GetBytes("Subject: Printer\r\n\r\n"));

        // Each test has its own server, so this is the first log that server counted.
        Assert.Equal(1, client.CreateRequestLog(id, new RequestLog { Text = "Called back" }));
        Assert.Equal("Called back", client.GetTicket(id).Logs.Single().Text);
    }

    [Fact]
    public void GetIdFromTextReadsTheTicketIdOrGivesZero()
    {
        Assert.Equal(12, client.GetIdFromText("RE: [#12] Printer"));
        Assert.Equal(0, client.GetIdFromText("RE: Printer"));
    }

    [Fact]
    public void UnknownTicketIsAPortalError()
    {
        // No message was uploaded to this test's server, so ticket 7 does not exist and the 404
        // surfaces as WebException.
        var error = Assert.Throws<WebException>(() => client.GetTicket(7));

        Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
    }
}
