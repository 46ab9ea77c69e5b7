/*
 * Runs one short fact for each job of the library: parsing a sample page, filtering by name,
 * naming a saved file, formatting a size and showing an item's state. The sample page and page URL
 * are shared constants, and Invariant is also called by the other test classes to fix the culture.
 */
using System;
using System.Globalization;
using System.IO;
using PriteTra;
using Xunit;

namespace DownloadLinks.Tests
{
    // One short test a job of the library.
    public class JobTests
    {
        /// <summary>
        /// The base element moves relative links into files/. Of the four anchors, the .html page
        /// and the javascript link are expected to yield no item, which leaves two.
        /// </summary>
        const string Page =
            "<base href=\"files/\">" +
            "<a href=\"r.pdf\"><span class=\"name\">Report.pdf</span><span class=\"size\">1 MB</span></a>" +
            "<a href=\"get?id=1\" download=\"photos.zip\">Photos</a>" +
            "<a href=\"/about.html\">About</a>" +
            "<a href=\"javascript:go()\">x.zip</a>";
        static readonly Uri PageUri = new Uri("https://h.test/dl/index.html");

        // Runs f under the invariant culture, so that decimals read the same on any machine.
        internal static T Invariant<T>(Func<T> f)
        {
            var old = CultureInfo.CurrentCulture;
            // The old culture is put back in finally, so an exception from f cannot leave the
            // culture changed for later tests.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try { return f(); }
            finally { CultureInfo.CurrentCulture = old; }
        }

        [Fact]
        public void ParseFindsTheDownloadLinks()
        {
            var items = LinkParser.Parse(Page, PageUri, new ParseOptions());
            Assert.Equal(2, items.Count);
            Assert.Equal("Report.pdf", items[0].Name);
            Assert.Equal("1 MB", items[0].SizeText);
            Assert.Equal("https://h.test/dl/files/r.pdf", items[0].Url);
            Assert.Equal(PageUri.AbsoluteUri, items[0].SourcePage);
            Assert.Equal("photos.zip", items[1].Name);
            Assert.Equal("", items[1].SizeText);
            Assert.Equal("https://h.test/dl/files/get?id=1", items[1].Url);
            // The percent-encoded space in the URL path comes back decoded in the file name.
            Assert.Equal("a b.zip", LinkParser.UrlFileName(new Uri("https://h.test/x/a%20b.zip")));
        }

        [Fact]
        public void FilterKeepsMatchingNames()
        {
            // The filter matches without regard to case, and the javascript anchor named x.zip
            // still stays out.
            var items = LinkParser.Parse(Page, PageUri, new ParseOptions { Filter = "ZIP" });
            Assert.Equal("photos.zip", Assert.Single(items).Name);
            Assert.False(LinkParser.MatchFilter("Report.pdf", "zip"));
        }

        [Fact]
        public void SafeAndUniqueNameTheSavedFile()
        {
            // The outer spaces and the trailing dot are removed, and the slash becomes an
            // underscore.
            Assert.Equal("a_b.txt", FileNameUtil.Safe(" a/b.txt. "));
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                string path = Path.Combine(dir, "a.txt");
                // A free path is returned unchanged. Once that file exists, (1) is put before the
                // extension.
                Assert.Equal(path, FileNameUtil.Unique(path));
                File.WriteAllText(path, "");
                Assert.Equal(Path.Combine(dir, "a (1).txt"), FileNameUtil.Unique(path));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void FormatBytesShowsASize()
        {
            // 1536 / 1024 = 1.5, shown with one decimal as KB.
            Assert.Equal("1.5 KB", Invariant(() => FileNameUtil.FormatBytes(1536)));
        }

        [Fact]
        public void DownloadItemShowsItsState()
        {
            var it = new DownloadItem { State = ItemState.Waiting, Local = LocalState.Complete };
            Assert.True(it.IsComplete);
            Assert.Equal("폴더에 있음 (완료)", DownloadItem.LocalText(it));
            Assert.Equal("완료", DownloadItem.StateText(ItemState.Done));
        }
    }
}
