namespace calvaVan.Global {
	/// <summary>
	/// 拡張子
	/// </summary>
	public class Extention {
		/// <summary> .mp4 </summary>
		public static string Mp4 => ".mp4";
	}
}
