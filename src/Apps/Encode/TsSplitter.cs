/*
 * Names the TsSplitter executable under the binary folder and builds its fixed-switch command
 * line.
 */
using System.IO;

using calvaVan.Global;

namespace calvaVan.Apps.Encode
{
    public class TsSplitter : Encoder
    {
        public TsSplitter()
        {
        }

        public override string ApplicationPath => Path.Combine(SystemPath.Binary, "TsSplitter.exe");

        public override bool DisplayError => false;

        /// <summary>
        /// Only the output path and the source path vary; each is wrapped in quotes.
        /// </summary>
        public string GetParameter(string tempfile, string sourcets) => $"-SD -1SEG -BUFF 512 -WAIT2 -OUT \"{tempfile}\" \"{sourcets}\"";
    }
}
