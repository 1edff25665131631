// Stand-in for the PDF renderer library (Paroxe.PdfRenderer, built on PDFium): a document read from
// PDF bytes. It finds the page dictionaries, also those packed in compressed object streams, and
// reads each page's MediaBox; it draws nothing.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFDocument
    {
        /// <summary>US Letter in points, for a page that names no MediaBox.</summary>
        private static readonly Vector2 DEFAULT_PAGE_SIZE = new Vector2(612f, 792f);

        private static readonly Regex _pageTypeRegex = new Regex(@"/Type\s*/Page(?![A-Za-z])");
        private static readonly Regex _mediaBoxRegex = new Regex(@"/MediaBox\s*\[\s*([-+.\d]+)\s+([-+.\d]+)\s+([-+.\d]+)\s+([-+.\d]+)\s*\]");
        private static readonly Regex _streamStartRegex = new Regex(@">>\s*stream\r?\n");

        private readonly List<Vector2> _listPageSizes = new List<Vector2>();

        public PDFDocument(byte[] p_bytes)
        {
            string __text = Encoding.Latin1.GetString(p_bytes);
            // The first MediaBox anywhere in the file stands in for an inherited one, while PDFium
            // inherits a MediaBox only from the page's own ancestors in the page tree.
            Vector2 __inheritedSize = ReadMediaBox(__text, DEFAULT_PAGE_SIZE);
            // Pages here are every /Type /Page dictionary found in the bytes, in file order, with
            // those inside object streams added after the rest, while PDFium counts and orders
            // pages by walking the page tree; a page object replaced by an incremental update is
            // counted twice here.
            FindPages(__text, __inheritedSize);
            foreach (string __objectStream in InflateObjectStreams(p_bytes, __text))
            {
                FindPages(__objectStream, __inheritedSize);
            }
        }

        public int GetPageCount()
        {
            return _listPageSizes.Count;
        }

        /// <summary>Null for an index outside the document.</summary>
        public PDFPage GetPage(int p_pageIndex)
        {
            if (p_pageIndex < 0 || p_pageIndex >= _listPageSizes.Count)
            {
                return null;
            }
            return new PDFPage(p_pageIndex, _listPageSizes[p_pageIndex]);
        }

        private void FindPages(string p_text, Vector2 p_inheritedSize)
        {
            foreach (Match __match in _pageTypeRegex.Matches(p_text))
            {
                _listPageSizes.Add(ReadMediaBox(EnclosingDictionary(p_text, __match.Index), p_inheritedSize));
            }
        }

        /// <summary>The text of the innermost &lt;&lt; ... &gt;&gt; around p_index.</summary>
        private static string EnclosingDictionary(string p_text, int p_index)
        {
            // Pairs that end before p_index, walked backwards.
            int __start = p_index - 2;
            for (int __depth = 0; __start >= 0; __start--)
            {
                if (string.CompareOrdinal(p_text, __start, ">>", 0, 2) == 0)
                {
                    __depth++;
                    __start--;
                }
                else if (string.CompareOrdinal(p_text, __start, "<<", 0, 2) == 0)
                {
                    if (__depth == 0)
                    {
                        break;
                    }
                    __depth--;
                    __start--;
                }
            }
            __start = System.Math.Max(__start, 0);
            int __end = p_index;
            for (int __depth = 0; __end < p_text.Length - 1; __end++)
            {
                if (string.CompareOrdinal(p_text, __end, "<<", 0, 2) == 0)
                {
                    __depth++;
                    __end++;
                }
                else if (string.CompareOrdinal(p_text, __end, ">>", 0, 2) == 0)
                {
                    if (__depth == 0)
                    {
                        __end += 2;
                        break;
                    }
                    __depth--;
                    __end++;
                }
            }
            return p_text.Substring(__start, __end - __start);
        }

        /// <summary>Width and height of the first MediaBox in p_text, or p_default.</summary>
        private static Vector2 ReadMediaBox(string p_text, Vector2 p_default)
        {
            Match __match = _mediaBoxRegex.Match(p_text);
            if (!__match.Success)
            {
                return p_default;
            }
            float[] __box = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float.TryParse(__match.Groups[i + 1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out __box[i]);
            }
            return new Vector2(Mathf.Abs(__box[2] - __box[0]), Mathf.Abs(__box[3] - __box[1]));
        }

        /// <summary>The inflated text of each /Type /ObjStm stream, where PDF 1.5 packs objects.</summary>
        private static IEnumerable<string> InflateObjectStreams(byte[] p_bytes, string p_text)
        {
            foreach (Match __match in _streamStartRegex.Matches(p_text))
            {
                string __dictionary = EnclosingDictionary(p_text, __match.Index);
                if (!Regex.IsMatch(__dictionary, @"/Type\s*/ObjStm") || !__dictionary.Contains("/FlateDecode"))
                {
                    continue;
                }
                int __start = __match.Index + __match.Length;
                int __end = p_text.IndexOf("endstream", __start, System.StringComparison.Ordinal);
                if (__end < 0)
                {
                    continue;
                }
                string __inflated = null;
                try
                {
                    using (ZLibStream __zlib = new ZLibStream(new MemoryStream(p_bytes, __start, __end - __start), CompressionMode.Decompress))
                    using (MemoryStream __output = new MemoryStream())
                    {
                        __zlib.CopyTo(__output);
                        __inflated = Encoding.Latin1.GetString(__output.ToArray());
                    }
                }
                catch (InvalidDataException)
                {
                    // A damaged stream hides its pages.
                }
                if (__inflated != null)
                {
                    yield return __inflated;
                }
            }
        }
    }
}
