/*
 * Hosts a web app inside a WinForms window through WebView2, serving the app's shell from embedded
 * resources and keeping the page locked to one HTTPS prefix. Main sets a process AppUserModelID
 * and runs MainForm. MainForm builds its icons and controls in the constructor, then runs the
 * asynchronous WebView2 setup once the window is shown. Setup registers the resource,
 * context-menu, permission, new-window and navigation handlers before the first Navigate call.
 * Separately, the large and small icon handles are pushed to the window with WM_SETICON at several
 * points, and WM_GETICON is answered from the same handles.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using Resources;

namespace Stitch;

internal static class Program
{
    /// <summary>
    /// WinForms and the COM-based WebView2 control need a single-threaded apartment on the UI
    /// thread.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        // The HRESULT is discarded, so a failure only leaves default taskbar grouping and startup
        // continues.
        _ = SetCurrentProcessExplicitAppUserModelID("Stitch");
        ApplicationConfiguration.Initialize();
        Application.Run(new MainForm());
    }

    // Explicit AppUserModelID so the taskbar groups and shows this app on its own.
    [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);
}

/// <summary>
/// Owns the WebView2 control, a fallback status label and the window icons; its state is shared
/// between the setup handlers and the window-message overrides.
/// </summary>
internal sealed class MainForm : Form
{
    private const string Title = "Stitch";
    private const string Url = "https://app.example/stitch/";
    private const int WmSetIcon = 128;
    private const int WmGetIcon = 127;
    private const int IconBig = 1;
    private const int IconSmall = 0;
    private readonly WebView2 web = new() { Dock = DockStyle.Fill };
    private readonly Label fallback = new()
    {
        Dock = DockStyle.Fill,
        TextAlign = ContentAlignment.MiddleCenter,
        Text = "Connecting to Stitch...",
    };
    /// <summary>
    /// The WebView2 profile itself goes in a CoreWebView2 subfolder of this per-user folder.
    /// </summary>
    private readonly string userDataFolder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "StitchDesktop",
        "Stitch");
    // Source is the multi-size .ico embedded as a resource; WinForms'
    // Icon(Icon, Size) resolves the nearest size from that container for each
    // requested size, so the titlebar, alt-tab and taskbar all get crisp art.
    private readonly Icon source = LoadEmbeddedIcon();
    /// <summary>
    /// large and small are assigned in the constructor body, so messages that arrive before then
    /// see null; the null checks in OnHandleCreated and WndProc cover that window.
    /// </summary>
    private readonly Icon large;
    private readonly Icon small;

    [DllImport("user32.dll", EntryPoint = "RegisterWindowMessageW", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern uint RegisterWindowMessage(string message);

    [DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

    public MainForm()
    {
        large = new Icon(source, SystemInformation.IconSize);
        small = new Icon(source, SystemInformation.SmallIconSize);
        Icon = large;
        ShowIcon = true;
        ShowInTaskbar = true;
        Text = Title;
        Width = 1360;
        Height = 900;
        MinimumSize = new Size(850, 600);
        StartPosition = FormStartPosition.CenterScreen;
        Controls.Add(web);
        Controls.Add(fallback);
        // Setup is deferred until the form is shown, so the window appears before the browser
        // process starts.
        Shown += OnFormShown;
    }

    /// <summary>
    /// InitializeAsync catches its own exceptions, so nothing escapes this async void handler from
    /// the setup itself.
    /// </summary>
    private async void OnFormShown(object? sender, EventArgs e)
    {
        await InitializeAsync();
    }

    private async Task InitializeAsync()
    {
        try
        {
            // Dedicated data folder keeps this isolated from any other
            // WebView2 app; the login session lives in it.
            Directory.CreateDirectory(userDataFolder);
            var environment = await CoreWebView2Environment.CreateAsync(
                userDataFolder: Path.Combine(userDataFolder, "CoreWebView2"),
                options: new CoreWebView2EnvironmentOptions());
            await web.EnsureCoreWebView2Async(environment);

            // Must run before the first navigation.
            await web.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(StringTable.GetString40());
            // The app shell is served from the embedded assets.
            web.CoreWebView2.AddWebResourceRequestedFilter(
                "https://app.example/stitch/*",
                CoreWebView2WebResourceContext.All,
                CoreWebView2WebResourceRequestSourceKinds.All);
            web.CoreWebView2.WebResourceRequested += (_, args) =>
            {
                if (!Uri.TryCreate(args.Request.Uri, UriKind.Absolute, out var uri)) return;
                var root = new Uri(Url);
                if (uri.Host != root.Host || uri.Port != root.Port || !uri.AbsolutePath.StartsWith(root.AbsolutePath, StringComparison.Ordinal)) return;
                var path = uri.AbsolutePath[root.AbsolutePath.Length..];
                // Paths starting with "api/" are never served locally.
                if (path.StartsWith("api/", StringComparison.Ordinal)) return;
                if (path.Length == 0) path = "index.html";
                // Only names without directory parts are looked up, so "img/logo.png" falls
                // through to the network.
                if (path.Contains('/') || path.Contains('\\') || path.Contains("..")) return;
                var resourceName = "stitch-desktop.assets." + path;
                var asset = typeof(MainForm).Assembly.GetManifestResourceStream(resourceName);
                if (asset is null) return;
                var extension = Path.GetExtension(path).ToLowerInvariant();
                // Content type is chosen from the lowercased extension; anything unmatched is sent
                // as application/octet-stream.
                var mime = extension switch
                {
                    ".html" => "text/html; charset=utf-8",
                    ".js" => "application/javascript; charset=utf-8",
                    ".css" => "text/css; charset=utf-8",
                    ".png" => "image/png",
                    ".svg" => "image/svg+xml",
                    ".webmanifest" => "application/manifest+json",
                    _ when extension == StringTable.GetString19() || extension == StringTable.GetString23() => StringTable.GetString31(),
                    _ when extension == StringTable.GetString24() => StringTable.GetString32(),
                    _ => "application/octet-stream",
                };
                // The resource stream is handed to WebView2 as the response body.
                args.Response = environment.CreateWebResourceResponse(
                    asset, 200, "OK",
                    "Content-Type: " + mime + "\r\nCache-Control: no-cache");
            };
            web.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;
            // On non-editable targets the menu is suppressed entirely. On editable ones, only cut,
            // copy, paste and paste_as_plain_text are kept.
            web.CoreWebView2.ContextMenuRequested += static (_, args) =>
            {
                if (!args.ContextMenuTarget.IsEditable)
                {
                    args.Handled = true;
                    return;
                }

                // Walks backwards so that RemoveAt does not shift items that have not been checked
                // yet.
                for (var i = args.MenuItems.Count - 1; i >= 0; i--)
                {
                    var name = args.MenuItems[i].Name;
                    if (!name.Equals("cut", StringComparison.OrdinalIgnoreCase) &&
                        !name.Equals("copy", StringComparison.OrdinalIgnoreCase) &&
                        !name.Equals("paste", StringComparison.OrdinalIgnoreCase) &&
                        !name.Equals("paste_as_plain_text", StringComparison.OrdinalIgnoreCase))
                    {
                        args.MenuItems.RemoveAt(i);
                    }
                }

                // Marking it handled avoids showing an empty menu when nothing survived the
                // filter.
                if (args.MenuItems.Count == 0)
                {
                    args.Handled = true;
                }
            };
            web.CoreWebView2.Settings.AreDevToolsEnabled = false;
            web.CoreWebView2.Settings.AreHostObjectsAllowed = false;
            web.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
            web.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
            web.CoreWebView2.Settings.IsStatusBarEnabled = false;
            // Every permission request, such as camera or notifications, is denied without
            // prompting.
            web.CoreWebView2.PermissionRequested += static (_, args) =>
                args.State = CoreWebView2PermissionState.Deny;
            // Pop-ups never open inside the app. HTTPS targets go to the system default handler
            // through the shell, and any other scheme is dropped.
            web.CoreWebView2.NewWindowRequested += static (_, args) =>
            {
                args.Handled = true;
                if (Uri.TryCreate(args.Uri, UriKind.Absolute, out var uri) && uri.Scheme == "https")
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri)
                    {
                        UseShellExecute = true,
                    });
                }
            };
            web.CoreWebView2.NavigationStarting += static (_, args) =>
            {
                if (!IsAllowedNavigation(args.Uri))
                {
                    args.Cancel = true;
                }
            };
            // Registered before Navigate so that the first navigation's result is seen.
            web.CoreWebView2.NavigationCompleted += OnNavigationCompleted;
            web.CoreWebView2.Navigate(Url);
        }
        catch (Exception error)
        {
            // Any failure in setup, including environment creation, replaces the label text and
            // shows it over the browser.
            fallback.Text = "Stitch could not start.\r\n" + error.Message +
                "\r\n\r\nIf WebView2 or the VC++ runtime is missing, reinstalling Stitch (the bundle's bootstrapper provisions both) fixes this.";
            fallback.BringToFront();
        }
    }

    /// <summary>
    /// RegisterWindowMessage returns the same id to every process that registers this name, which
    /// is how Explorer's broadcast can be matched.
    /// </summary>
    private static readonly uint TaskbarCreatedMessage = RegisterWindowMessage("TaskbarCreated");

    /// <summary>
    /// Skips the send when there is no handle or the form is disposed, because reading Handle would
    /// otherwise create a new window.
    /// </summary>
    private void ReassertHandleIcon()
    {
        if (!IsHandleCreated || IsDisposed)
        {
            return;
        }
        _ = SendMessage(Handle, WmSetIcon, IconBig, large.Handle);
        _ = SendMessage(Handle, WmSetIcon, IconSmall, small.Handle);
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        if (large is not null && small is not null)
        {
            ReassertHandleIcon();
        }
    }

    protected override void OnShown(EventArgs e)
    {
        // Reassert once the window is actually up and once more when the
        // message queue has drained.
        ReassertHandleIcon();
        base.OnShown(e);
        // BeginInvoke posts to the message queue, so AfterQueueDrain runs only after the messages
        // already queued have been processed.
        BeginInvoke(new Action(AfterQueueDrain));
    }

    private void AfterQueueDrain()
    {
        // The form may have closed between the post and this call.
        if (!IsDisposed)
        {
            ReassertHandleIcon();
        }
    }

    protected override void WndProc(ref Message m)
    {
        // WM_GETICON: answer straight from the form's handles.
        if (m.Msg == WmGetIcon && large is not null && small is not null)
        {
            // ICON_BIG gets the large handle, and any other WPARAM gets the small one; the base
            // procedure is skipped for this message.
            m.Result = m.WParam == (nint)IconBig ? large.Handle : small.Handle;
            return;
        }
        base.WndProc(ref m);
        // TaskbarCreated fires when Explorer (re)starts and re-adds every
        // taskbar button; re-sending the icons on that message repaints ours.
        if (m.Msg == TaskbarCreatedMessage && large is not null && small is not null)
        {
            ReassertHandleIcon();
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The base call runs first, so the window is torn down before the icon handles it was
        // given are disposed.
        base.Dispose(disposing);
        if (disposing)
        {
            large?.Dispose();
            small?.Dispose();
            source.Dispose();
        }
    }

    /// <summary>
    /// A missing resource throws during field initialization, so MainForm construction fails before
    /// Application.Run shows anything.
    /// </summary>
    private static Icon LoadEmbeddedIcon()
    {
        using var stream = typeof(MainForm).Assembly.GetManifestResourceStream("stitch.ico")
            ?? throw new InvalidOperationException("Embedded icon resource is missing.");
        using var icon = new Icon(stream);
        return (Icon)icon.Clone(); // clone so the stream above can be disposed
    }

    /// <summary>
    /// Runs for every navigation, not just the first, so a later failed load brings the error label
    /// back over the page.
    /// </summary>
    private void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs args)
    {
        if (args.IsSuccess)
        {
            fallback.Visible = false;
            web.BringToFront();
            return;
        }

        fallback.Text = "Could not reach Stitch.\r\n" + args.WebErrorStatus;
        fallback.Visible = true;
        fallback.BringToFront();
    }

    private static bool IsAllowedNavigation(string value)
    {
        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri))
        {
            return false;
        }

        var allowed = new Uri(Url);
        return uri.Scheme == "https"
            && uri.Host == allowed.Host
            && uri.Port == allowed.Port
            && uri.AbsolutePath.StartsWith(allowed.AbsolutePath, StringComparison.Ordinal);
    }

}
