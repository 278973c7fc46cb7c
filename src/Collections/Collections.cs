/*
 * Extension helpers for lists, sequences and nested dictionaries: wrap-around index stepping,
 * joining, pair lookup, chunking, console dumps and natural ordering. The natural sorts share one
 * compiled digit regex. MaxDigits finds the longest digit run among all keys. Each key's runs are
 * then left-padded with zeros to that width, so an ordinary string comparison ranks embedded
 * numbers by value.
 */
using calvaVan.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace calvaVan.Collections {
	public static class Collections {
		static Collections() {
			_regex = new Regex(@"\d+", RegexOptions.Compiled);
		}

		private static readonly Regex _regex;

		public static int GetRandom<T>(this IList<T> collection) {
			Random rnd = new Random();
			return rnd.Next(collection.Count);
		}
		/// <summary>
		/// Steps index by direction and wraps past either end instead of clamping: with Count 5,
		/// index 4 and direction 1 give 0, and index 0 with direction -1 gives 4. A negative index
		/// returns 0 at once. With searchKey the index is replaced by item's position, and a null
		/// item returns -1.
		/// </summary>
		public static int GetIndex<T>(this IList<T> collection, int index, int direction, bool searchKey = false, object item = null) {
			if (index < 0) {
				return 0;
			}
			if (searchKey) {
				if (item == null) {
					return -1;
				}
				index = collection.IndexOf((T)item);
			}
			if (index + direction >= 0 && index + direction < collection.Count) {
				return index + direction;
			}
			else {
				if (index + direction >= collection.Count)
					return 0;
				else
					return collection.Count - 1;
			}
		}

		public static void PreviewCollections<T>(this IEnumerable<T[]> source, bool horizontal = false) {

			var i = 0;
			var result = "";
			var lastchar = "";
			if (horizontal) {
				lastchar = ", ";
			}
			else {
				lastchar = "\n";
			}

			// Each call appends one element's first two values, plus the separator unless it is
			// the last, to the shared result, so the last projected value is the whole text; every
			// element needs at least two items.
			result = source.Select((h) => {
				i++;
				result += h[0] + ", " + h[1];
				if (i < source.Count()) {
					result += lastchar;
				}
				return result;
			}).LastOrDefault();

			Console.WriteLine("\nSource are -----------------------");
			Console.WriteLine(result);
			Console.WriteLine("End -----------------------\n\n");
		}

		public static void PreviewCollections(this Dictionary<int, Dictionary<int[], string>> source) {
			Console.WriteLine("-----------------------");
			// Count() forces the lazy Select so its printing lambdas actually run; the inner
			// Select does the same for each nested dictionary.
			source.Select(h => {
				Console.WriteLine(h.Key);
				h.Value.Select(
					c => {
						Console.WriteLine("　　[{0}, {1}] : {2}", c.Key[0], c.Key[1], c.Value);
						return c;
					}).Count();
				return h;
			}).Count();
		}
		public static void RemoveRange(this Dictionary<int, Dictionary<int[], string>> source, int start) {
			// Removes integer keys from Count down to start, inclusive; Remove passes over keys
			// that are absent.
			for (int i = source.Count; i >= 0; i--) {
				if (i < start) {
					return;
				}
				source.Remove(i);
			}
		}
		public static void AddRange(this IDictionary<int, IDictionary<int[], string>> source, int start) {
		}

		public static string Implode<T>(this IList<T> list, string separator) {
			string x = "";
			for (int i = 0; i < list.Count; i++) {
				x += list[i];
				if (i < list.Count - 1) {
					x += separator;
				}
			}
			return x;
		}
		/// <summary>
		/// Matches on the first two elements only and returns the position in enumeration order, or
		/// -1.
		/// </summary>
		public static int IndexOfs(this IEnumerable<int[]> source, int[] search) {
			var i = -1;
			foreach (var item in source) {
				i++;
				if (item[0] == search[0] && item[1] == search[1]) {
					return i;
				}
			}
			return -1;
		}


		public static void ForEach<T1, T2>(this IDictionary<T1, List<T2>> source) {
			source.Select(k => {
				Console.WriteLine(k.Key);
				k.Value.ForEach(v => Console.WriteLine("\t\t" + v));
				return k;
			}).Count();
			Console.WriteLine(source.Keys.Count);
		}


		public static IEnumerable<T> OrderByNatural<T>(this IEnumerable<T> source,
																						Func<T, string> selector,
																						StringComparer stringComparer = null) {
			// Example: keys "file2" and "file10" give a width of 2 and are compared as "file02"
			// and "file10", so file2 sorts first.
			int maxDigits = MaxDigits(source, selector);
			return source.OrderBy(i => _regex.Replace(selector(i), match => match.Value.PadLeft(maxDigits, '0')), stringComparer ?? StringComparer.CurrentCulture);
		}

		public static IEnumerable<T> OrderByDescendingNatural<T>(this IEnumerable<T> source,
																																		Func<T, string> selector,
																																		StringComparer stringComparer = null) {
			int maxDigits = MaxDigits(source, selector);
			return source.OrderByDescending(i => _regex.Replace(selector(i), match => match.Value.PadLeft(maxDigits, '0')), stringComparer ?? StringComparer.CurrentCulture);
		}

		private static int MaxDigits<T>(IEnumerable<T> source, Func<T, string> selector) {
			// An empty source or one without digits makes Max return null, giving 0, and
			// PadLeft(0) leaves digits unchanged.
			return source.SelectMany(i => _regex.Matches(selector(i)).Cast<Match>().Select(digitChunk => (int?)digitChunk.Value.Length)).Max() ?? default;
		}


		public static bool Replace<T>(this IList<T> source, T find, T newitem) where T : class {
			int index = source.IndexOf(find);
			if (index < 0) {
				return false;
			}

			lock (new object()) {
				source[index] = newitem;
			}
			return true;
		}




		public static IEnumerable<T[]> Chunk<T>(this IEnumerable<T> source, int chunkSize = 10) {
			// Groups by position divided by chunkSize: 25 items in chunks of 10 give sizes 10, 10
			// and 5.
			return source.Select((f, i) => new { f, i })
				.GroupBy(g => g.i / chunkSize)
				.Select(g => g.Select(x => x.f).ToArray());
		}
	}
}
