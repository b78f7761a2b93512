/*
 * Holds the input state for wall and column drawing: the input type, the line colour, the
 * thickness, the line and part data, and a per-room wall flag. The thickness starts at the
 * Wall_Thickness entry keyed "120 mm （標準）", and ThicknessList exposes every value of that table as
 * the choices. ComboBackground, ComboThickness and IsRoomWall notify only on a real change; the
 * other properties just store their value. IsKabe tells wall input types apart from the rest.
 */
using IxbeZo.CadLib;
using IxbeZo.Constants;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using System.Windows;
using System.Windows.Media;
using IxbeZo.Views.Info;
using System.Collections.Generic;

namespace IxbeZo.ViewModels
{
    public class KabeHasiraUserControlViewModel : ViewModelBase
    {
        /// <summary>
        /// 入力種類
        /// </summary>
        private KabeHasiraInputType inputType;

        /// <summary>
        /// 色
        /// </summary>
        private System.Windows.Media.Color comboBackground;

        /// <summary>
        /// 厚さ
        /// </summary>
        private double comboThickness = CommonConst.Wall_Thickness["120 mm （標準）"];

        /// <summary>
        /// 直線のリスト
        /// </summary>
        private CadDraws cadLine;

        /// <summary>
        /// 品番のリスト
        /// </summary>
        private CadBihin cadBihin;

        /// <summary>
        /// 部屋単位に壁の厚さを変更されている場合はtrue
        /// </summary>
        private bool isRoomWall = false;

        /// <summary>
        /// The field initialisers, including the default thickness lookup, run before this
        /// constructor body, so the thickness is already set when Initialize runs.
        /// </summary>
        public KabeHasiraUserControlViewModel()
        {
            Initialize();
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            // Only the colour is reset here; the thickness keeps its initial value or whatever was
            // set later.
            comboBackground = System.Windows.Media.Colors.Black;
        }

        public KabeHasiraInputType InputType
        {
            get { return inputType; }
            set { inputType = value; }
        }

        public System.Windows.Media.Color ComboBackground
        {
            get
            {
                return comboBackground;
            }
            set
            {
                // A Color is a value type, so the equality check compares channel values; the same
                // colour assigned again raises no notice.
                if (comboBackground == value) return;
                comboBackground = value;
                RaisePropertyChanged("ComboBackground");
            }
        }

        public double ComboThickness
        {
            get
            {
                return comboThickness;
            }
            set
            {
                // Exact double comparison, which works here because values come from the same
                // Wall_Thickness table that ThicknessList exposes.
                if (comboThickness == value) return;
                comboThickness = value;
                RaisePropertyChanged("ComboThickness");
            }
        }

        /// <summary>
        /// 壁厚の選択肢
        /// </summary>
        public IEnumerable<double> ThicknessList => CommonConst.Wall_Thickness.Values;

        /// <summary>
        /// This property is backed by the field cadLine; it stores without notifying.
        /// </summary>
        public CadDraws CadDraws
        {
            get { return cadLine; }
            set { cadLine = value; }
        }

        public CadBihin CadBihin
        {
            get { return cadBihin; }
            set { cadBihin = value; }
        }

        public bool IsRoomWall
        {
            get { return isRoomWall; }
            set
            {
                if (value == isRoomWall) return;
                isRoomWall = value;
                RaisePropertyChanged("IsRoomWall");
            }
        }

        /// <summary>
        /// Returns true only for KabeLine, KabeRect, KabePoly and KabeArc; every other input type,
        /// including any added to the enum later, counts as not a wall.
        /// </summary>
        public bool IsKabe()
        {
            bool result = false;

            if(inputType == KabeHasiraInputType.KabeLine
                || inputType == KabeHasiraInputType.KabeRect
                || inputType == KabeHasiraInputType.KabePoly
                || inputType == KabeHasiraInputType.KabeArc){
                result = true;
            }

                return result;
        }
    }
}
