/*
 * Color helpers that lighten or darken by a fixed step chosen from the mean of R, G and B,
 * threshold to black or white, boost the two strongest channels, average to gray, invert each
 * channel, pick a random color, and list the named colors sorted by hue. GetAdjustColor is an
 * extension method, and the rest are called as ordinary static methods. Except for GetColorList
 * and the Color.Empty case of GetInvertColor, results are built with FromArgb from three channels,
 * so they come out opaque whatever the input's alpha.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace calvaVan.Common
{
    public static class UColor
    {
        /// <summary>
        /// 色の輝度から補正後のR～G～B値を求める.
        /// </summary>
        /// <param name="baseColor">対象系</param>
        /// <param name="addNum">色温度</param>
        /// <returns></returns>
        public static Color GetAdjustColor(this Color baseColor, int addNum = 25)
        {
            // Integer mean: (200+180+100)/3 = 160 is above 128, so addNum 25 becomes -25 and the
            // color darkens; a mean of exactly 128 lightens.
            int average = (baseColor.R + baseColor.G + baseColor.B) / 3;
            // Only the sign of the step depends on brightness, and the same step is applied to all
            // three channels.
            addNum = average > 128 ? addNum * -1 : addNum;  //高輝度側の場合は暗く補正する.

            return Color.FromArgb(ByteCheck(baseColor.R, addNum), ByteCheck(baseColor.G, addNum), ByteCheck(baseColor.B, addNum));
        }

        private static int ByteCheck(int baseColor, int addNum)
        {
            // If the sum is in range, it is returned, as with 100+25 = 125. Above 255, the result
            // is 255 minus the step, so 240+25 gives 230. Below 0 with a negative step, the result
            // is 0, so 10-25 gives 0.
            int temp = baseColor + addNum;
            if (temp > byte.MaxValue)
            {
                baseColor = 255 - addNum;
            }
            else if (temp < byte.MinValue)
            {
                baseColor = addNum > 0 ? addNum : 0;
            }
            else
            {
                baseColor = temp;
            }
            return baseColor;
        }

        /// <summary>
        /// 閾値の判定によるグレースケール
        /// </summary>
        /// <param name="baseColor">対象色</param>
        /// <param name="threshold">閾値</param>
        /// <returns></returns>
        public static Color GetBinaryColor(Color baseColor, int threshold = 128)
        {
            int average = (baseColor.R + baseColor.G + baseColor.B) / 3;
            // With the default threshold, a mean of 127 gives black and a mean of 128 gives white.
            average = average < threshold ? 0 : 255;
            return Color.FromArgb(average, average, average);
        }

        /// <summary>
        /// 色調補正
        /// </summary>
        /// <param name="baseColor"></param>
        /// <param name="addNum"></param>
        /// <returns></returns>
        public static Color GetVividColor(Color baseColor, int addNum = 25)
        {
            var dic = new Dictionary<string, int> {
                {"R", baseColor.R},
                {"G", baseColor.G},
                {"B", baseColor.B}
            };

            byte r = baseColor.R;
            byte g = baseColor.G;
            byte b = baseColor.B;

            // Raises the two largest channels and leaves the smallest alone: (200, 100, 50) with
            // step 25 becomes (225, 125, 50), and 250 would stop at 255.
            var temp = dic.OrderByDescending(c => c.Value).Take(2);
            foreach (var t in temp)
            {
                switch (t.Key)
                {
                    case "R":
                        r = (byte)Math.Min(255, t.Value + addNum);
                        break;
                    case "G":
                        g = (byte)Math.Min(255, t.Value + addNum);
                        break;
                    case "B":
                        b = (byte)Math.Min(255, t.Value + addNum);
                        break;
                }
            }

            var color = Color.FromArgb(r, g, b);

            return color;
        }

        /// <summary>
        /// RGBの平均値からグレースケールの色を作成する.
        /// </summary>
        /// <param name="baseColor"></param>
        /// <returns></returns>
        public static Color GetGrayColor(Color baseColor)
        {
            // An unweighted mean rather than a luminance formula, so pure red (255, 0, 0) becomes
            // (85, 85, 85).
            int gray = (baseColor.R + baseColor.G + baseColor.B) / 3;
            return Color.FromArgb(gray, gray, gray);
        }

        /// <summary>
        /// Color型の値に対し、255でXOR演算を行った結果のバイト値から新しいColorを作成する. 
        /// </summary>
        /// <param name="baseColor"></param>
        /// <returns></returns>
        public static Color GetInvertColor(Color baseColor)
        {
            // Color.Empty is returned as it is, so it stays Empty instead of becoming white.
            if (baseColor == Color.Empty)
            {
                return baseColor;
            }
            // XOR with 255 equals 255 minus the channel, so 30 becomes 225.
            var r = (int)baseColor.R ^ 255;
            var g = (int)baseColor.G ^ 255;
            var b = (int)baseColor.B ^ 255;
            return Color.FromArgb((byte)r, (byte)g, (byte)b);
        }

        /// <summary>
        /// ランダムで生成した色を返す.
        /// </summary>
        /// <param name="random"></param>
        /// <returns></returns>
        public static Color GetPaleRandomColor(Random random)
        {
            // Next(256) gives 0 to 255 inclusive for each channel, so the whole range, dark colors
            // included, is possible.
            int colorR = random.Next(256);
            int colorG = random.Next(256);
            int colorB = random.Next(256);
            return Color.FromArgb(colorR, colorG, colorB);
        }

        /// <summary>
        /// Color型の値でかつ、不透明度 255　の値からグラデーションを定義したListを作成する.
        /// </summary>
        /// <returns>Color().ToList()</returns>
        public static List<Color> GetColorList()
        {
            // Color's public static properties are its named colors such as Red; Transparent, with
            // alpha 0, is removed by the filter.
            var list = typeof(Color)
                .GetProperties(BindingFlags.Static | BindingFlags.Public)
                .Select(p => Color.FromName(p.Name))
                .Where(c => c.A == 255).ToList();
            // Ordered by hue alone: grays have hue 0 and sit among the reds, and List.Sort does
            // not keep any fixed order between equal hues.
            list.Sort((left, right) => left.GetHue().CompareTo(right.GetHue()));
            return list;
        }
    }
}
