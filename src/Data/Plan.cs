/*
 * Defines the plan hierarchy and a factory for it. PlanFactory holds one shared instance per tier,
 * created once on first use of the class, and maps a PlanType to that instance. Each Plan subclass
 * answers CheckPlan for a requested operation, supplies restricted fallback values, and adjusts
 * the CAD view. The base class sets the main window's background image and plan type, and shows
 * the default modal message for a blocked operation.
 */
using System;
using System.Collections.Generic;
using IxbeZo.ViewModels;
using IxbeZo.Constants;
using IxbeZo.Views.Info;
using IxbeZo.Utils;
using IxbeZo.CadLib;
using IxbeZo.Data.Storage;

namespace IxbeZo.Data
{
    public static class PlanFactory
    {
        #region property

        /// <summary>
        /// Created once during type initialization; GetPlan and the properties below always hand
        /// out these same four instances.
        /// </summary>
        private static readonly Plan trial = new Trial();
        private static readonly Plan basic = new Basic();
        private static readonly Plan business = new Business();
        private static readonly Plan special = new Special();
        public static Plan Trial
        {
            get
            {
                return trial;
            }
        }

        public static Plan Basic
        {
            get
            {
                return basic;
            }
        }

        public static Plan Business
        {
            get
            {
                return business;
            }
        }

        public static Plan Special
        {
            get
            {
                return special;
            }
        }

        #endregion property

        #region method

        /// <summary>
        /// Any PlanType value not listed, including an undefined integer cast to PlanType, falls
        /// back to the trial plan.
        /// </summary>
        public static Plan GetPlan(PlanType type)
        {
            switch (type)
            {
                case PlanType.Basic:
                    return basic;

                case PlanType.Business:
                    return business;

                case PlanType.Special:
                    return special;

                case PlanType.Trial:
                    return trial;

                default:
                    return trial;
            }
        }

        #endregion method
    }

    public abstract class Plan
    {
        #region CheckType

        public static string AppGuid;//アプリケーションの識別ID
        public static DateTime FistDate;//Param.dicの作成年月
        /// <summary>
        /// volatile makes a write on one thread visible to reads on other threads without a lock.
        /// </summary>
        public static volatile bool IsSuccessedRelease; //正式版ダウンロード成功フラグ
        public enum CheckType
        {
            pitch, gradation, storey, svg, pencil, print, imageOut, save, fontTransparency, imageTransparency, bihin, bihinFileInOut
        }

        #endregion CheckType

        #region const
        /// <summary>
        /// 業態_エリア
        /// key : PlanType
        /// value : 権利種別
        /// </summary>
        public static readonly Dictionary<PlanType, string> PLAN_SKBN = new Dictionary<PlanType, string>
        {
            {PlanType.Trial,""},
            {PlanType.Basic,"200"},
            {PlanType.Business,"210"},
            {PlanType.Special,"220"}
        };
        #endregion const
        #region property

        protected abstract string ImageUri
        {
            get;
        }
        protected abstract string Name
        {
            get;
        }

        public abstract string SKBN
        {
            get;
        }
        public abstract PlanType Type
        {
            get;
        }
        #endregion property

        #region method

        /// <summary>
        /// 操作が可能かどうかをチェックする
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public abstract bool CheckPlan(CheckType type, object obj);
        /// <summary>
        /// 制限されている設定値を返す。
        /// </summary>
        /// <param name="tyep"></param>
        /// <returns></returns>
        public abstract object GetPlanValue(CheckType tyep);

        /// <summary>
        /// Each shown subclass implements this by passing the window's view model to SetView.
        /// </summary>
        public abstract void SetPlanView(MainWindow mw);
        /// <summary>
        /// Basic rewrites the CAD settings and figure flags here; Business and Special leave this
        /// empty.
        /// </summary>
        public abstract void SetPlanValue(CadView cadview);
        /// <summary>
        /// プランを取得
        /// </summary>
        public abstract Plan GetPlan
        {
            get;
        }
        #endregion method

        #region method

        /// <summary>
        /// Sets the background before the plan type; both steps do nothing when the model is null.
        /// </summary>
        public void SetView(MainWindowViewModel model)
        {
            SetBackgroundImage(model);
            SetName(model);
        }

        private void SetBackgroundImage(MainWindowViewModel model)
        {
            if (model == null)
            {
                return;
            }
            string imgUri = "";
            // almevikMode overrides the tier image with a fixed background.
            if (App.almevikMode)
            {
                // Same file that Special returns as its ImageUri.
                imgUri = "gradation200d_0423.png";
            }
            else 
            {
                imgUri=ImageUri;
            }

            // The file name is appended to a pack URI for the application's
            // Resources/Images/Background folder, so each ImageUri must name an image embedded
            // there.
            model.BackgroundImage = ImageUtils.CreateBitmapImage(@"pack://application:,,,/Resources/Images/Background/" + imgUri);
        }
        private void SetName(MainWindowViewModel model)
        {
            if (model == null)
            {
                return;
            }
            model.Plan = Type;
        }

        /// <summary>
        /// プラン名称の取得
        /// </summary>
        /// <returns></returns>
        public virtual string GetJapaneaseName()
        {
            // In almevikMode, a fixed English label replaces the tier's own Name.
            if (App.almevikMode)
            {
                return "for lantanix";
            }
            return Name;
        }

        /// <summary>
        /// Default dialog for a blocked operation; ShowDialog is modal, so the caller resumes only
        /// after it closes. Basic overrides this with its own dialog.
        /// </summary>
        public virtual void ShowMessage()
        {
            GradeMessage gradeMessage = new GradeMessage();
            gradeMessage.ShowDialog();
        }
        #endregion method
    }
}
