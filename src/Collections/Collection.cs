/*
 * Extension helpers for sequences and lists: dropping empty strings, inclusive ranges, joining,
 * grouped and natural sorting, in-place replacement, chunking, shuffling, reflection-based
 * property matching and templating, and wrap-around index stepping. The natural sorts share one
 * compiled digit-run regex. They scan the whole source for the longest digit run before sorting,
 * so the source is enumerated twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace calvaVan.Collections {
	public static class Collection {
		private static readonly Regex _regex;
		static Collection() {
			_regex = new Regex(@"\d+", RegexOptions.Compiled);
		}

		/// <summary>
		/// 空の要素を取り除きます.
		/// </summary>
		/// <param name="list"></param>
		/// <returns></returns>
		public static IEnumerable<string> Trim(this IEnumerable<string> list) {
			foreach (var item in list) {
				if (!string.IsNullOrEmpty(item))
					yield return item;
			}
		}

		/// <summary>
		/// 指定した範囲の連番を返します.
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <returns></returns>
		public static IEnumerable<int> GetRange(int from, int to) {
			// The bounds are swapped when given in reverse, and both ends are included, so
			// GetRange(5, 3) yields 3, 4, 5.
			var start = Math.Min(from, to);
			var end = Math.Max(from, to);
			foreach (var item in Enumerable.Range(start, end - start + 1)) {
				yield return item;
			}
		}

		/// <summary>
		/// 区切り文字で連結します.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list"></param>
		/// <param name="separator"></param>
		/// <returns></returns>
		public static string Implode<T>(this IList<T> list, string separator) {
			// The separator goes only between items: [1, 2, 3] with "," gives "1,2,3", and an
			// empty list gives an empty string.
			var buffer = string.Empty;
			for (var i = 0; i < list.Count; i++) {
				buffer += list[i].ToString();
				if (i < list.Count - 1)
					buffer += separator;
			}
			return buffer;
		}

		#region ソート
		public static IEnumerable<T1> OrderByThenBy<T1, T2>(this IEnumerable<T1> source,
			Func<T1, T2> selector1, Func<T1, T2> selector2, bool descending1 = false) {

			// Groups are emitted in ascending key order. descending1 sets only the direction of
			// the natural sort inside each group.
			return source
				.GroupBy(selector1)
				.OrderBy(g => g.Key)
				.SelectMany(g => descending1 ? g.OrderByDescendingNatural(selector2) : g.OrderByNatural(selector2));
		}

		public static IEnumerable<T1> OrderByThenBy<T1, T2>(this IEnumerable<T1> source,
			Func<T1, T2> selector1, Func<T1, T2> selector2, bool descending1, bool descending2) {
			var groups = source.GroupBy(selector1);
			return (descending1 ? groups.OrderByDescending(g => g.Key) : groups.OrderBy(g => g.Key))
				.SelectMany(g => descending2 ? g.OrderByDescendingNatural(selector2) : g.OrderByNatural(selector2));
		}
		#endregion

		#region 自然順でソート
		public static IOrderedEnumerable<T1> OrderByNatural<T1, T2>(this IEnumerable<T1> source, Func<T1, T2> selector, StringComparer? stringComparer = null) {
			// Every digit run is left-padded with zeros to the longest run found, so numbers
			// compare by value. For keys "a2" and "a10" the width is 2, giving "a02" and "a10".
			int maxDigits = MaxDigits(source, selector);
			return source.OrderBy(i => _regex.Replace(selector.Invoke(i).ToString(), match => match.Value.PadLeft(maxDigits, '0')),
				stringComparer ?? StringComparer.CurrentCulture);
		}

		public static IOrderedEnumerable<T1> OrderByDescendingNatural<T1, T2>(this IEnumerable<T1> source, Func<T1, T2> selector, StringComparer? stringComparer = null) {
			int maxDigits = MaxDigits(source, selector);
			return source.OrderByDescending(i => _regex.Replace(selector.Invoke(i).ToString(), match => match.Value.PadLeft(maxDigits, '0')),
				stringComparer ?? StringComparer.CurrentCulture);
		}

		/// <summary>
		/// Max over nullable ints is null for an empty source or one with no digits, which becomes
		/// 0; padding to width 0 leaves keys unchanged.
		/// </summary>
		private static int MaxDigits<T, T2>(IEnumerable<T> source, Func<T, T2> predicate)
			=> source.SelectMany(i => _regex.Matches(predicate.Invoke(i).ToString()).Cast<Match>().Select(digitChunk => (int?)digitChunk.Value.Length)).Max() ?? 0;

		#endregion

		#region 置き換え
		/// <summary>
		/// ある値を置き換えます.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source"></param>
		/// <param name="oldItem"></param>
		/// <param name="newItem"></param>
		public static bool Replace<T>(this IList<T> source, T oldItem, T newItem) where T : class {
			// Only the first equal element is replaced; a missing item returns false and leaves
			// the list unchanged.
			int i = source.IndexOf(oldItem);
			if (i < 0) {
				return false;
			}
			lock (source) {
				source[i] = newItem;
			}
			return true;
		}

		public static bool Replace<T>(this IList<T> source, T newItem, Predicate<T> predicate) where T : class {
			// Searches a copy for the first match, then replaces the first element equal to it; no
			// match returns false.
			T? find = source.ToList().Find(predicate);
			return find != null && Replace(source, find, newItem);
		}
		#endregion

		/// <summary>
		/// 指定したサイズでリストを分割します.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source"></param>
		/// <param name="chunkSize"></param>
		/// <returns></returns>
		public static IEnumerable<List<T>> Chunk<T>(this IEnumerable<T> source, int chunkSize = 10) {
			// Items are grouped by position divided by chunkSize, so 25 items at size 10 give
			// lists of 10, 10 and 5.
			return source
				.Select((f, i) => new { f, i })
				.GroupBy(g => g.i / chunkSize)
				.Select(g => g.Select(x => x.f).ToList());
		}

		public static IEnumerable<T> GetRandom<T>(this IEnumerable<T> collection) {
			return collection.OrderBy(ri => Guid.NewGuid());
		}

		public static IEnumerable<T> GetRelationItem<T>(this IEnumerable<T> collection, T item, string name) {
			// A missing property leaves value null, so nothing matches; otherwise elements whose
			// same property equals the item's value are returned.
			var pi = typeof(T).GetProperty(name);
			var value = pi?.GetValue(item);
			return collection.Where(x => value != null && pi.Equals(x, value));
		}

		public static bool Equals<T>(this PropertyInfo pi, T x, object value) {
			var source = pi.GetValue(x);
			return source != null && source.Equals(value);
		}

		public static IEnumerable<string> ReplaceProperties<T>(this IEnumerable<T> collection, string text, string? keyName = null) {
			var orderKey = keyName != null ? typeof(T).GetProperty(keyName) : null;
			// An unknown keyName leaves the order unchanged.
			if (orderKey != null) collection = collection.OrderByNatural(f => $"{orderKey.GetValue(f)}");
			return collection.Select(f => ReplaceProperty(f, text));
		}

		/// <summary>
		/// Each "$Name" is replaced by the property value as text, longer names first, so "$Name"
		/// does not cut into "$NameOnly". A null value becomes an empty string.
		/// </summary>
		public static string ReplaceProperty<T>(this T obj, string text) {
			var ps = typeof(T).GetProperties().OrderByDescending(p => p.Name.Length).ToList();
			var buffer = text;
			ps.ForEach(p => {
				buffer = buffer.Replace("$" + p.Name, $"{p.GetValue(obj)}");
			});
			return buffer;
		}

		public static int GetRandomIndex<T>(this IList<T> collection) {
			var r = new Random();
			// Yields 0 to Count - 1, and 0 for an empty list.
			return r.Next(collection.Count);
		}

		public static int GetIndex<T>(this IList<T> collection, int index, int direction, bool findItem = false, object? item = null) {
			if (collection.Count() == 0) return 0;
			if (index < 0) return 0;

			if (findItem) {
				if (item == null) return -1;
				index = collection.IndexOf((T)item);
			}

			// A step past either end goes to the other end, not by modulo. With 5 items, index 4
			// and direction 1 gives 0; index 0 and direction -1 gives 4; index 3 and direction 5
			// also gives 0.
			if (index + direction >= 0 && index + direction < collection.Count)
				return index + direction;

			return index + direction >= collection.Count ? 0 : collection.Count - 1;
		}

		/// <summary>
		/// ItemsOurceがClearするから、勝手にする.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source"></param>
		/// <param name="action"></param>
		/// <returns></returns>
		public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action) {
			// The original source is returned, not the copy, so a lazy source runs again for
			// whoever reads the result.
			source.ToList().ForEach(action);
			return source;
		}
	}
}
