/*
 * Builds an SvgElement for a figure from a layer, a document and a magnification.
 */
using Svg;

namespace IxbeZo.CadLib
{
	public interface ICadSVG
	{
		SvgElement makeSvg(CadFigure.Layer layer, CadDoc doc, double mag);
	}
}
