/*
 * Contract for figures rendered into a WPF DrawingContext at a magnification, per layer and
 * document.
 */
using System.Windows.Media;

namespace IxbeZo.CadLib
{
	public interface ICadDrawable
	{
		void draw(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc);
		void drawGray(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc);
		int getFilterType(CadFigure.Layer layer);
	}
}
