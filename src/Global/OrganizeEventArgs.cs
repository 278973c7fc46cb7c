/*
 * An empty event-data subtype of ProgressEventArgs, and an invoker that adds a ProgressChanged
 * event typed for it.
 */
namespace calvaVan.Global {
	/// <summary>
	/// <see cref="Global.OrganizeProgressInvoker.ProgressChanged"/> イベント データを宣言します.
	/// </summary>
	public class OrganizeEventArgs : ProgressEventArgs {
		public OrganizeEventArgs() { }
	}

	public delegate void OrganizeProgressEventHandler(OrganizeEventArgs e);

	/// <summary>
	/// <see cref="OnProgressChanged(OrganizeEventArgs)"/> イベントを呼び出します.
	/// </summary>
	public class OrganizeProgressInvoker : ProgressInvoker {
		/// <summary>
		/// This event is separate from the base ProgressChanged; only
		/// OnProgressChanged(OrganizeEventArgs) raises it.
		/// </summary>
		public event OrganizeProgressEventHandler? ProgressChanged;

		public void OnProgressChanged(OrganizeEventArgs e)
			=> ProgressChanged?.Invoke(e);
	}
}
