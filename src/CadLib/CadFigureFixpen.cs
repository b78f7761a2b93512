/*
 * Adds no members; the type alone differs and serializes via CadFigure's XmlInclude.
 */
using System;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 線幅を固定した図形(旧形式の図面から作った備品)
    /// </summary>
    [Serializable]
    public class CadFigureFixpen : CadFigure
    {
        public CadFigureFixpen()
        {
        }
    }
}
