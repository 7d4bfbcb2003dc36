/*
 * Holds the rendering option and result types and two IInlineImageSink implementations that turn
 * image bytes into an HTML src value. DataUriImageSink inlines the image as a base64 data URI.
 * CidCollectingSink records the bytes as an InlineAsset in the supplied bag and returns a cid:
 * reference, taking the id from InlineAssetUtil so that the reference and the asset share one id.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace LannoBex.Common.Business
{
    public sealed class RenderOptions
    {
        public bool ForPreview { get; set; }

        public ImageEmbedMode ImageMode { get; set; } = ImageEmbedMode.Cid;


    }

    public sealed class InlineAsset
    {
        public string ContentId { get; set; }
        public string MimeType { get; set; }      // e.g. "application/pdf"
        public string Extension { get; set; }     // e.g. "pdf", "png"
        public byte[] Bytes { get; set; }         // attachment bytes
    }

    public sealed class RenderResult
    {
        public string Html { get; set; }
        public List<InlineAsset> Assets { get; } = new List<InlineAsset>();
    }

    // A sink decides how an image is embedded (cid: vs data:image/...;base64,...)
    public sealed class DataUriImageSink : IInlineImageSink
    {
        public string Embed(byte[] bytes, string mimeType, string extensionNoDot, List<InlineAsset> bag)
        {
            var b64 = Convert.ToBase64String(bytes);
            return $"data:{mimeType};base64,{b64}";
        }
    }
    public sealed class CidCollectingSink : IInlineImageSink
    {
        public string Embed(byte[] bytes, string mimeType, string extensionNoDot, List<InlineAsset> bag)
        {
            // The id is a hash of the bytes, so identical images get the same cid.
            var cid = InlineAssetUtil.ComputeContentId(bytes, extensionNoDot);
            bag.Add(new InlineAsset
            {
                ContentId = cid,
                MimeType = mimeType,
                Extension = extensionNoDot,
                Bytes = bytes
            });
            return "cid:" + cid;
        }
    }
}
