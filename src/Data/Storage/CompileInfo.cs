using IxbeZo.Utils;
using System.Reflection;

namespace IxbeZo.Data.Storage {
	/// <summary>
	/// ビルド時にアセンブリへ埋め込まれた情報.
	/// </summary>
	public sealed class CompileInfo {
		/// <summary>
		/// アプリケーションのタイトル(AssemblyTitle). メッセージボックスの見出しに使う.
		/// </summary>
		public string Title {
			get { return CommonUtils.GetAssemblyAttribute<AssemblyTitleAttribute>(x => x.Title); }
		}
	}
}
