// Stand-in for the Microsoft.Web.WebView2 package off Windows: the WebView2 control and the Edge
// WebView2 runtime behind it, a renderer that runs on Windows only. It has the real names and
// signatures of the members the program calls, and nothing more. A navigation goes through the
// program's handlers, then to the program's own response or to the network through .NET's HTTP
// client; the view shows the loaded document's markup as plain text, with no rendering.
// The members under "The page's part" stand in for what a page does, for tests and tries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        public WebView2()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>Null until <see cref="EnsureCoreWebView2Async"/> has completed.</summary>
#nullable disable annotations
        public CoreWebView2 CoreWebView2 { get; private set; }
#nullable restore annotations

        /// <summary>
        /// The environment argument is ignored here, and the view exists as soon as this returns.
        /// The real control starts the browser process from that environment and finishes the task
        /// later.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment? environment = null)
        {
            CoreWebView2 ??= new CoreWebView2(markup =>
            {
                Text = markup;
                Invalidate();
            });
            return Task.CompletedTask;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak);
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2EnvironmentOptions
    {
    }

    public class CoreWebView2Environment
    {
        private CoreWebView2Environment()
        {
        }

        /// <summary>
        /// This stub only creates the user data folder and always succeeds, ignoring
        /// browserExecutableFolder and options. The real call uses them to find and start the
        /// runtime, and it fails when no runtime is installed.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(
            string? browserExecutableFolder = null,
            string? userDataFolder = null,
            CoreWebView2EnvironmentOptions? options = null)
        {
            if (userDataFolder is not null)
            {
                Directory.CreateDirectory(userDataFolder);
            }
            return Task.FromResult(new CoreWebView2Environment());
        }

        /// <summary>
        /// ReasonPhrase is dropped here, while the real response keeps it.
        /// </summary>
        public CoreWebView2WebResourceResponse CreateWebResourceResponse(Stream Content, int StatusCode, string ReasonPhrase, string Headers)
        {
            return new CoreWebView2WebResourceResponse(Content, StatusCode, new CoreWebView2HttpResponseHeaders(Headers));
        }
    }

    public class CoreWebView2
    {
        private static readonly HttpClient Network = new();
        private readonly Action<string> show;
        private readonly List<string> scripts = new();
        private readonly List<Regex> filters = new();

        internal CoreWebView2(Action<string> show)
        {
            this.show = show;
        }

        public CoreWebView2Settings Settings { get; } = new();

        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs>? WebResourceRequested;
        public event EventHandler<CoreWebView2ContextMenuRequestedEventArgs>? ContextMenuRequested;
        public event EventHandler<CoreWebView2PermissionRequestedEventArgs>? PermissionRequested;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs>? NewWindowRequested;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;

        /// <summary>
        /// Scripts are only recorded and never run; the id returned is their running count.
        /// </summary>
        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            scripts.Add(javaScript);
            return Task.FromResult(scripts.Count.ToString());
        }

        /// <summary>A "*" in the pattern matches any run of characters.</summary>
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext ResourceContext, CoreWebView2WebResourceRequestSourceKinds requestSourceKinds)
        {
            // ResourceContext and requestSourceKinds are ignored, so a filter catches every kind
            // of request, unlike the real control.
            filters.Add(new Regex("^" + Regex.Escape(uri).Replace(@"\*", ".*") + "$", RegexOptions.Singleline));
        }

        public async void Navigate(string uri)
        {
            var starting = new CoreWebView2NavigationStartingEventArgs(uri);
            // In this stub, NavigationStarting is raised before Navigate returns, and the rest
            // runs synchronously up to the first network await. The real control raises its
            // navigation events later, from its message loop.
            NavigationStarting?.Invoke(this, starting);
            if (starting.Cancel)
            {
                return;
            }

            var response = RequestResource(uri);
            var document = response is null ? null : new StreamReader(response.Content).ReadToEnd();
            var status = CoreWebView2WebErrorStatus.Unknown;
            if (response is null)
            {
                try
                {
                    using var answer = await Network.GetAsync(uri);
                    if (answer.IsSuccessStatusCode)
                    {
                        document = await answer.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception error)
                {
                    status = StatusOf(error);
                }
            }
            if (document is not null)
            {
                DocumentScripts = scripts.ToArray();
                show(document);
            }
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(document is not null, status));
        }

        /// <summary>
        /// Only these three statuses and Unknown ever come out here, while the real runtime reports
        /// many more.
        /// </summary>
        private static CoreWebView2WebErrorStatus StatusOf(Exception error)
        {
            for (Exception? cause = error; cause is not null; cause = cause.InnerException)
            {
                switch (cause)
                {
                    case WebException { Status: WebExceptionStatus.NameResolutionFailure }:
                    case SocketException { SocketErrorCode: SocketError.HostNotFound or SocketError.TryAgain or SocketError.NoData }:
                        return CoreWebView2WebErrorStatus.HostNameNotResolved;
                    case WebException { Status: WebExceptionStatus.ConnectFailure }:
                    case SocketException { SocketErrorCode: SocketError.ConnectionRefused }:
                        return CoreWebView2WebErrorStatus.CannotConnect;
                    case WebException { Status: WebExceptionStatus.Timeout }:
                    case SocketException { SocketErrorCode: SocketError.TimedOut }:
                    case TaskCanceledException:
                        return CoreWebView2WebErrorStatus.Timeout;
                }
            }
            return CoreWebView2WebErrorStatus.Unknown;
        }

        // The page's part.

        /// <summary>The scripts that ran when the shown document was created.</summary>
        public IReadOnlyList<string> DocumentScripts { get; private set; } = new string[0];

        /// <summary>A request of the page's: the program's response, or null when it is left to the network.</summary>
        public CoreWebView2WebResourceResponse? RequestResource(string uri)
        {
            if (!filters.Any(filter => filter.IsMatch(uri)))
            {
                return null;
            }
            var args = new CoreWebView2WebResourceRequestedEventArgs(new CoreWebView2WebResourceRequest(uri));
            WebResourceRequested?.Invoke(this, args);
            return args.Response;
        }

        /// <summary>A right click: the names of the items left, or null when no menu is shown.</summary>
        public IList<string>? ShowContextMenu(bool isEditable, params string[] names)
        {
            var args = new CoreWebView2ContextMenuRequestedEventArgs(
                new CoreWebView2ContextMenuTarget(isEditable),
                names.Select(name => new CoreWebView2ContextMenuItem(name)).ToList());
            ContextMenuRequested?.Invoke(this, args);
            return args.Handled ? null : args.MenuItems.Select(item => item.Name).ToList();
        }

        public CoreWebView2PermissionState RequestPermission()
        {
            var args = new CoreWebView2PermissionRequestedEventArgs();
            PermissionRequested?.Invoke(this, args);
            return args.State;
        }

        /// <summary>A link that opens a new window: whether the program handled it.</summary>
        public bool OpenNewWindow(string uri)
        {
            var args = new CoreWebView2NewWindowRequestedEventArgs(uri);
            NewWindowRequested?.Invoke(this, args);
            return args.Handled;
        }
    }

    /// <summary>Each flag starts at the runtime's default.</summary>
    public class CoreWebView2Settings
    {
        internal CoreWebView2Settings()
        {
        }

        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool AreHostObjectsAllowed { get; set; } = true;
        public bool IsPasswordAutosaveEnabled { get; set; }
        public bool IsGeneralAutofillEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
    }

    public class CoreWebView2WebResourceResponse
    {
        internal CoreWebView2WebResourceResponse(Stream content, int statusCode, CoreWebView2HttpResponseHeaders headers)
        {
            Content = content;
            StatusCode = statusCode;
            Headers = headers;
        }

        public Stream Content { get; }
        public int StatusCode { get; }
        public CoreWebView2HttpResponseHeaders Headers { get; }
    }

    public class CoreWebView2HttpResponseHeaders
    {
        private readonly string[] lines;

        internal CoreWebView2HttpResponseHeaders(string headers)
        {
            lines = headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        public string? GetHeader(string name)
        {
            return lines
                .Where(line => line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                .Select(line => line.Substring(name.Length + 1).Trim())
                .FirstOrDefault();
        }
    }

    public class CoreWebView2WebResourceRequest
    {
        internal CoreWebView2WebResourceRequest(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        internal CoreWebView2WebResourceRequestedEventArgs(CoreWebView2WebResourceRequest request)
        {
            Request = request;
        }

        public CoreWebView2WebResourceRequest Request { get; }
        public CoreWebView2WebResourceResponse? Response { get; set; }
    }

    public class CoreWebView2ContextMenuTarget
    {
        internal CoreWebView2ContextMenuTarget(bool isEditable)
        {
            IsEditable = isEditable;
        }

        public bool IsEditable { get; }
    }

    public class CoreWebView2ContextMenuItem
    {
        internal CoreWebView2ContextMenuItem(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class CoreWebView2ContextMenuRequestedEventArgs : EventArgs
    {
        internal CoreWebView2ContextMenuRequestedEventArgs(CoreWebView2ContextMenuTarget target, IList<CoreWebView2ContextMenuItem> items)
        {
            ContextMenuTarget = target;
            MenuItems = items;
        }

        public CoreWebView2ContextMenuTarget ContextMenuTarget { get; }
        public IList<CoreWebView2ContextMenuItem> MenuItems { get; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2PermissionRequestedEventArgs : EventArgs
    {
        internal CoreWebView2PermissionRequestedEventArgs()
        {
        }

        public CoreWebView2PermissionState State { get; set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        internal CoreWebView2NewWindowRequestedEventArgs(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess, CoreWebView2WebErrorStatus webErrorStatus)
        {
            IsSuccess = isSuccess;
            WebErrorStatus = webErrorStatus;
        }

        public bool IsSuccess { get; }
        public CoreWebView2WebErrorStatus WebErrorStatus { get; }
    }

    public enum CoreWebView2PermissionState
    {
        Default = 0,
        Deny = 2,
    }

    public enum CoreWebView2WebResourceContext
    {
        All = 0,
    }

    public enum CoreWebView2WebResourceRequestSourceKinds
    {
        All = -1,
    }

    public enum CoreWebView2WebErrorStatus
    {
        Unknown = 0,
        Timeout = 7,
        CannotConnect = 12,
        HostNameNotResolved = 13,
    }
}
