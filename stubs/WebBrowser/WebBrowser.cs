// Stands in for the "mono-webkit" engine (Mono.WebKit.WebBrowser) that Mono's
// System.Windows.Forms.WebBrowser loads through Mono.WebBrowser.Manager when MONO_BROWSER_ENGINE=webkit.
// Debian ships no browser engine for Mono, so this plain renderer keeps the document written to it
// (WebBrowser.Document.Write, DocumentText) and paints only the document's text. Scripts, styles,
// images and links are not rendered.
using System;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    /// <summary>
    /// A plain engine: every navigation starts an empty document and raises the load events in the
    /// order the host expects (started, committed, finished), so the host's Document is ready at once.
    /// </summary>
    public class WebBrowser : IWebBrowser, INavigation
    {
        private Control host;
        private Document document;

        internal static NotSupportedException No => new NotSupportedException("Not supported by the plain renderer.");

        /// <summary>Attaches to the host control, whose surface shows the document's text.</summary>
        public bool Load(IntPtr handle, int width, int height)
        {
            host = Control.FromHandle(handle);
            if (host != null)
            {
                host.Paint += OnPaint;
            }
            return true;
        }

        /// <summary>Detaches from the host control.</summary>
        public void Shutdown()
        {
            if (host != null)
            {
                host.Paint -= OnPaint;
            }
            host = null;
        }

        /// <summary>Nothing to focus: the renderer has no elements.</summary>
        public void FocusIn(FocusOption focus) { }

        /// <summary>Nothing to blur.</summary>
        public void FocusOut() { }

        /// <summary>Nothing to start: the renderer has no thread of its own.</summary>
        public void Activate() { }

        /// <summary>Nothing to stop.</summary>
        public void Deactivate() { }

        /// <summary>Repaints the text at the new size.</summary>
        public void Resize(int width, int height)
        {
            host?.Invalidate();
        }

        public void Render(byte[] data) => throw No;
        public void Render(string html) => throw No;
        public void Render(string html, string uri, string contentType) => throw No;
        public void ExecuteScript(string script) => throw No;

        public bool Initialized => true;
        public IWindow Window => throw No;
        public bool Offline { get; set; }

        /// <summary>The document of the last navigation; null before the first one.</summary>
        public IDocument Document => document;

        /// <summary>The renderer navigates itself.</summary>
        public INavigation Navigation => this;

        /// <summary>Navigates to the url: a new, empty document that Write fills.</summary>
        public void Go(string url) => Go(url, LoadFlags.None);

        /// <summary>Navigates to the url; a LoadStarted handler may cancel it.</summary>
        public void Go(string url, LoadFlags flags)
        {
            // The flags are ignored and nothing is fetched from url. A browser engine loads the
            // page at that address.
            Open(url, new Document(url, () => host?.Invalidate()));
        }

        /// <summary>Same as Reload(ReloadOption.None).</summary>
        public void Reload() => Reload(ReloadOption.None);

        /// <summary>
        /// Loads the current document again (Mono's WebBrowser refreshes when its form is disabled by a
        /// modal dialog). A written document has no source to fetch, so its text stays.
        /// </summary>
        public void Reload(ReloadOption option)
        {
            if (document != null)
            {
                Open(document.Url, document);
            }
        }

        /// <summary>Raises the load events around making next the current document.</summary>
        private void Open(string url, Document next)
        {
            var started = new LoadStartedEventArgs(url, string.Empty);
            LoadStarted?.Invoke(this, started);
            if (started.Cancel)
            {
                return;
            }
            document = next;
            LoadCommited?.Invoke(this, new LoadCommitedEventArgs(url));
            LoadFinished?.Invoke(this, new LoadFinishedEventArgs(url));
            host?.Invalidate();
        }

        /// <summary>
        /// No history is kept, so these always report false or zero. A browser engine records each
        /// navigation.
        /// </summary>
        public bool CanGoBack => false;
        public bool CanGoForward => false;
        public int HistoryCount => 0;
        public bool Back() => false;
        public bool Forward() => false;
        public void Home() => throw No;
        public void Stop() { }
        public void Go(int index) => throw No;
        public void Go(int index, bool relative) => throw No;

        /// <summary>Paints the document as plain text: line breaks kept, tags, styles and scripts dropped.</summary>
        private void OnPaint(object sender, PaintEventArgs e)
        {
            e.Graphics.Clear(Color.White);
            if (document == null)
            {
                return;
            }
            var text = Regex.Replace(document.Html, @"<(style|script)\b.*?</\1\s*>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<(br|/p|/div|/tr|/h\d)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));
            TextRenderer.DrawText(e.Graphics, text, host.Font, host.ClientRectangle, Color.Black, TextFormatFlags.WordBreak);
        }

#pragma warning disable 67
        public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event ProgressChangedEventHandler ProgressChanged;
        public event LoadFinishedEventHandler LoadFinished;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;
#pragma warning restore 67
    }
}
