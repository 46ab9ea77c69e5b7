/*
 * Reads a saved HTML page as UTF-8 and passes it to LinkParser.Parse with the page's URL and an
 * optional name filter. It then prints each returned item as a numbered line and ends with a count
 * of the links found.
 */
using System;
using System.IO;
using System.Text;
using PriteTra;

namespace Example
{
    public static class Program
    {
        // Lists the download links of a saved page: PAGE_FILE PAGE_URL [FILTER].
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- PAGE_FILE PAGE_URL [FILTER]");
                // Exit code 2 marks a usage error, while 0 marks a finished listing, even one that
                // found no links.
                return 2;
            }
            string html = File.ReadAllText(args[0], Encoding.UTF8);
            var opt = new ParseOptions { Filter = args.Length > 2 ? args[2] : "" };
            var items = LinkParser.Parse(html, new Uri(args[1]), opt);
            for (int i = 0; i < items.Count; i++)
            {
                var it = items[i];
                // The size in brackets is added only when the item has size text, so items with no
                // size print just the name and URL.
                string size = it.SizeText.Length > 0 ? " (" + it.SizeText + ")" : "";
                Console.WriteLine((i + 1) + ". " + it.Name + size + "  " + it.Url);
            }
            Console.WriteLine(items.Count + " link(s) found");
            return 0;
        }
    }
}
