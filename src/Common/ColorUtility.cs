/*
 * Derives display colors from a base color by averaging its R, G and B channels, then lightening,
 * darkening, thresholding, graying, inverting or boosting its strongest channels. All results are
 * fully opaque. GetAdjustColor relies on ByteCheck to keep each shifted channel within 0..255. The
 * remaining methods are independent and share no state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace calvaVan.Common
{
    /// <summary>
    /// 色関連のユーティリティクラス
    /// </summary>
    public static class ColorUtility
    {
        /// <summary>
        /// 調整された色を取得する
        /// </summary>
        public static Color GetAdjustColor(Color baseColor, int addNum = 25)
        {
            // Integer average of the three channels. For example, (200,200,200) gives 200, which
            // is above 128, so addNum becomes -25 and the result is (175,175,175); a dark color
            // such as (40,40,40) is lightened to (65,65,65) instead.
            int total = (baseColor.R + baseColor.G + baseColor.B) / 3;
            addNum = total > 128 ? addNum * -1 : addNum;
            return Color.FromArgb(255, ByteCheck(baseColor.R, addNum), ByteCheck(baseColor.G, addNum), ByteCheck(baseColor.B, addNum));
        }

        /// <summary>
        /// 255を超えた時は255から足した数を引いた値255~255-addNumに調整
        /// 0を下回ったときは0から足した数の値に調整
        /// </summary>
        /// <param name="baseColor"></param>
        /// <param name="addNum"></param>
        /// <returns></returns>
        private static int ByteCheck(int baseColor, int addNum)
        {
            // Worked cases with addNum 25: a base of 250 gives 275, which is above 255, so the
            // result is 230 (255 - 25) rather than 255. With addNum -25, a base of 10 gives -15,
            // which is below 0, so the result is 0. Any other sum is returned as is.
            int val = baseColor + addNum;
            if (val > 255)
            {
                baseColor = 255 - addNum;
            }
            else if (val < 0)
            {
                baseColor = addNum > 0 ? addNum : 0;
            }
            else
            {
                baseColor = val;
            }
            return baseColor;
        }

        /// <summary>
        /// True only when the average is strictly above the threshold. An average equal to 128
        /// counts as not bright here, but GetBinaryColor turns it white.
        /// </summary>
        public static bool IsBrightness(Color baseColor, int threshold = 128)
        {
            int total = (baseColor.R + baseColor.G + baseColor.B) / 3;
            return total > threshold;
        }

        public static Color GetBinaryColor(Color baseColor, int threshold = 128)
        {
            // Averages below the threshold become black (0) and all others become white (255),
            // giving a pure black-or-white gray.
            int total = (baseColor.R + baseColor.G + baseColor.B) / 3;
            total = total < threshold ? 0 : 255;
            return Color.FromArgb(255, total, total, total);
        }


        /// <summary>
        /// RGB要素の内、値が高い二つを指定分調整したものを返す
        /// </summary>
        /// <param name="baseColor"></param>
        /// <param name="addNum"></param>
        /// <returns></returns>
        public static Color GetVividColor(Color baseColor, int addNum = 25)
        {

            // The channel names are used as keys so that the two largest values can be matched
            // back to their channels in the switch below.
            var dict = new Dictionary<string, int>
            {
                {"R",baseColor.R },
                {"G",baseColor.G },
                {"B",baseColor.B }
            };

            Byte r = baseColor.R;
            Byte g = baseColor.G;
            Byte b = baseColor.B;
            // OrderByDescending is a stable sort, so ties keep the order R, G, B. For example,
            // (100,100,50) raises R and G to 125 and leaves B at 50.
            var up = dict.OrderByDescending(c => c.Value).Take(2);
            foreach (var color in up)
            {
                switch (color.Key)
                {
                    case "R":
                        // Math.Min caps the sum at 255 before the cast, so the Byte conversion
                        // cannot wrap.
                        r = (Byte)Math.Min(255, color.Value + addNum);
                        break;
                    case "G":
                        g = (Byte)Math.Min(255, color.Value + addNum);
                        break;
                    case "B":
                        b = (Byte)Math.Min(255, color.Value + addNum);
                        break;
                }
            }

            var res = Color.FromArgb(255, r, g, b);
            return res;
        }

        /// <summary>
        /// The integer average is copied into all three channels, so (10,20,31) becomes (20,20,20).
        /// </summary>
        public static Color GetGrayColor(Color baseColor)
        {
            int total = (baseColor.R + baseColor.G + baseColor.B) / 3;
            return Color.FromArgb(255, total, total, total);
        }

        public static Color GetInvertColor(Color baseColor)
        {
            // Color.Empty is returned unchanged rather than being inverted to opaque white.
            if (baseColor == Color.Empty)
                return baseColor;

            //255から画像の輝度を引く(XOR)
            int r = baseColor.R ^ 255;
            // For a byte value, XOR with 255 equals 255 minus the value, so 0 becomes 255 and 200
            // becomes 55.
            int g = baseColor.G ^ 255;
            int b = baseColor.B ^ 255;

            return Color.FromArgb(255, (Byte)r, (Byte)g, (Byte)b);
        }

        public static Color GetPaleRandomColor(Random random)
        {
            // Random.Next(256) returns 0..255, so each channel is uniform over the full byte range
            // and alpha defaults to opaque.
            int r = random.Next(256);
            int g = random.Next(256);
            int b = random.Next(256);
            return Color.FromArgb(r, g, b);
        }
    }
}
