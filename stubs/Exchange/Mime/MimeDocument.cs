// Stand-in for Microsoft.Exchange.Data.Mime (MimeDocument, MimePart, HeaderList, MimeNode, Header,
// TextHeader, AsciiTextHeader, MimeRecipient, HeaderId) of the Exchange server's transport API, which
// cannot be had here. The MIME tree itself is MimeKit's: these classes are live views over it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using Microsoft.Exchange.Data.Transport.Email;

namespace Microsoft.Exchange.Data.Mime
{
    /// <summary>
    /// Header ids the agent looks headers up by.
    /// </summary>
    public enum HeaderId
    {
        /// <summary>
        /// Only Cc and Bcc exist in this stub, while the Exchange HeaderId enum has ids for many
        /// more headers. FindFirst and RemoveAll by id go through the member's name, so a member
        /// added here must be spelled as its header name.
        /// </summary>
        Cc,
        Bcc
    }

    /// <summary>
    /// A node of the MIME tree: a header in a header list, or a recipient in an address header.
    /// </summary>
    public abstract class MimeNode
    {
        /// <summary>
        /// First child node, or null.
        /// </summary>
        public virtual MimeNode FirstChild => null;

        /// <summary>
        /// Last child node, or null.
        /// </summary>
        public virtual MimeNode LastChild => null;

        /// <summary>
        /// The next node under the same parent, or null.
        /// </summary>
        public virtual MimeNode NextSibling => null;
    }

    /// <summary>
    /// The whole message as a MIME document.
    /// </summary>
    public class MimeDocument
    {
        private readonly EmailMessage message;

        internal MimeDocument(EmailMessage message)
        {
            this.message = message;
        }

        /// <summary>
        /// The top-level part; its headers are the message headers.
        /// </summary>
        public MimePart RootPart => new MimePart(message.Root);

        /// <summary>
        /// Writes the message in MIME form, as the server would hand it on.
        /// </summary>
        public void WriteTo(Stream stream)
        {
            message.Root.WriteTo(stream);
        }
    }

    /// <summary>
    /// One part of the MIME tree.
    /// </summary>
    public class MimePart
    {
        internal readonly MimeEntity Entity;

        internal MimePart(MimeEntity entity)
        {
            Entity = entity;
        }

        /// <summary>
        /// The part's headers.
        /// </summary>
        public HeaderList Headers => new HeaderList(Entity.Headers);
    }

    /// <summary>
    /// The header list of a part. Names match without regard to case.
    /// </summary>
    public class HeaderList : MimeNode, IEnumerable<Header>
    {
        private readonly MimeKit.HeaderList list;

        internal HeaderList(MimeKit.HeaderList list)
        {
            this.list = list;
        }

        /// <summary>
        /// The last header, or null.
        /// </summary>
        public override MimeNode LastChild => list.Count == 0 ? null : Header.Wrap(list[list.Count - 1], list);

        /// <summary>
        /// The first header, or null.
        /// </summary>
        public override MimeNode FirstChild => list.Count == 0 ? null : Header.Wrap(list[0], list);

        /// <summary>
        /// The first header with this name, or null.
        /// </summary>
        public Header FindFirst(string name)
        {
            var found = list.FirstOrDefault(x => string.Equals(x.Field, name, StringComparison.OrdinalIgnoreCase));
            return found == null ? null : Header.Wrap(found, list);
        }

        /// <summary>
        /// The first header with this id, or null.
        /// </summary>
        public Header FindFirst(HeaderId headerId)
        {
            return FindFirst(headerId.ToString());
        }

        /// <summary>
        /// Removes every header with this name.
        /// </summary>
        public void RemoveAll(string name)
        {
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (string.Equals(list[i].Field, name, StringComparison.OrdinalIgnoreCase))
                {
                    list.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Removes every header with this id.
        /// </summary>
        public void RemoveAll(HeaderId headerId)
        {
            RemoveAll(headerId.ToString());
        }

        /// <summary>
        /// Inserts newChild after refChild (at the start when refChild is null).
        /// </summary>
        public MimeNode InsertAfter(MimeNode newChild, MimeNode refChild)
        {
            var header = (Header)newChild;
            var index = refChild == null ? -1 : list.IndexOf(((Header)refChild).Inner);
            list.Insert(index + 1, header.Inner);
            header.Owner = list;
            return header;
        }

        /// <summary>
        /// Adds newChild at the end. A part has one Content-* header of each name, so one already
        /// present takes the new value in its place.
        /// </summary>
        public MimeNode AppendChild(MimeNode newChild)
        {
            var header = (Header)newChild;
            var existing = list.FirstOrDefault(x => string.Equals(x.Field, header.Name, StringComparison.OrdinalIgnoreCase));
            if (existing != null && header.Name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
            {
                list[list.IndexOf(existing)] = header.Inner;
            }
            else
            {
                list.Add(header.Inner);
            }

            header.Owner = list;
            return header;
        }

        /// <summary>
        /// Enumerates the headers in order.
        /// </summary>
        public IEnumerator<Header> GetEnumerator()
        {
            return list.ToList().Select(x => Header.Wrap(x, list)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// One header: a name and its decoded value.
    /// </summary>
    public abstract class Header : MimeNode
    {
        internal readonly MimeKit.Header Inner;
        internal MimeKit.HeaderList Owner;

        /// <summary>
        /// A new header, not yet in a list. Non-ASCII values are encoded as RFC 2047 words.
        /// </summary>
        protected Header(string name, string value)
        {
            Inner = new MimeKit.Header(name, value ?? string.Empty);
        }

        internal Header(MimeKit.Header inner, MimeKit.HeaderList owner)
        {
            Inner = inner;
            Owner = owner;
        }

        /// <summary>
        /// The header name.
        /// </summary>
        public string Name => Inner.Field;

        /// <summary>
        /// The decoded, unfolded value.
        /// </summary>
        public virtual string Value => Inner.Value?.Trim();

        /// <summary>
        /// The next header in the same list.
        /// </summary>
        public override MimeNode NextSibling
        {
            get
            {
                var index = Owner == null ? -1 : Owner.IndexOf(Inner);
                return index < 0 || index + 1 >= Owner.Count ? null : Wrap(Owner[index + 1], Owner);
            }
        }

        /// <summary>
        /// "Name: value".
        /// </summary>
        public override string ToString()
        {
            return Name + ": " + Value;
        }

        internal static Header Wrap(MimeKit.Header inner, MimeKit.HeaderList owner)
        {
            switch (inner.Field.ToLowerInvariant())
            {
                case "from":
                case "sender":
                case "reply-to":
                case "to":
                case "cc":
                case "bcc":
                    return new AddressHeader(inner, owner);
                case "content-type":
                    return new ContentTypeHeader(inner, owner);
                default:
                    return new TextHeader(inner, owner);
            }
        }
    }

    /// <summary>
    /// A header holding free text.
    /// </summary>
    public class TextHeader : Header
    {
        /// <summary>
        /// A new text header.
        /// </summary>
        public TextHeader(string name, string value) : base(name, value)
        {
        }

        internal TextHeader(MimeKit.Header inner, MimeKit.HeaderList owner) : base(inner, owner)
        {
        }
    }

    /// <summary>
    /// A header holding ASCII text.
    /// </summary>
    public class AsciiTextHeader : Header
    {
        /// <summary>
        /// A new ASCII text header.
        /// </summary>
        public AsciiTextHeader(string name, string value) : base(name, value)
        {
        }
    }

    /// <summary>
    /// Content-Type: its value is the media type alone; the parameters are not part of it.
    /// </summary>
    internal class ContentTypeHeader : Header
    {
        internal ContentTypeHeader(MimeKit.Header inner, MimeKit.HeaderList owner) : base(inner, owner)
        {
        }

        public override string Value => ContentType.TryParse(Inner.Value ?? string.Empty, out var contentType) ? contentType.MimeType : base.Value;
    }

    /// <summary>
    /// An address header (From, To, Cc, Bcc, ...): its children are the recipients, one per address.
    /// </summary>
    internal class AddressHeader : Header
    {
        internal AddressHeader(MimeKit.Header inner, MimeKit.HeaderList owner) : base(inner, owner)
        {
        }

        public override MimeNode FirstChild
        {
            get
            {
                if (!InternetAddressList.TryParse(Inner.Value ?? string.Empty, out var addresses))
                {
                    return null;
                }

                MimeRecipient first = null, last = null;
                foreach (var mailbox in addresses.Mailboxes)
                {
                    var recipient = new MimeRecipient(mailbox.Address);
                    if (first == null)
                    {
                        first = recipient;
                    }
                    else
                    {
                        last.Next = recipient;
                    }

                    last = recipient;
                }

                return first;
            }
        }
    }

    /// <summary>
    /// One address of an address header.
    /// </summary>
    public class MimeRecipient : MimeNode
    {
        internal MimeRecipient Next;

        internal MimeRecipient(string email)
        {
            Email = email;
        }

        /// <summary>
        /// The address, local@domain.
        /// </summary>
        public string Email { get; }

        /// <summary>
        /// The next recipient of the same header.
        /// </summary>
        public override MimeNode NextSibling => Next;
    }
}
