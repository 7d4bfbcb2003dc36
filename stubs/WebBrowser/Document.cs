// Stands in for the DOM (Mono.WebBrowser.DOM document and root element) of the "mono-webkit" engine
// that Mono's System.Windows.Forms.HtmlDocument and WebBrowser.DocumentText use. The plain renderer
// keeps the document as the HTML text written to it; it builds no element tree.
using System;
using System.IO;
using System.Text;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    /// <summary>
    /// A document that holds the text written to it, in order. Its root element reads and replaces
    /// that text as its OuterHTML.
    /// </summary>
    internal class Document : Node, IDocument
    {
        private readonly StringBuilder html = new StringBuilder();
        private readonly Action changed;

        /// <summary>An empty document loaded from url; changed runs after every write.</summary>
        public Document(string url, Action changed)
        {
            this.Url = url;
            this.changed = changed;
            this.DocumentElement = new Element(this);
        }

        /// <summary>The HTML written so far.</summary>
        public string Html
        {
            get { return html.ToString(); }
            set
            {
                html.Clear().Append(value);
                changed();
            }
        }

        /// <summary>Appends text to the document, as document.write does on an open document.</summary>
        public void Write(string text)
        {
            // Text is always appended. In a browser, document.write on a document that has
            // finished loading first opens it again and clears it.
            html.Append(text);
            changed();
        }

        public string Url { get; }
        public IElement DocumentElement { get; }
        public string Title { get; set; } = string.Empty;
        public IDocumentType DocType => null;

        /// <summary>
        /// These members throw NotSupportedException here, where a browser DOM returns values.
        /// </summary>
        public IElement Active => throw No;
        public string ActiveLinkColor { get => throw No; set => throw No; }
        public IElementCollection Anchors => throw No;
        public IElementCollection Applets => throw No;
        public string Background { get => throw No; set => throw No; }
        public string BackColor { get => throw No; set => throw No; }
        public IElement Body => throw No;
        public string Charset { get => throw No; set => throw No; }
        public string Cookie { get => throw No; set => throw No; }
        public string Domain => throw No;
        public string ForeColor { get => throw No; set => throw No; }
        public IElementCollection Forms => throw No;
        public IElementCollection Images => throw No;
        public IDOMImplementation Implementation => throw No;
        public string LinkColor { get => throw No; set => throw No; }
        public IElementCollection Links => throw No;
        public IStylesheetList Stylesheets => throw No;
        public string VisitedLinkColor { get => throw No; set => throw No; }
        public IWindow Window => throw No;
        public IAttribute CreateAttribute(string name) => throw No;
        public IElement CreateElement(string tagName) => throw No;
        public IElement GetElementById(string id) => throw No;
        public IElement GetElement(int x, int y) => throw No;
        public IElementCollection GetElementsByTagName(string name) => throw No;
        public string InvokeScript(string script) => throw No;
#pragma warning disable 67
        public event EventHandler LoadStopped;
#pragma warning restore 67
    }

    /// <summary>The root element: its OuterHTML is the document's text.</summary>
    internal class Element : Node, IElement
    {
        private readonly Document document;

        public Element(Document document)
        {
            this.document = document;
        }

        public string OuterHTML
        {
            // This is the raw text as written. A browser serializes its element tree instead,
            // always wrapped in the html tag.
            get { return document.Html; }
            set { document.Html = value; }
        }

        public string TagName => "HTML";

        public IElementCollection All => throw No;
        public IElementCollection Children => throw No;
        public int ClientWidth => throw No;
        public int ClientHeight => throw No;
        public int ScrollHeight => throw No;
        public int ScrollWidth => throw No;
        public int ScrollLeft { get => throw No; set => throw No; }
        public int ScrollTop { get => throw No; set => throw No; }
        public int OffsetHeight => throw No;
        public int OffsetWidth => throw No;
        public int OffsetLeft => throw No;
        public int OffsetTop => throw No;
        public IElement OffsetParent => throw No;
        public string InnerText { get => throw No; set => throw No; }
        public string InnerHTML { get => throw No; set => throw No; }
        public string OuterText { get => throw No; set => throw No; }
        public string Style { get => throw No; set => throw No; }
        public int TabIndex { get => throw No; set => throw No; }
        public bool Disabled { get => throw No; set => throw No; }
        public Stream ContentStream => throw No;
        public IElement AppendChild(IElement child) => throw No;
        public void Blur() => throw No;
        public void Focus() => throw No;
        public bool HasAttribute(string name) => throw No;
        public string GetAttribute(string name) => throw No;
        public IElementCollection GetElementsByTagName(string name) => throw No;
        public void ScrollIntoView(bool alignWithTop) => throw No;
        public void SetAttribute(string name, string value) => throw No;
    }

    /// <summary>The node members the plain renderer has no tree for.</summary>
    internal abstract class Node : INode
    {
        protected static NotSupportedException No => WebBrowser.No;

        public IAttributeCollection Attributes => throw No;
        public INodeList ChildNodes => throw No;
        public INode FirstChild => throw No;
        public INode LastChild => throw No;
        public string LocalName => throw No;
        public INode Next => throw No;
        public IDocument Owner => throw No;
        public INode Parent => throw No;
        public INode Previous => throw No;
        public NodeType Type => throw No;
        public string Value { get => throw No; set => throw No; }
        public IntPtr AccessibleObject => throw No;
        public INode InsertBefore(INode child, INode refChild) => throw No;
        public INode ReplaceChild(INode child, INode oldChild) => throw No;
        public INode RemoveChild(INode child) => throw No;
        public INode AppendChild(INode child) => throw No;
        public void FireEvent(string name) => throw No;
        public void AttachEventHandler(string name, EventHandler handler) => throw No;
        public void DetachEventHandler(string name, EventHandler handler) => throw No;
        public void AttachEventHandler(string name, Delegate handler) => throw No;
        public void DetachEventHandler(string name, Delegate handler) => throw No;
#pragma warning disable 67
        public event NodeEventHandler Click, DoubleClick, KeyDown, KeyPress, KeyUp, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseOver, MouseUp, OnFocus, OnBlur;
#pragma warning restore 67
    }
}
