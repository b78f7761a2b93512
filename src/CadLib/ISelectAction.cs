/*
 * The nullable Point result lets an implementer report that no drag point applies.
 */
using System.Windows;

namespace IxbeZo.CadLib
{
	interface ISelectAction
	{
		Point? GetDragPoint(Point orgmouse, double er);
	}
}
