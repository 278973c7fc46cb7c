/*
 * Exercises the library's static helpers through xUnit facts, mostly by comparing exact outputs
 * for small fixed inputs. The helpers covered are timers and clock text, natural ordering and list
 * helpers, string, colour, encryption, size and geometry helpers, and the undo/redo History
 * collection. Episode and Kind give the reflection helpers a property and an enum field with and
 * without a Description attribute. Several checks call two classes that expose the same helper
 * with the same expected values. The History fact depends on call order, because each Add, Back
 * and Next moves one shared cursor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using calvaVan.Collections;
using calvaVan.Common;
using calvaVan.Items;
using Xunit;

// The library keeps paths, caches and forms in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace calvaVan.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// Only Title has a Description; ViewProp output lists Title before No, in declaration
        /// order.
        /// </summary>
        public class Episode
        {
            [Description("題名")]
            public string Title { get; set; }
            public int No { get; set; }
        }

        /// <summary>
        /// Other has no Description, so GetFieldDescription gives an empty string for it.
        /// </summary>
        private enum Kind
        {
            [Description("動画")] Movie,
            Other,
        }

        [Fact]
        public void StopWatch_Time()
        {
            Apps.StopWatch.Start();
            // Sleeping 20 ms guarantees at least 0.02 seconds; Display must be whole digits
            // followed only by the fixed suffix.
            Thread.Sleep(20);
            var time = Apps.StopWatch.Stop();
            Assert.True(time.TotalSeconds >= 0.02);
            Assert.Matches(@"^\d+ミリ秒$", time.Display);

            // Common.StopWatch nests: each Stop ends the latest Start.
            Common.StopWatch.Start();
            // The outer watch starts before this 30 ms sleep and the inner one after it, so outer
            // must be the longer.
            Thread.Sleep(30);
            Common.StopWatch.Start();
            var inner = Common.StopWatch.Stop();
            var outer = Common.StopWatch.Stop();
            Assert.True(outer.TotalSeconds >= 0.03 && outer.TotalSeconds > inner.TotalSeconds);
            Assert.EndsWith("ミリ秒", outer.ToString());

            // Passing true includes seconds and false stops at minutes; both carry a one-character
            // weekday in parentheses.
            Assert.Matches(@"^\d{4}/\d{2}/\d{2}\([日月火水木金土]\) \d{2}:\d{2}:\d{2}$", Apps.Time.GetNow(true));
            Assert.Matches(@"^\d{4}/\d{2}/\d{2}\([日月火水木金土]\) \d{2}:\d{2}$", Apps.Time.GetNow(false));
        }

        [Fact]
        public void Collection_Helpers()
        {
            // Numbers inside names compare numerically, so ep2 sorts before ep10. The sort leaves
            // names in its original order, as the later assertion on names shows.
            var names = new List<string> { "ep10", "ep2", "ep1" };
            Assert.Equal(new[] { "ep1", "ep2", "ep10" }, Collection.OrderByNatural(names, s => s));
            Assert.Equal(new[] { "ep10", "ep2", "ep1" }, Collection.OrderByDescendingNatural(names, s => s));
            Assert.Equal(new[] { "ep1", "ep2", "ep10" }, Collections.Collections.OrderByNatural(names, s => s));

            // 25 items in chunks of 10 give 10, 10, 5, with the last chunk holding the remainder.
            // Collection yields lists (Count) and Collections.Collections yields arrays (Length).
            Assert.Equal(new[] { 10, 10, 5 }, Collection.Chunk(Enumerable.Range(0, 25), 10).Select(c => c.Count));
            Assert.Equal(new[] { 3, 3, 1 }, Collections.Collections.Chunk(Enumerable.Range(0, 7), 3).Select(c => c.Length));
            Assert.Equal(new[] { 3, 4, 5 }, Collection.GetRange(5, 3));

            // Replace returns whether anything matched. The predicate overload puts EP where ep1
            // stood, at index 2.
            Assert.True(Collection.Replace(names, "ep2", "ep02"));
            Assert.False(Collections.Collections.Replace(names, "none", "x"));
            Assert.True(Collection.Replace(names, "EP", s => s == "ep1"));
            Assert.Equal(new[] { "ep10", "ep02", "EP" }, names);
            Assert.Equal("ep10, ep02, EP", Collection.Implode(names, ", "));
            Assert.Equal("ep10/ep02/EP", Collections.Collections.Implode(names, "/"));

            // Only checked as a permutation: sorting must give back 0 to 49, each value once.
            var shuffled = Collection.GetRandom(Enumerable.Range(0, 50)).ToList();
            Assert.Equal(Enumerable.Range(0, 50), shuffled.OrderBy(i => i));

            var episodes = new List<Episode> { new Episode { Title = "b", No = 10 }, new Episode { Title = "a", No = 9 } };
            // $No and $Title are filled from each item, and items are ordered by No. No 9 comes
            // before 10, so "9:a" comes first.
            Assert.Equal(new[] { "9:a", "10:b" }, Collection.ReplaceProperties(episodes, "$No:$Title", "No"));
            Assert.Single(Collection.GetRelationItem(episodes, episodes[0], "Title"));
            Assert.Equal("a.mp4", new Common.PathInfo("a.mp4").ReplaceProperty("$NameOnly$Extention"));

            // Indexes wrap at both ends.
            Assert.Equal(0, Collection.GetIndex(names, 2, 1));
            Assert.Equal(2, Collections.Collections.GetIndex(names, 0, -1));
            Assert.Equal(1, Collections.Collections.IndexOfs(new[] { new[] { 0, 1 }, new[] { 2, 3 } }, new[] { 2, 3 }));
        }

        [Fact]
        public void String_Colour_And_Small_Helpers()
        {
            // The object[] extension skips null and empty entries, while StringUtility.Combine
            // keeps the empty one and gives "a,,b".
            Assert.Equal("a,b", new object[] { "a", null, "", "b" }.Combine(","));
            Assert.Equal("a,,b", StringUtility.Combine(new[] { "a", "", "b" }, ","));
            Assert.Equal("x-1", UString.Combine("{0}-{1}", new object[] { "x", 1 }));
            Assert.Equal("---", UString.Repeat('-', 3));
            Assert.Equal("-", StringUtility.Repeat('-', 0));
            // The text holds exactly two backslashes, so the default comparison passes and GTR,
            // needing more than 2, fails.
            Assert.True(UString.ContainsCount(@"a\b\c", '\\', 2));
            Assert.False(StringUtility.ContainsCount(@"a\b\c", '\\', 2, StringUtility.Compare.GTR));
            // The match ignores case.
            Assert.True(UString.Contains("Hello", "hell"));
            Assert.Equal(@"a\b", UString.Backslash("a/b"));
            Assert.Equal("a/b", StringUtility.Slash(@"a\b"));
            Assert.True(UString.IsGuid(Guid.NewGuid().ToString()));
            Assert.Equal("日本", UString.ConvertEncoding("日本", Encoding.UTF8));

            // Dark colours get lighter, bright ones darker.
            Assert.Equal(Color.FromArgb(125, 125, 125), Color.FromArgb(100, 100, 100).GetAdjustColor(25));
            Assert.Equal(Color.FromArgb(175, 175, 175), ColorUtility.GetAdjustColor(Color.FromArgb(200, 200, 200)));
            Assert.Equal(Color.FromArgb(125, 175, 50), UColor.GetVividColor(Color.FromArgb(100, 150, 50)));
            // 250 + 25 is capped at 255 rather than reaching 275.
            Assert.Equal(Color.FromArgb(255, 145, 40), UColor.GetVividColor(Color.FromArgb(250, 120, 40)));
            Assert.Equal(Color.FromArgb(255, 25, 0), ColorUtility.GetVividColor(Color.Red));
            // Inverting gives 255 − 200 = 55. Grey 128 becomes white, and the grey of 50, 100, 150
            // is their average, 100.
            Assert.Equal(Color.FromArgb(55, 55, 55), ColorUtility.GetInvertColor(Color.FromArgb(200, 200, 200)));
            Assert.Equal(Color.FromArgb(255, 255, 255), UColor.GetBinaryColor(Color.FromArgb(128, 128, 128)));
            Assert.Equal(Color.FromArgb(100, 100, 100), UColor.GetGrayColor(Color.FromArgb(50, 100, 150)));
            Assert.True(ColorUtility.IsBrightness(Color.White));

            // A string cannot become an Episode, so null comes back.
            Assert.Null(((object)"text").ToObject<Episode>());
            Assert.Equal(6, MathEx.Gcd(54, 24));
            Assert.Equal(0xCBF43926u, new CRC32().Calc(Encoding.ASCII.GetBytes("123456789")));

            // Decoding with the same password restores the text, and input that cannot be decoded
            // comes back unchanged rather than throwing.
            var secret = Encrypt.Encode("録画", "pw");
            Assert.NotEqual("録画", secret);
            Assert.Equal("録画", Encrypt.Decode(secret, "pw"));
            Assert.Equal("not base64!", Encrypt.Decode("not base64!", "pw"));
            Assert.Equal(64, Encrypt.GeneratePassWord().Length);

            // 1536 = 1.5 × 1024 gives "1.5KB", while 1000 stays below 1024 and keeps the Byte
            // unit. GeParcent(1, 4) is 25.
            Assert.Equal("1.5KB", FileSize.Calculation(1536).ToString());
            Assert.Equal("1000Byte", FileSize.Calculation(1000).Display);
            Assert.Equal(25, FileSize.GeParcent(1, 4));

            Assert.Equal("動画", Kind.Movie.GetFieldDescription());
            Assert.Equal(string.Empty, Kind.Other.GetFieldDescription());
            Assert.Equal("題名", typeof(Episode).GetProperty("Title").GetPropDescription());
            var episode = new Episode { Title = "a", No = 1 };
            // Each property becomes "Name => value", and the lines are joined by
            // Environment.NewLine.
            Assert.Equal("Title => a" + Environment.NewLine + "No => 1", episode.ViewProp(true));
            Assert.Equal("a", episode.Clone().Title);

            // (200−100)/2 = 50 and (100−50)/2 = 25. A 50×50 size in a 10×10 rectangle gives the
            // origin, not (10−50)/2 = −20.
            Assert.Equal(new Point(50, 25), Rect.GetCenter_Container(new Size(200, 100), new Size(100, 50)));
            Assert.Equal(new Point(0, 0), Rect.GetCenter_Screen_Adjust(new Rectangle(0, 0, 10, 10), new Size(50, 50)));
            // Both sizing helpers keep the 2:1 ratio, so 200×100 becomes 100×50. 1280 × 9 / 16 =
            // 720, and the Bitmap overload reads the image's own size.
            Assert.Equal(new Size(100, 50), Rect.GetSizeFixedWidth(new Size(200, 100), 100));
            Assert.Equal(new Size(100, 50), Rect.GetScalingSize(new Size(200, 100), new Size(100, 100)));
            Assert.Equal(720, Rect.CalculationFromRatio(1280));
            using (var bmp = new Bitmap(400, 200))
                Assert.Equal(new Size(100, 50), Rect.GetScalingSize(bmp, new Size(100, 100)));
        }

        [Fact]
        public void History_Undo_Redo()
        {
            // The constructor's "a" is already the current entry, so adding "a" leaves Count at 1.
            var history = new History<string>("a");
            history.Add("a");
            Assert.Equal(1, history.Count);
            history.Add("b");
            history.Add("c");
            // Back from c lands on b; Next at the newest entry returns false and stays on c.
            Assert.True(history.Back());
            Assert.Equal("b", history.GetValue());
            Assert.True(history.Next());
            Assert.False(history.Next());
            Assert.Equal("c", history.GetValue());

            // A new entry after going back drops what could have been redone.
            history.Back();
            history.Back();
            history.Add("d");
            Assert.Equal(new[] { "a", "d" }, history.GetItems());
            Assert.False(history.Next());

            // The same text as the current entry is not added again.
            history.Add("d");
            Assert.Equal(2, history.Count);

            // Past Max the oldest entry goes; in LimitMode adding stops instead.
            history.Max = 2;
            // The list holds a and d with Max 2, so adding e drops a.
            history.Add("e");
            Assert.Equal(new[] { "d", "e" }, history.GetItems());
            var limited = new History<int> { Max = 3, LimitMode = true };
            // The fourth Add is ignored, and CanAdd then reports false.
            for (int i = 1; i <= 4; i++) limited.Add(i);
            Assert.Equal(new[] { 1, 2, 3 }, limited.GetItems());
            Assert.False(limited.CanAdd);
            // Adding null throws.
            Assert.Throws<Exception>(() => new History<string>().Add(null));
            // Removing the first entry leaves the cursor on the next one.
            var removed = new History<string>("x");
            removed.Add("y");
            removed.Remove(0);
            removed.Add("z");
            Assert.Equal(new[] { "y", "z" }, removed.GetItems());

            // After Reset, ToString reports d, the first of the remaining entries d and e.
            history.Reset();
            Assert.Equal("d", history.ToString());
        }
    }
}
