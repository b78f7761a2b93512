namespace IxbeZo.Views.Info
{
	/// <summary>
	/// 概略図モードの状態の操作.
	/// </summary>
	public enum SketchExplanationCmd
	{
		/// <summary>
		/// Implicit values in declaration order.
		/// </summary>
		Command, Angle, Size, Point
	}
}
