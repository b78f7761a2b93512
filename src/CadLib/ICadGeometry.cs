/*
 * Exposes a figure's CadGeometry for reading and replacement, and registers a parameterless change
 * callback.
 */
namespace IxbeZo.CadLib
{
	public delegate void NotifyGeomChanged();

	public interface ICadGeometry
	{
		CadGeometry getCadGeometry();
		void setCadGeometry(CadGeometry cg);
		void setNotifyGeomChanged(NotifyGeomChanged callback);
	}
}
