/*
 * Scans HTML text with regular expressions for anchor tags and resolves each href against the page
 * or a declared base element. Suitable links become DownloadItem rows with a cleaned name, an
 * absolute URL and optional size text. Parse drives the flow: it decodes and screens the href,
 * asks PickName for a name, applies LooksLikeFile and MatchFilter, then drops repeated URLs.
 * DownloadItem also holds each item's transfer progress and local-folder scan result, which
 * IsComplete and the text helpers read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace PriteTra
{
    // ------------------------------------------------------------------ Model
    public enum ItemState { Waiting, Queued, Downloading, Done, Skipped, Failed, Canceled }
    public enum LocalState { Unknown, New, Partial, Complete, CompleteGuess, Mismatch, Checking }

    public class DownloadItem
    {
        public int No;
        public string Name;
        public string Url;
        public string SourcePage;
        public string SizeText = "";         // 표시용, 알 수 없으면 빈 값
        /// <summary>
        /// -1 means the server size is not known yet.
        /// </summary>
        public long Total = -1;              // 서버 expected 바이트
        public long Received;
        public volatile ItemState State;
        public int Attempts;
        public volatile string Message = "";
        public string SavedPath;

        public LocalState Local = LocalState.Unknown;
        public long LocalBytes;              // 로컬 파일(또는 .part) 크기
        public long Expected = -1;           // 캐시된 서버 기대치(-1 알 수 없음)
        public bool Selected = true;

        /// <summary>완료 판단: Done/Skipped면 완료, 대기 중인 항목만 스캔 결과(Complete/CompleteGuess)를 따른다.</summary>
        public bool IsComplete
        {
            get
            {
                if (State == ItemState.Done || State == ItemState.Skipped) return true;
                // Only Waiting items trust the folder scan, so a Failed or Canceled item whose
                // Local is Complete still counts as incomplete.
                return State == ItemState.Waiting && (Local == LocalState.Complete || Local == LocalState.CompleteGuess);
            }
        }

        /// <summary>로컬 상태의 사용자 문구.</summary>
        public static string LocalText(DownloadItem it)
        {
            switch (it.Local)
            {
                case LocalState.New: return "새로 받음";
                case LocalState.Partial:
                    // Shows the bytes already present, and adds the expected size only when it is
                    // known, that is, above zero.
                    return "일부 받음 " + FileNameUtil.FormatBytes(it.LocalBytes) +
                           (it.Expected > 0 ? " / " + FileNameUtil.FormatBytes(it.Expected) : "") + " → 이어받기";
                case LocalState.Complete: return "폴더에 있음 (완료)";
                case LocalState.CompleteGuess: return "폴더에 있음 (완료 추정)";
                case LocalState.Mismatch:
                    {
                        // A positive difference means the local file is larger. For example, local
                        // 1200 and expected 1000 gives "200 B" with the larger wording.
                        long diff = it.LocalBytes - it.Expected;
                        string more = FileNameUtil.FormatBytes(Math.Abs(diff));
                        return "크기 다름 (서버보다 " + more + (diff > 0 ? " 큼" : " 작음") + ") → 다시 받기";
                    }
                case LocalState.Checking: return "폴더에 있음 · 크기 확인 중…";
                default: return "대기";
            }
        }

        public static string StateText(ItemState s)
        {
            switch (s)
            {
                case ItemState.Waiting: return "대기";
                case ItemState.Queued: return "순서 대기";
                case ItemState.Downloading: return "받는 중";
                case ItemState.Done: return "완료";
                case ItemState.Skipped: return "이미 있음";
                case ItemState.Failed: return "실패";
                case ItemState.Canceled: return "중지됨";
                default: return "";
            }
        }
    }

    // -------------------------------------------------------- Link extraction
    public class ParseOptions
    {
        public bool OnlyFiles = true;     // 다운로드 "파일"만
        public string Filter = "";        // 파일명 필터
    }

    public static class LinkParser
    {
        /// <summary>
        /// Singleline lets .*? cross line breaks, so anchor content spread over several lines is
        /// still captured.
        /// </summary>
        static readonly RegexOptions RO = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;
        // <a ...>내용</a> — 앵커만
        static readonly Regex AnchorRx = new Regex(@"<a\b([^>]*)>(.*?)</a\s*>", RO);
        /// <summary>
        /// The value may be double-quoted, single-quoted or bare, and exactly one of the three
        /// groups succeeds; First picks whichever did.
        /// </summary>
        static readonly Regex HrefRx = new Regex(@"\bhref\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RO);
        static readonly Regex DownloadAttrRx = new Regex(@"\bdownload\s*=\s*(?:""([^""]*)""|'([^']*)')", RO);
        /// <summary>
        /// Only a quoted base href is recognised; an unquoted one leaves the page address as the
        /// base.
        /// </summary>
        static readonly Regex BaseRx = new Regex(@"<base\b[^>]*\bhref\s*=\s*[""']([^""']+)[""']", RO);
        // 파일명: 전용 class/태그 우선 → download 속성 → 평문 → URL 파일명
        static readonly Regex NameSpanRx = new Regex(@"<(?:span|div|p|strong)\b[^>]*class\s*=\s*[""'][^""']*\b(?:name|filename|file-name|file_name)\b[^""']*[""'][^>]*>(.*?)</(?:span|div|p|strong)>", RO);
        /// <summary>
        /// Searched only inside the anchor's content, so a size shown outside the link is not
        /// picked up.
        /// </summary>
        static readonly Regex SizeRx = new Regex(@"<(?:span|div|p)\b[^>]*class\s*=\s*[""'][^""']*\b(?:size|filesize|file-size)\b[^""']*[""'][^>]*>(.*?)</(?:span|div|p)>", RO);
        static readonly Regex TagRx = new Regex(@"<[^>]+>", RO);
        static readonly Regex SpaceRx = new Regex(@"\s+", RO);
        /// <summary>
        /// Matches 1 to 6 letters or digits after a final dot at the very end of the string, so
        /// "a.tar.gz" yields "gz" and "a.pdf?x" yields nothing.
        /// </summary>
        static readonly Regex ExtRx = new Regex(@"\.([A-Za-z0-9]{1,6})$", RegexOptions.CultureInvariant);
        // 순수 웹 페이지로 보고 거를 확장자만
        static readonly HashSet<string> WebExt = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "html", "htm", "shtml", "xhtml", "php", "asp", "aspx", "jsp", "do", "cgi",
            "com", "net", "org", "kr", "io", "co", "me", "info"
        };

        /// <summary>HTML에서 다운로드 링크를 추출(범용 파서 —.pdf·download 속성·class="name"·상대 href 처리).</summary>
        public static List<DownloadItem> Parse(string html, Uri pageUri, ParseOptions opt)
        {
            var result = new List<DownloadItem>();
            var seenUrls = new HashSet<string>(); // 절대 URL 중복 제거, 순서 유지
            Uri baseUri = pageUri;
            var bm = BaseRx.Match(html);
            // A relative base href is resolved against the page address. If it does not form a
            // valid URI, the page address stays the base.
            if (bm.Success && Uri.TryCreate(pageUri, WebUtility.HtmlDecode(bm.Groups[1].Value), out var declaredBase)) baseUri = declaredBase;

            foreach (Match m in AnchorRx.Matches(html))
            {
                string attrs = m.Groups[1].Value;
                string inner = m.Groups[2].Value;

                var hm = HrefRx.Match(attrs);
                if (!hm.Success) continue;
                // Only the first href attribute in the tag is used, and entities such as &amp; are
                // decoded before the URL is built.
                string href = WebUtility.HtmlDecode(First(hm)).Trim();
                // Fragment-only links point within the same page and are skipped.
                if (href.Length == 0 || href.StartsWith("#")) continue;
                string lowerHref = href.ToLowerInvariant();
                // These schemes are rejected before resolving, compared in lower case.
                if (lowerHref.StartsWith("javascript:") || lowerHref.StartsWith("mailto:") || lowerHref.StartsWith("tel:") || lowerHref.StartsWith("data:")) continue;
                Uri abs;
                if (!Uri.TryCreate(baseUri, href, out abs)) continue;
                // Anything that resolves to a scheme other than http, https or ftp is dropped, for
                // example file: links.
                if (abs.Scheme != Uri.UriSchemeHttp && abs.Scheme != Uri.UriSchemeHttps && abs.Scheme != Uri.UriSchemeFtp) continue;

                string name = PickName(attrs, inner, abs);
                if (string.IsNullOrEmpty(name)) continue;

                // 파일 여부: 파일 확장자 (opt.OnlyFiles일 때)
                if (opt.OnlyFiles && !LooksLikeFile(name, abs)) continue;

                // 사용자 필터(부분문자열/콤마/-제외/re:정규식)
                if (!MatchFilter(name, opt.Filter)) continue;

                string absUrl = abs.AbsoluteUri;
                // Deduplication happens after the filters. A URL rejected once under one name can
                // still be added later from another anchor whose name passes.
                if (!seenUrls.Add(absUrl)) continue; // 중복 URL 건너뜀

                string szTxt = "";
                var sm = SizeRx.Match(inner);
                if (sm.Success) szTxt = CleanText(sm.Groups[1].Value);

                // The name is sanitised for the file system here; SizeText stays empty when the
                // anchor has no size element.
                result.Add(new DownloadItem
                {
                    Name = FileNameUtil.Safe(name),
                    Url = absUrl,
                    SourcePage = pageUri.AbsoluteUri,
                    SizeText = szTxt,
                });
            }
            return result;
        }

        /// <summary>
        /// Group 0 is the whole match, so the search starts at group 1 and falls back to "" when no
        /// capture group succeeded.
        /// </summary>
        static string First(Match m) { for (int i = 1; i < m.Groups.Count; i++) if (m.Groups[i].Success) return m.Groups[i].Value; return ""; }

        /// <summary>① class="name" 류 태그(span/div/p/strong)
        /// ② download 속성 ③ 평문 ④ URL 파일명.</summary>
        static string PickName(string attrs, string inner, Uri abs)
        {
            var nm = NameSpanRx.Match(inner);
            if (nm.Success) { string s = CleanText(nm.Groups[1].Value); if (s.Length > 0) return s; }
            var da = DownloadAttrRx.Match(attrs);
            if (da.Success) { string s = CleanText(First(da)); if (s.Length > 0) return s; }
            string text = CleanText(inner);
            // Visible text is used only when it ends in a file extension and does not look like a
            // URL. "report.pdf" is taken, while "Download" falls through to the URL.
            if (HasFileExt(text) && !text.Contains("/") && !text.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return text;
            string tail = UrlFileName(abs);
            if (HasFileExt(tail)) return tail;
            // When neither text nor URL has an extension, non-empty text wins; otherwise the
            // possibly empty URL tail is returned.
            return text.Length > 0 ? text : tail;
        }

        public static string UrlFileName(Uri u)
        {
            // AbsolutePath excludes the query string, so "/files/a%20b.zip?id=3" gives "a b.zip".
            string path = u.AbsolutePath; int slash = path.LastIndexOf('/');
            string last = slash >= 0 ? path.Substring(slash + 1) : path;
            // If unescaping throws, the segment is returned still escaped.
            try { last = Uri.UnescapeDataString(last); } catch { }
            return last;
        }

        static string CleanText(string s)
        {
            // Tags become spaces before entities are decoded, so neighbouring tag text does not
            // merge, and an encoded "&lt;b&gt;" is not removed as a tag.
            s = TagRx.Replace(s, " "); s = WebUtility.HtmlDecode(s); s = SpaceRx.Replace(s, " ").Trim(); return s;
        }

        // ".확장자" + 1~6자 판정
        static bool HasFileExt(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            var m = ExtRx.Match(s);
            if (!m.Success) return false;
            // Extensions in WebExt are refused, with case ignored: "page.php" and "site.com"
            // return false, "a.PDF" returns true.
            return !WebExt.Contains(m.Groups[1].Value);
        }

        static bool LooksLikeFile(string name, Uri abs)
        {
            if (!HasFileExt(name)) return false;
            // Even with a valid extension, text containing a slash or starting with "http" is
            // treated as a URL, not a file name.
            if (name.Contains("/") || name.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        /// <summary>부분문자열(대소문자 무시, OR는 콤마/세미콜론)/'-제외'/'re:' 정규식.</summary>
        public static bool MatchFilter(string name, string filter)
        {
            filter = (filter ?? "").Trim();
            if (filter.Length == 0) return true;
            if (filter.StartsWith("re:", StringComparison.OrdinalIgnoreCase))
            {
                // The pattern after "re:" is searched anywhere in the name, ignoring case. A
                // pattern that fails to compile lets every name through.
                try { return Regex.IsMatch(name, filter.Substring(3), RegexOptions.IgnoreCase); }
                catch { return true; } // 잘못된 패턴은 통과시킴
            }
            // Commas and semicolons both separate terms, and blank terms are removed.
            var pats = filter.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                             .Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
            var inc = pats.Where(p => !p.StartsWith("-")).ToList();
            // A lone "-" lands in neither list, so it has no effect.
            var exc = pats.Where(p => p.StartsWith("-") && p.Length > 1).Select(p => p.Substring(1)).ToList();
            string low = name.ToLowerInvariant();
            // Exclusions are checked first. With "pdf, -draft", "report.pdf" passes, "draft.pdf"
            // fails and "a.zip" fails.
            if (exc.Any(e => low.Contains(e.ToLowerInvariant()))) return false; // 제외 우선
            // With only exclusion terms, every name not excluded passes.
            if (inc.Count == 0) return true;
            return inc.Any(i => low.Contains(i.ToLowerInvariant()));            // OR 포함
        }
    }
}
