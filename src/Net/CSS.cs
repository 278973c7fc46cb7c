/*
 * Holds one CSS rule as a selector plus a property map; ToString flattens it for display, e.g.
 * selector "p" with color=red gives "p, [color] => red".
 */
using System.Collections.Generic;
using System.Linq;

namespace calvaVan.Net
{
    public class CSS
    {
        public string Selector { get; set; }

        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        public override string ToString()
        {
            var style = string.Join(", ", Properties.Select(x => $"[{x.Key}] => {x.Value ?? x.Value}"));
            return $"{Selector}, {style}";
        }
    }
}
