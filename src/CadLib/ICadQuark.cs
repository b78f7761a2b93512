namespace IxbeZo.CadLib
{
	/// <summary>
	/// ばらせないグループ(寸法、敷地、部屋)の印.
	/// </summary>
	public interface ICadQuark
	{
	}
}
