using System;

namespace IxbeZo.Views.Info
{
	/// <summary>
	/// 寸法の移動元がどこかを識別する.
	/// </summary>
	public enum AlignmentPos
	{
		/// <summary>
		/// 無しを意味する（属性の Position では使用しない）.
		/// </summary>
		Unselected,

		/// <summary>
		/// 中段.
		/// </summary>
		Center,

		/// <summary>
		/// 上段.
		/// </summary>
		Top,

		/// <summary>
		/// 下段.
		/// </summary>
		Bottom,

		/// <summary>
		/// 左.
		/// </summary>
		Left,

		/// <summary>
		/// 右.
		/// </summary>
		Right,
	}
}

namespace IxbeZo.Utils
{
	/// <summary>
	/// 矢印の出し方.
	/// </summary>
	[Flags]
	public enum ArrowEnds
	{
		/// <summary>
		/// Flags: Both is 3, Start|End; test it with HasFlag or a mask, not equality alone.
		/// </summary>
		None = 0,
		/// <summary>
		/// begin側を指す.
		/// </summary>
		Start = 0x0001,
		/// <summary>
		/// end側を指す.
		/// </summary>
		End = 0x0002,
		/// <summary>
		/// 両方側を指す.
		/// </summary>
		Both = Start | End,
	}
}

namespace IxbeZo.Views.Info
{
	/// <summary>
	/// メジャー等の移動位置.
	/// </summary>
	public enum MoveFloorType
	{
		/// <summary>
		/// 無しを意味する.
		/// </summary>
		Unselected,
		/// <summary>
		/// 左上.
		/// </summary>
		UpperLeft,
		/// <summary>
		/// 中央.
		/// </summary>
		Center,
	}
}
