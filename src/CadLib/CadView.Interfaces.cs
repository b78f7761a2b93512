/*
 * Declares the nested contracts used by CadView: interfaces that operation objects implement to
 * receive mouse events, build context menus, report a bounding rectangle or hear of a floor
 * switch, a status enum and callback through which a sub-operation reports its end together with
 * its BaseOp, delegate types for drawing and change notifications, and the snap kinds.
 */
using Fluent;
using IxbeZo.Data;
using IxbeZo.Properties;
using NLog;
using System;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json;
using System.Windows.Xps;
using NLog.Layouts;
using NLog.Targets;
using System.Web.UI.WebControls;
using System.Net.Http;

namespace IxbeZo.CadLib {
	/// <summary>
	/// CadCanvas.xaml の相互作用ロジック
	/// </summary>
	public partial class CadView : UserControl {

        /// <summary>
        /// Command holding a message and the figure it acts on, both handed straight to the
        /// CadCommand base constructor.
        /// </summary>
        private class BihinEditCommand : CadCommand {
            public BihinEditCommand( string message, CadFigure fig ) : base( message, fig ) { }
            public override void execCommand() {
                throw new NotImplementedException();
            }
        }


        /// <summary>
        /// Each mouse hook takes no arguments, so the pointer position and button state must come
        /// from state the implementing operation holds or reads itself.
        /// </summary>
        private interface IOperation {
			void leftButtonDown();		// マウス左ボタンダウン
			void rightButtonDown();		// マウス右ボタンダウン
			void leftButtonUp();		// マウス左ボタンアップ
			void rightButtonUp();		// マウス右ボタンアップ
			void mouseMove();			// マウス移動
			void leftDrag();			// マウス左ドラッグ
			void rightDrag();			// マウス右ドラッグ
		}

		/// <summary>
		/// contextMenu receives the event source and builds the menu, and menuOpen then gets that
		/// menu to adjust before it is shown.
		/// </summary>
		private interface IContextMenu {
			ContextMenu contextMenu( Object source );	// コンテキストメニューを作成して返却する
			void menuOpen( ContextMenu cm );			// コンテキストメニューを開く前に呼ばれる
			bool isMenuVisible();						// コンテキストメニューを開くかどうかを返却する
		}

		private interface IViewBound {
			Rect getBound();		// 矩形範囲を返却する
		}

		private interface INotifyPreFloorChange {
			void preFloorChange( CadFigure newFig );	// X階編集用の間取図に切り替わる前に呼び出される。
		}

        /// <summary>
        /// サブ操作クラスのインタフェース
        /// </summary>
        public interface ISubOp {
            /// <summary>
            /// Passing the finished BaseOp lets one receiver tell apart several sub-operations that
            /// report through the same callback.
            /// </summary>
            void result(OpStatus status, BaseOp op);		// 終了
        }

		/// <summary>
		/// Back differs from Cancel by asking to step back once rather than abandon the whole
		/// operation.
		/// </summary>
		public enum OpStatus {	// サブ操作の終了ステータス
			OK,					//	OK
			Cancel,				//	キャンセル
			Back,				//	1つ前に戻る
		}

		/// <summary>
		/// 壁面を選択した時に呼ばれるコールバック
		/// </summary>
		public delegate void SelectCallback();

		/// <summary>
		/// 判り図上に描画する処理
		/// </summary>
		/// <param name="dc">描画コンテキスト</param>
		/// <param name="rect">画面上のビューポートの矩形</param>
		/// <param name="tf">判り用から画面への変形</param>
		public delegate void CadViewDrawing( DrawingContext dc, Rect rect, Transform tf, Matrix imt );

		public delegate void ChangeModuleDelegate( int moduNum );
		public delegate void ChangeStateCallback();

        public delegate void BihinSizeChangedDelegate(int width,int height);

		public delegate void FloorCheckCallback( int seq );
		public delegate void FloorReloadCallback();

		/// <summary>
		/// マグネット線濃淡ボタンを押したときに呼ばれるコールバック
		/// </summary>
		public delegate void ChangeDistGridDelegate();

		/// <summary>
		/// DROPイベントでファイルパスが流れてきたときのコールバック
		/// </summary>
		public delegate void DragFileDelegate( string filePath );

        /// <summary>
        /// スナップの種別
        /// </summary>
        public enum SnapType {
            Grid,       // グリッド(判り図上の整数単位にスナップ)
            Divide,     // 分割
            Relative,   // 移動先点	( 始点から移動する時に有効 )
            Guid,		// 外枠や内壁（線分スナップ）
			Free,       // スナップしない
		}

		// 他スレッドからのデータベース更新
		private delegate void dataChangedCallback();

	}
}
