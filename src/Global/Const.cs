/*
 * Application-wide constants: an enum of hot key codes, the startup folder, an encoding name,
 * newline and tab strings, and a map from each day of the week to its one-character Japanese name.
 */
using System;
using System.Collections.Generic;
using calvaVan.Common;

namespace calvaVan.Global {
	public sealed class Const {

		public enum HotKeys {
			None = 0x00000,
			Open = 131151,
			Copy = 131139,
			Cut = 131160,
			Paste = 131158,
			Undo = 131162,
			Redo = 131161,
			Save = 131155,
			Print = 131152,
			Close = 131159,
			Quit = 131153,
		}

		static Const() {
		}

		public static string UID => PathInfo.GetUID();

		// アプリケーションのフォルダ
		public static string Current => SystemPath.Current;

		// UTF8
		public static string InternalEncoding
			=> "utf-8";
		// <CR><LF>
		public static string CRLF => Environment.NewLine;
		// <Tab>
		public static string TAB => "\t";

		//  DayOfWeek
		public static Dictionary<DayOfWeek, string> DayOfWeek {
			get {
				// A new dictionary is built on each read, so a caller that edits the result
				// affects no other caller.
				var dictionary = new Dictionary<DayOfWeek, string>()
				{
					{ System.DayOfWeek.Sunday,"日"},
					{ System.DayOfWeek.Monday,"月"},
					{ System.DayOfWeek.Tuesday,"火"},
					{ System.DayOfWeek.Wednesday,"水"},
					{ System.DayOfWeek.Thursday,"木"},
					{ System.DayOfWeek.Friday,"金"},
					{ System.DayOfWeek.Saturday ,"土"}
				};
				return dictionary;
			}
		}
	}
}
