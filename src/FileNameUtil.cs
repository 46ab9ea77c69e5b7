/*
 * Helpers that turn arbitrary text into a usable file name, pick a free path next to existing
 * downloads and their .part files, format byte counts for display, and carry an HTTP status code
 * inside an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PriteTra
{
    public static class FileNameUtil
    {
        /// <summary>파일명에서 경로 구분자·금지문자 제거(루트 경로 탈출 방지).</summary>
        public static string Safe(string name)
        {
            char[] bad = Path.GetInvalidFileNameChars();
            var sb = new StringBuilder();
            // Characters in the platform's invalid file-name set, which includes the path
            // separators, and control characters below 32 all become underscores.
            foreach (char c in name) sb.Append(bad.Contains(c) || c < 32 ? '_' : c);
            // Trailing dots are removed after trimming, so a name made only of spaces and dots
            // ends up empty and falls back to "file".
            string s = sb.ToString().Trim().TrimEnd('.');
            if (s.Length == 0) s = "file";
            if (s.Length > 200) s = s.Substring(0, 200);
            return s;
        }

        /// <summary>충돌 시 (1) 접미사로 비충돌 경로(.part 파일도 고려).</summary>
        public static string Unique(string path)
        {
            if (!File.Exists(path)) return path;
            string dir = Path.GetDirectoryName(path);
            string baseName = Path.GetFileNameWithoutExtension(path);
            string ext = Path.GetExtension(path);
            for (int i = 1; ; i++)
            {
                string cand = Path.Combine(dir, baseName + " (" + i + ")" + ext);
                // A candidate is rejected if it or its .part companion exists. For example, with
                // a.zip taken and "a (1).zip.part" present, the result is "a (2).zip".
                if (!File.Exists(cand) && !File.Exists(cand + ".part")) return cand;
            }
        }

        public static string FormatBytes(double b)
        {
            if (b < 0) return "";
            string[] u = { "B", "KB", "MB", "GB", "TB" };
            // Divides by 1024 until the value is below 1024 or TB is reached. 1536 gives "1.5 KB",
            // while 500 stays "500 B" with no decimal.
            int i = 0; while (b >= 1024 && i < u.Length - 1) { b /= 1024; i++; }
            return (i == 0 ? b.ToString("0") : b.ToString("0.0")) + " " + u[i];
        }
    }

    /// <summary>HTTP 상태 코드를 담는 예외.</summary>
    public class HttpStatusException : Exception
    {
        public int Code;
        public HttpStatusException(int code, string reason) : base("HTTP " + code + " " + reason) { Code = code; }
    }
}
