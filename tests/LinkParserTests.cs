/*
 * Pins down which anchors LinkParser.Parse keeps and how it names and resolves them, and how
 * MatchFilter reads a filter string. Names parses HTML against a fixed page URL and returns only
 * the item names, with OnlyFiles taken from its argument so that tests can compare both modes.
 */
using System;
using System.Linq;
using PriteTra;
using Xunit;

namespace DownloadLinks.Tests
{
    // Rules of jobs 1 and 2: finding the links and filtering them by name.
    public class LinkParserTests
    {
        static readonly Uri PageUri = new Uri("https://h.test/dl/index.html");

        static string[] Names(string html, bool onlyFiles = true) =>
            LinkParser.Parse(html, PageUri, new ParseOptions { OnlyFiles = onlyFiles }).Select(i => i.Name).ToArray();

        [Fact]
        public void RelativeLinksResolveAgainstBaseElsePage()
        {
            const string a = "<a href=\"a.zip\">a.zip</a>";
            // Without a base element, a relative href resolves against the page's folder. With
            // one, the base href is first resolved against the page, so ../files/ climbs out of
            // dl.
            Assert.Equal("https://h.test/dl/a.zip", LinkParser.Parse(a, PageUri, new ParseOptions())[0].Url);
            var items = LinkParser.Parse("<base href=\"../files/\">" + a, PageUri, new ParseOptions());
            Assert.Equal("https://h.test/files/a.zip", items[0].Url);
        }

        /// <summary>
        /// Empty, fragment-only, javascript, mailto and file hrefs yield no item, while an ftp link
        /// counts.
        /// </summary>
        [Theory]
        [InlineData("", 0)]
        [InlineData("#a.zip", 0)]
        [InlineData("javascript:a.zip", 0)]
        [InlineData("mailto:a@h.test", 0)]
        [InlineData("file:///tmp/a.zip", 0)]
        [InlineData("ftp://h.test/a.zip", 1)]
        public void SkipsHrefsThatAreNoDownload(string href, int count)
        {
            Assert.Equal(count, Names("<a href=\"" + href + "\">a.zip</a>").Length);
        }

        [Fact]
        public void NameComesFromElementThenDownloadThenTextThenUrl()
        {
            // Each anchor removes one name source in turn. The name span beats download, download
            // beats the link text, and the text Download gives way to the decoded file name from
            // the URL.
            string html =
                "<a href=\"1/u1.zip\" download=\"d1.zip\"><span class=\"name\">n1.zip</span> t1.zip</a>" +
                "<a href=\"2/u2.zip\" download=\"d2.zip\">t2.zip</a>" +
                "<a href=\"3/u3.zip\">t3.zip</a>" +
                "<a href=\"4/my%20u4.zip\">Download</a>" +
                "<a href=\"5/\">Read me</a>";
            Assert.Equal(new[] { "n1.zip", "d2.zip", "t3.zip", "my u4.zip" }, Names(html));
            // With OnlyFiles off, the folder link 5/ is kept as the fifth item and named by its
            // text.
            Assert.Equal("Read me", Names(html, false)[4]);
        }

        [Fact]
        public void OnlyFilesDropsWebPagesAndNamesWithSlash()
        {
            string html =
                "<a href=\"about.html\">about.html</a>" +
                "<a href=\"x.zip\"><span class=\"name\">a/b.zip</span></a>";
            // OnlyFiles drops the .html page and the name that holds a slash. With OnlyFiles off
            // both stay, and the slash is replaced by an underscore.
            Assert.Empty(Names(html));
            Assert.Equal(new[] { "about.html", "a_b.zip" }, Names(html, false));
        }

        [Fact]
        public void FirstAnchorThatPassesWinsPerUrl()
        {
            string html = "<a href=\"a.zip\">skip.zip</a><a href=\"a.zip\">first.zip</a><a href=\"a.zip\">second.zip</a>";
            // The minus term excludes the name skip.zip, so the second anchor, not the third,
            // becomes the only item for a.zip.
            var items = LinkParser.Parse(html, PageUri, new ParseOptions { Filter = "-skip" });
            Assert.Equal("first.zip", Assert.Single(items).Name);
        }

        /// <summary>
        /// Plain terms are split on commas or semicolons and match without regard to case, and a
        /// minus term excludes. A filter with only minus terms passes other names. The re: prefix
        /// gives an anchored regex that ignores case, and the invalid pattern lets the name pass.
        /// </summary>
        [Theory]
        [InlineData("a.zip", "", true)]
        [InlineData("B.PDF", "zip, pdf", true)]
        [InlineData("b.pdf", "ZIP;PDF", true)]
        [InlineData("c.txt", "zip;pdf", false)]
        [InlineData("draft.pdf", "pdf,-Draft", false)]
        [InlineData("a.zip", "-draft", true)]
        [InlineData("A.zip", "re:^a\\.zip$", true)]
        [InlineData("ba.zip", "re:^a", false)]
        [InlineData("a.zip", "re:(", true)]
        public void MatchFilterRules(string name, string filter, bool pass)
        {
            Assert.Equal(pass, LinkParser.MatchFilter(name, filter));
        }
    }
}
