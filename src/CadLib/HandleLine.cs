namespace IxbeZo.CadLib
{
    /// <summary>
    /// ハンドルラインは2つのハンドル点を結んだもの。
    /// A handle line connects two handle points.
    /// </summary>
    public class HandleLine
    {
        /// <summary>
        /// Both handles are stored as given; null is not checked.
        /// </summary>
        private HandlePoint sh;
        private HandlePoint eh;

        /// <summary>
        /// コンストラクタ
        /// Constructor
        /// </summary>
        /// <param name="s">始点/Starting point</param>
        /// <param name="e">終点/End point</param>
        public HandleLine(HandlePoint s, HandlePoint e)
        {
            this.sh = s;
            this.eh = e;
        }
    }
}
