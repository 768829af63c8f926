/*
 * Tests that build the program's MainForm against a fresh data folder, show it, and pump the
 * message loop until the loading label hides. They then drive the stub's page-side members
 * (resource requests, context menus, permissions, new windows and navigation) and check what the
 * form's handlers decided. XDG_DATA_HOME is process-wide state: the constructor sets it and
 * Dispose clears it, and the failing-start test points it at a path that cannot be created.
 */
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Resources;
using Xunit;

namespace Stitch.Tests;

/// <summary>
/// Drives the program's own MainForm through the WebView2 stand-in's page-side calls. Each test
/// gets a fresh local application data folder (XDG_DATA_HOME under Mono).
/// </summary>
public sealed class MainFormTests : IDisposable
{
    private const string App = "https://app.example/stitch/";
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own folder named with a
    /// fresh GUID.
    /// </summary>
    private readonly string dataHome = Path.Combine(Path.GetTempPath(), "stitch-tests-" + Guid.NewGuid().ToString("N"));
    private readonly MainForm form;
    private readonly WebView2 web;
    private readonly Label label;

    public MainFormTests()
    {
        // This is set before the form is built, so any path derived from the local application
        // data folder lands under dataHome.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        form = new MainForm();
        web = form.Controls.OfType<WebView2>().Single();
        label = form.Controls.OfType<Label>().Single();
    }

    public void Dispose()
    {
        form.Dispose();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        // The file check is needed because the failing-start test writes a plain file at dataHome
        // instead of a folder.
        if (File.Exists(dataHome)) File.Delete(dataHome);
        if (Directory.Exists(dataHome)) Directory.Delete(dataHome, recursive: true);
    }

    private CoreWebView2 Start()
    {
        form.Show();
        // A hidden label marks the page as up; if it never hides, PumpUntil gives up after 20
        // seconds and the test's own assertions report the failure instead of hanging.
        PumpUntil(() => !label.Visible);
        return web.CoreWebView2;
    }

    private static void PumpUntil(Func<bool> done)
    {
        var until = DateTime.Now.AddSeconds(20);
        while (!done() && DateTime.Now < until)
        {
            // DoEvents lets continuations posted to the UI thread run, such as the ones after the
            // form's awaits.
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    private static byte[] ReadAll(Stream stream)
    {
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        return copy.ToArray();
    }

    private static byte[] IndexHtml() =>
        ReadAll(typeof(MainForm).Assembly.GetManifestResourceStream("stitch-desktop.assets.index.html")!);

    [Fact]
    public void MainWindowOpensAndShowsTheAppOnceThePageIsUp()
    {
        Assert.Equal("Stitch", form.Text);
        Assert.Equal(new System.Drawing.Size(850, 600), form.MinimumSize);
        Assert.Equal("Connecting to Stitch...", label.Text);

        Start();

        Assert.False(label.Visible);
        // In WinForms, child index 0 is the front of the z-order, so the view is on top.
        Assert.Equal(0, form.Controls.GetChildIndex(web));
    }

    [Fact]
    public void OpensTheAppInItsOwnDataFolderWithTheDesktopScript()
    {
        var core = Start();

        Assert.Equal(new[] { StringTable.GetString40() }, core.DocumentScripts);
        Assert.True(Directory.Exists(Path.Combine(dataHome, "StitchDesktop", "Stitch", "CoreWebView2")));
        Assert.Equal(Encoding.UTF8.GetString(IndexHtml()), web.Text);
    }

    [Fact]
    public void ServesTheAppShellFromEmbeddedAssetsAndLeavesTheRestToTheNetwork()
    {
        var core = Start();

        // Both the folder root and index.html must be answered with the same embedded page and
        // headers.
        foreach (var uri in new[] { App, App + "index.html" })
        {
            var response = core.RequestResource(uri);
            Assert.NotNull(response);
            Assert.Equal(200, response!.StatusCode);
            Assert.Equal("text/html; charset=utf-8", response.Headers.GetHeader("Content-Type"));
            Assert.Equal("no-cache", response.Headers.GetHeader("Cache-Control"));
            Assert.Equal(IndexHtml(), ReadAll(response.Content));
        }
        // Covered here are subfolders, a backslash, a dot prefix, another host, port or path, and
        // an unknown file: all must give null, which leaves them to the network.
        foreach (var uri in new[]
        {
            App + "api/index.html", App + "assets/index.html", App + "assets\\index.html", App + "..index.html",
            "https://other.example/stitch/index.html", "https://app.example:8443/stitch/index.html",
            "https://app.example/other/index.html", App + "missing.js",
        })
        {
            Assert.Null(core.RequestResource(uri));
        }
    }

    [Fact]
    public void LocksTheViewDownAndDeniesPermissions()
    {
        var core = Start();

        var settings = core.Settings;
        Assert.False(settings.AreDevToolsEnabled);
        Assert.False(settings.AreHostObjectsAllowed);
        Assert.False(settings.IsPasswordAutosaveEnabled);
        Assert.False(settings.IsGeneralAutofillEnabled);
        Assert.False(settings.IsStatusBarEnabled);
        Assert.True(settings.AreDefaultContextMenusEnabled);
        Assert.Equal(CoreWebView2PermissionState.Deny, core.RequestPermission());
    }

    [Fact]
    public void ContextMenusKeepOnlyEditCommandsOnEditableTargets()
    {
        var core = Start();

        // The edit items are kept in their order and spelling, and "Copy" passing through shows
        // that the match ignores case.
        Assert.Equal(
            new[] { "cut", "Copy", "paste", "paste_as_plain_text" },
            core.ShowContextMenu(true, "back", "cut", "Copy", "paste", "paste_as_plain_text", "inspectElement"));
        // A null result means the handler set Handled, so no menu shows on a non-editable target
        // or on an editable one without edit items.
        Assert.Null(core.ShowContextMenu(false, "cut", "copy", "paste"));
        Assert.Null(core.ShowContextMenu(true, "back", "print"));
    }

    [Fact]
    public void NewWindowsThatAreNotHttpsAreHandledAndOpenNothing()
    {
        var core = Start();

        // Mono cannot hand a link to a browser here: a Process.Start would throw out of the call.
        foreach (var uri in new[] { "http://app.example/stitch/", "javascript:alert(1)", "not a url" })
        {
            Assert.True(core.OpenNewWindow(uri));
        }
    }

    [Fact]
    public void NavigationStaysInTheApp()
    {
        var core = Start();
        var shown = web.Text;
        var cancelled = new Dictionary<string, bool>();
        // Handlers run in subscription order, so this one runs after the form's handler and
        // records the Cancel value the form left.
        core.NavigationStarting += (_, args) => cancelled[args.Uri] = args.Cancel;
        var outside = new[]
        {
            "http://app.example/stitch/", "https://other.example/stitch/",
            "https://app.example:8443/stitch/", "https://app.example/other/",
        };

        foreach (var uri in outside)
        {
            // The stub raises NavigationStarting before Navigate returns, so these results are
            // recorded without pumping.
            core.Navigate(uri);
        }
        // The allowed address is served the same embedded page, so the shown text must not change.
        core.Navigate(App + "index.html");

        Assert.All(outside, uri => Assert.True(cancelled[uri]));
        Assert.False(cancelled[App + "index.html"]);
        Assert.Equal(shown, web.Text);
        Assert.False(label.Visible);
    }

    [Fact]
    public void FailedNavigationShowsTheErrorStatusInFront()
    {
        var core = Start();

        // The program does not serve this address, so it goes to the network; the test's host name
        // is expected not to resolve, which yields HostNameNotResolved.
        core.Navigate(App + "missing");
        PumpUntil(() => label.Visible);

        Assert.True(label.Visible);
        Assert.Equal(0, form.Controls.GetChildIndex(label));
        Assert.Equal("Could not reach Stitch.\r\n" + CoreWebView2WebErrorStatus.HostNameNotResolved, label.Text);
    }

    [Fact]
    public void FailedStartShowsTheErrorInTheLabel()
    {
        // With a file at dataHome, no directory can be created beneath it. The expected message
        // comes from the same failing CreateDirectory, so it matches the platform's wording.
        File.WriteAllText(dataHome, "");
        var blocked = Path.Combine(dataHome, "data");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", blocked);
        using var failing = new MainForm();
        var failure = failing.Controls.OfType<Label>().Single();
        var message = Record.Exception(() => Directory.CreateDirectory(Path.Combine(blocked, "StitchDesktop", "Stitch")))!.Message;

        failing.Show();
        PumpUntil(() => failure.Text.Contains("could not start"));

        Assert.StartsWith("Stitch could not start.\r\n" + message + "\r\n\r\n", failure.Text);
        Assert.Contains("reinstalling Stitch", failure.Text);
        Assert.Equal(0, failing.Controls.GetChildIndex(failure));
    }

    [Fact]
    public void WmGetIconIsAnsweredFromTheFormsIcons()
    {
        // WndProc is protected, so the test reaches it through reflection.
        var wndProc = typeof(MainForm).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic)!;
        IntPtr Answer(int wParam)
        {
            // WndProc takes its Message by ref, so reflection writes the changed struct back into
            // the array, and Result is read from there. Message 127 is WM_GETICON: wParam 1 asks
            // for the big icon and 0 for the small one.
            var message = new object[] { Message.Create(form.Handle, 127, (IntPtr)wParam, IntPtr.Zero) };
            wndProc.Invoke(form, message);
            return ((Message)message[0]).Result;
        }

        Assert.Equal(form.Icon.Handle, Answer(1));
        Assert.Equal(SystemInformation.SmallIconSize, System.Drawing.Icon.FromHandle(Answer(0)).Size);
    }
}
