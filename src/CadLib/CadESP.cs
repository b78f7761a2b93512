/*
 * Reads an old-format fixture file into ESZFile parameters, fills the block through the inherited
 * setESParam, and getCadFig then builds the figure from that same block filled by LoadESP.
 */
namespace IxbeZo.CadLib
{
    /// <summary>
    /// 旧形式の備品図形ファイル(.esp)を読んで、備品の図形(CadFigure)にする
    /// </summary>
    class CadESP : ESZConverter
    {
        private ESZFile.ESCadBlock block = new ESZFile.ESCadBlock();

        public CadESP()
        {
            //図形の中の文字は図面に置く先がないので、作業用の図面に入れる
            cad = new CadDoc(null, false);
        }

        /// <summary>
        /// ファイルを読んで図形データにする
        /// </summary>
        public void LoadESP(string path)
        {
            ESZFile.ESCad param = new ESZFile.ESCad();
            param.LoadESP(path);
            setESParam(param, block);
        }

        /// <summary>
        /// 読んだ図形。文字を含むときはnull
        /// </summary>
        public CadFigure getCadFig()
        {
            return bihinCad(block);
        }
    }
}
