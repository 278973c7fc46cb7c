/*
 * Declares the encoder choice and quality level as bit-valued enums, each visible member carrying
 * a Description used as its display label.
 */
using System;

namespace calvaVan.Apps.Encode
{
    [Flags]
    public enum EncoderType
    {
        [System.ComponentModel.Description("FFMPEG(CPU)を使用")]
        FFMPEG = 0,
        [System.ComponentModel.Description("FFMPEG(GPU)を使用")]
        FFMPEGGPU = 1 << 1,
        [System.ComponentModel.Description("HANDBLAKEを使用")]
        HANDBLAKE = 1 << 2,
        /// <summary>
        /// Browsable(false) keeps the splitter out of lists that honour that attribute.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        TSSPLITTER = 1 << 3
    }

    [Flags]
    public enum Quality
    {
        [System.ComponentModel.Description("標準")]
        Normal = 0,
        [System.ComponentModel.Description("高画質")]
        High = 1 << 1,
        [System.ComponentModel.Description("低画質")]
        Low = 1 << 2
    }
}
