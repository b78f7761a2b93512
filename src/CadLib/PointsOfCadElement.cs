/*
 * Pairs a CadElement with a list of CadGeom coordinates; the constructor allocates an empty list
 * and leaves ce null.
 */
using System.Collections.Generic;

namespace IxbeZo.CadLib
{
    /**
     * CadElementとその座標リストを管理するクラス
     */
    public class PointsOfCadElement
    {
        // CadElement型
        public CadElement ce;

        // 座標リスト
        public List<CadGeom> lcg;

        // コンストラクタ
        public PointsOfCadElement()
        {
            lcg = new List<CadGeom>();
        }
    };
};
