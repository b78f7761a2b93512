namespace IxbeZo.Views.Info
{
	/// <summary>
	/// グラデーションの種類.
	/// </summary>
	public enum GradationStyleType
	{
		/// <summary>
		/// Non is 0, so a default value means no gradation.
		/// </summary>
		Non = 0,
		Horizontal = 1,
		Vertical = 2,
		Diagonal = 3,
		Radial = 4,
		LeftTop = 5,
	}

	/// <summary>
	/// ハッチングの種類.
	/// </summary>
	public enum HatchingStyleType
	{
		//
		// 摘要:
		//     3 x 3 ピクセルの格子で直線が水平方向に配置されたハッチ パターンを表します。
		Horizontal = 0,
		//
		// 摘要:
		//     3 x 3 ピクセルの格子で直線が垂直方向に配置されたハッチ パターンを表します。
		Vertical = 1,
		//
		// 摘要:
		//     3 x 3 ピクセルの格子で、背面方向に向かって、上から下かつ左から右に対する対角線を表します。
		FDiagonal = 2,
		//
		// 摘要:
		//     3 x 3 ピクセルの格子で、背面方向に向かって、下から上かつ左から右に対する対角線を表します。
		BDiagonal = 3,
		//
		// 摘要:
		//     3 x 3 ピクセルの格子で、直線が垂直方向と水平方向に交差しているハッチ パターンを表します。
		Cross = 4,
		//
		// 摘要:
		//     3 x 3 ピクセルの格子で、直線が対角方向に交差しているハッチ パターンを表します。
		Diagcross = 5,

		//
		// 摘要:
		//     なし.
		None		= 6,
		//
		// 摘要:
		//     畳.
		Tatami     = 7,
		//
		// 摘要:
		//     琉球畳.
		RyukyuTatami = 8,
		//
		// 摘要:
		//     右巴.
		MigiTomoe = 9,
	}
}
