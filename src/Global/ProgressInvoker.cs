/*
 * Bundles three events: progress, HTTP state and process output data. Each is raised by its
 * matching On method, which does nothing while no handler is attached.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.CompilerServices;

namespace calvaVan.Global {
	public delegate void ProgressEventHandler(ProgressEventArgs e);
	public delegate void HttpEventHandler(HttpStateEventArgs e);

	/// <summary>
	/// <see cref="OnProgressChanged(ProgressEventArgs)"/> <see cref="OnHttpStateChanged(HttpStateEventArgs)"/> <see cref="OnDataReceived(object, DataReceivedEventArgs)"/> イベントを呼び出します.
	/// </summary>
	public class ProgressInvoker {
		public event ProgressEventHandler? ProgressChanged;
		public event HttpEventHandler? HttpStateChanged;
		public event DataReceivedEventHandler? DataReceived;

		private readonly string? _caller;
		/// <summary>
		/// Without an explicit argument, the compiler supplies the source file path of the
		/// constructing call.
		/// </summary>
		public ProgressInvoker([CallerFilePath] string? caller = null) { _caller = caller; }

		public void OnHttpStateChanged(HttpStateEventArgs e)
			=> HttpStateChanged?.Invoke(e);
		public void OnProgressChanged(ProgressEventArgs e)
			=> ProgressChanged?.Invoke(e);
		public void OnDataReceived(object sender, DataReceivedEventArgs e) 
			=> DataReceived?.Invoke(sender, e);

		~ProgressInvoker() {
		}
	}
}
