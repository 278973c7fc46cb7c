using System;
using System.Net;
using System.Net.Http;

namespace calvaVan.Global {
	/// <summary>
	/// <see cref="Global.ProgressInvoker.HttpStateChanged"/> イベント データを宣言します.
	/// </summary>
	public class HttpStateEventArgs : ProgressEventArgs {
		/// <summary>
		/// Method, Host and Path start null, StatusCode starts at Continue and Date at its default
		/// until the sender fills them.
		/// </summary>
		public HttpStateEventArgs() { }

		/// <summary>
		/// Http メソッドを取得/設定します.
		/// </summary>
		public HttpMethod? Method {
			get;
			set;
		}

		/// <summary>
		/// HTTP ステータスを取得/設定します.
		/// </summary>
		public HttpStatusCode StatusCode {
			get;
			set;
		} = HttpStatusCode.Continue;

		/// <summary>
		/// リクエスト日時を取得/設定します.
		/// </summary>
		public DateTime Date {
			get;
			set;
		}

		/// <summary>
		/// Http サーバー名を取得/設定します.
		/// </summary>
		public string? Host {
			get;
			set;
		}

		/// <summary>
		/// Http フルパスを取得/設定します.
		/// </summary>
		public string? Path {
			get;
			set;
		}
	}
}
