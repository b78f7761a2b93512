/*
 * Implements the Business plan, which lifts every restriction. CheckPlan allows all check types,
 * GetPlanValue offers no fallback value, and SetPlanValue leaves the CAD view and settings
 * untouched. Only SetPlanView does any work: through the base SetView, it applies this plan's
 * background image and plan type.
 */
using IxbeZo.CadLib;
using IxbeZo.Views.Info;

namespace IxbeZo.Data
{
    public class Business : Plan
    {
        private static readonly string IMAGE_URI = "gradation200c_0423.png";
        private static readonly string NAME = "ビジネス";
        private static readonly string sbkn = "210";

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
        public override PlanType Type { get { return PlanType.Business; } }
        public override Plan GetPlan
        {
            get;
        }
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
