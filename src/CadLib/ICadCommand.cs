namespace IxbeZo.CadLib
{
	/// <summary>
	/// 図面データ変更コマンドインターフェース
	/// </summary>
	/// <remarks>
	/// このインターフェースは、図面データを変更する操作に対して使用する.
	/// public メソッドは、外部より呼び出される Undo/Redo 操作以外使わない.
	/// </remarks>
	public interface ICadCommand
	{
		/// <summary>
		/// コマンドのメッセージを取得する.
		/// </summary>
		/// <returns>
		/// メッセージ
		/// メッセージは、操作履歴のタイトルに表示される。
		/// </returns>
		string getMessage();

		/// <summary>
		/// コマンドを実行する.
		/// このメソッドは、インスタンス化されたクラスから直接呼び出さない。
		/// 必要に応じて、CadUndoManager から呼び出される.
		/// </summary>
		void invoke();

		/// <summary>
		/// コマンドを元に戻す.
		/// このメソッドは、インスタンス化されたクラスから直接呼び出さない。
		/// 必要に応じて、CadUndoManager から呼び出される.
		/// </summary>
		void undo();

		/// <summary>
		/// コマンドをやり直す.
		/// このメソッドは、インスタンス化されたクラスから直接呼び出さない。
		/// 必要に応じて、CadUndoManager から呼び出される.
		/// </summary>
		void redo();
	}
}
