/*
 * Enforces the Basic tier's limits. CheckPlan sends each check type to a helper that inspects
 * whichever view model it is given. When a restricted option is selected, the helper shows a modal
 * message and returns false. GetPlanValue supplies the fallback values those limits imply.
 * SetPlanValue writes them into the shared CAD settings in AppStorage and marks which floor
 * figures stay active. The static tables FLOOR_LIMIT and PITCH_LIMIT drive the storey and pitch
 * checks, GetPlanValue and SetPlanValue alike, so editing one entry changes all of them.
 */
using IxbeZo.Constants;
using IxbeZo.Views.Dialog.ColorPicker;
using IxbeZo.Views;
using IxbeZo.Views.Info;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using IxbeZo.ViewModels;
using IxbeZo.CadLib;
using IxbeZo.Data.Storage;
namespace IxbeZo.Data
{
    public class Basic : Plan
    {
        /// <summary>
        /// Keyed by floor sequence; true marks a floor this plan blocks, so only floors 3 to 6 are
        /// usable. StoreyCheck indexes it by Seq and SetPlanValue looks it up by floorSeq.
        /// </summary>
        public static readonly Dictionary<int, bool> FLOOR_LIMIT = new Dictionary<int, bool> {
            {1,true},
            {2,true},
            {3,false},
            {4,false},
            {5,false},
            {6,false},
            {7,true},
            {8,true},
            {9,true},
            {10,true},
            {11,true},
            {12,true},
            {13,true}
        };
        public static int defaultFloor = 4;
        /// <summary>
        /// Keyed by pitch size; true blocks that size, so 200 is the only allowed pitch and is the
        /// value GetPlanValue returns for a pitch check.
        /// </summary>
        public static readonly Dictionary<int, bool> PITCH_LIMIT = new Dictionary<int, bool> {
            {200,false},
            {300,true},
            {400,true}
        };

        private static readonly string IMAGE_URI = "gradation200b_0423.png";
        private static readonly string NAME = "ベーシック";
        private static readonly string sbkn = "200";
        #region property

        public override Plan GetPlan { get; }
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
        public override PlanType Type { get { return PlanType.Basic; } }
        #endregion

        #region method

        /// <summary>
        /// In almevikMode every check passes before any message is shown. Check types not listed
        /// here are allowed.
        /// </summary>
        public override bool CheckPlan(CheckType type, object obj)
        {
            if (App.almevikMode)
            {
                return true;
            }
            switch (type)
            {
                case CheckType.gradation:
                    return GradationCheck(obj);
                case CheckType.pencil:
                    return ColorPenCheck(obj);
                case CheckType.pitch:
                    return PitchCheck(obj);
                case CheckType.storey:
                    return StoreyCheck(obj);
                case CheckType.svg:
                    return SVG_Check(obj);
                case CheckType.fontTransparency:
                    return FontTransparency(obj);
                case CheckType.imageTransparency:
                    return ImageTransparency(obj);
                // Blocked without any dialog, unlike the bihin case below, which shows the message
                // first.
                case CheckType.bihinFileInOut:
                    return false;
                case CheckType.bihin:
                    ShowMessage();
                    return false;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Accepts four view model types and blocks whichever gradation setting that model holds;
        /// any other object, including null, passes. For the color picker, any GrdStyle whose
        /// integer value is not 0 counts as gradation.
        /// </summary>
        private bool GradationCheck(object obj)
        {
            if (obj is ColorPickerControlViewModel)
            {
                if ((int)((ColorPickerControlViewModel)obj).GrdStyle != 0)
                {
                    ShowMessage();
                    return false;
                }
            }
            else if (obj is NewFileInputViewModel)
            {
                if (((NewFileInputViewModel)obj).HeyaStyle == HeyaStyleType.Gradation)
                {
                    ShowMessage();
                    return false;
                }
            }
            else if (obj is MainWindowViewModel)
            {
                if (((MainWindowViewModel)obj).StyleType == HeyaStyleType.Gradation)
                {
                    ShowMessage();
                    return false;
                }
            }
            else if (obj is ImageOutputViewModel)
            {
                if (((ImageOutputViewModel)obj).FloorStyle == HeyaStyleType.Gradation)
                {
                    ShowMessage();
                    return false;
                }
            }
            return true;
        }
        private bool ColorPenCheck(object obj)
        {
            // Only an ImageOutputViewModel can be rejected here; any other object passes.
            if (obj is ImageOutputViewModel && ((ImageOutputViewModel)obj).EffectType == ImageEffectType.ColorPencil)
            {
                ShowMessage();
                return false;
            }
            return true;
        }
        private bool SVG_Check(object obj)
        {
            if (obj is ImageOutputViewModel && ((ImageOutputViewModel)obj).FileFormat == ImageType.SVG)
            {
                ShowMessage();
                return false;
            }
            return true;
        }
        /// <summary>
        /// The model's pitch size must be a key of PITCH_LIMIT (200, 300 or 400), because the
        /// dictionary indexer throws KeyNotFoundException for any other value. Example: a main
        /// window at pitch 300 maps to true, so the message shows and false is returned; at 200 the
        /// check passes.
        /// </summary>
        private bool PitchCheck(object obj)
        {
            if (obj is MainWindowViewModel)
            {
                MainWindowViewModel mvm = (MainWindowViewModel)obj;
                if (PITCH_LIMIT[mvm.HeyaPitchSize])
                {
                    ShowMessage();
                    return false;
                }
            }
            else if (obj is NewFileInputViewModel)
            {
                NewFileInputViewModel nfivm = (NewFileInputViewModel)obj;
                if (PITCH_LIMIT[nfivm.PitchSize])
                {
                    ShowMessage();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only floors with Available == 1 are checked. The loop stops at the first enabled floor
        /// whose Seq maps to true. Example: with floors 4 and 7 enabled, 4 maps to false and 7 to
        /// true, so the message shows once and false is returned. Every enabled Seq must be a key
        /// of FLOOR_LIMIT.
        /// </summary>
        private bool StoreyCheck(object obj)
        {
            if (obj is FloorSettingDialogViewModel)
            {
                var ls = ((FloorSettingDialogViewModel)obj);
                foreach (var l in ls.FloorLists.Where(x => x.Available == 1))
                {
                    if (FLOOR_LIMIT[l.Seq])
                    {
                        ShowMessage();
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 文字の透明率チェック
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool FontTransparency(object obj)
        {
            // Rejects nothing. It forces a recognised model's transparency field to 10 and returns
            // false without a dialog. Other objects are left unchanged but still get false.
            if (obj is ColorPickerControlViewModel)
            {
                ((ColorPickerControlViewModel)obj).RatioOfTransparent = 10;
            }
            else if (obj is MainWindowViewModel)
            {
                ((MainWindowViewModel)obj).ImgTransparent = 10;
            }
            return false;
        }

        /// <summary>
        /// 画像の透明率チェック
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool ImageTransparency(object obj)
        {
            // Follows the same pattern as FontTransparency. Only a MainWindowViewModel is
            // adjusted, and the result is false for any input.
            if (obj is MainWindowViewModel)
            {
                ((MainWindowViewModel)obj).ImgTransparent = 10;
            }
            return false;
        }

        /// <summary>
        /// For pitch, returns the first PITCH_LIMIT key marked false. Example: only 200 maps to
        /// false, so 200 is returned; if no entry were false, FirstOrDefault would give a default
        /// pair and the result would be 0. Storey returns the whole table, and unlisted types
        /// return null.
        /// </summary>
        public override object GetPlanValue(CheckType type)
        {
            switch (type)
            {
                case CheckType.pitch:
                    return PITCH_LIMIT.Where(x => !x.Value).FirstOrDefault().Key;
                case CheckType.gradation:
                    return HeyaStyleType.Color;
                case CheckType.storey:
                    return FLOOR_LIMIT;
                case CheckType.svg:
                    return ImageType.JPG;
                case CheckType.pencil:
                    return ImageEffectType.Non;
                default:
                    return null;
            }
        }

        public override void SetPlanView(MainWindow mw)
        {
            SetView(mw.ViewModel);
        }

        /// <summary>
        /// Without a loaded CAD model, nothing changes, not even the stored settings.
        /// </summary>
        public override void SetPlanValue(CadView cadView)
        {
            if (cadView.Cad == null)
            {
                return;
            }
            // A stored floor style of 3 is replaced by the gradation fallback. These values come
            // from AppStorage.Instance.Plan, the currently stored plan, rather than from this
            // instance.
            if ((int)AppStorage.Instance.CadSetting.RoomFloorStyle == 3)
            {
                AppStorage.Instance.CadSetting.RoomFloorStyle = (int)AppStorage.Instance.Plan.GetPlanValue(CheckType.gradation);
            }
            // With Basic as the stored plan, this sets the pitch size to 200.
            AppStorage.Instance.CadSetting.PitchSize = (int)AppStorage.Instance.Plan.GetPlanValue(CheckType.pitch);
            foreach (var figure in cadView.Cad.figures)
            {
                // When floorSeq is not a key, FirstOrDefault gives a default pair whose Value is
                // false, so that figure becomes active. Example: floorSeq 5 maps to false, giving
                // isActive true; floorSeq 8 maps to true, so the figure is inactive.
                var ls = FLOOR_LIMIT.Where(x => x.Key == figure.floorSeq).FirstOrDefault();
                figure.isActive = !ls.Value;
                // Floor 4 is flagged as default; figures on other floors keep whatever isDefault
                // value they already had.
                if (figure.floorSeq == 4)
                {
                    figure.isDefault = true;
                }
            }
            // The callback is optional; the redraw runs after it so the canvas reflects the new
            // active flags.
            if (cadView.floorReloadCallBack != null)
            {
                cadView.floorReloadCallBack();
            }
            cadView.redraw();
        }
        /// <summary>
        /// Replaces the base GradeMessage with a plan-specific dialog. ShowDialog blocks until the
        /// user closes it, so every failed check waits here before returning false.
        /// </summary>
        public override void ShowMessage()
        {
            BasicPlanMessage bpm = new BasicPlanMessage();
          
            bpm.ShowDialog();
        }
        #endregion
    }
}
