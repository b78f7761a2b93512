/*
 * Implements the Special plan, which places no restrictions: every check passes, GetPlanValue
 * returns null, and SetPlanValue changes nothing. It differs from Business only in its image,
 * display name and SKBN value. Its image is the same file the base class shows in almevikMode.
 */
using IxbeZo.CadLib;
using IxbeZo.Views.Info;
namespace IxbeZo.Data
{
    public class Special : Plan
    {
        private static readonly string IMAGE_URI = "gradation200d_0423.png";
        private static readonly string NAME = "特別優待";
        private static readonly string sbkn = "220";

        #region property
        protected override string ImageUri
        {
            get
            {
                return IMAGE_URI;
            }
        }
        protected override string Name
        {
            get
            {
                return NAME;
            }
        }
        public override string SKBN { get { return sbkn; } }
        public override Plan GetPlan
        {
            get;
        }
        public override PlanType Type { get { return PlanType.Special; } }
        #endregion
        #region method
        public override bool CheckPlan(CheckType type, object obj)
        {
            return true;
        }
        /// <summary>
        /// Returns null for every type, so a caller that casts the result to int would throw.
        /// </summary>
        public override object GetPlanValue(CheckType tyep)
        {
            return null;
        }
        public override void SetPlanView(MainWindow mw)
        {
            SetView(mw.ViewModel);
        }
        public override void SetPlanValue(CadView cadView)
        {
        }
        #endregion
    }
}
