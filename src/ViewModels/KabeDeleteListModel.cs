/*
 * A plain data holder for one entry in the wall-cutout list: its name, input kind, line kind, a
 * stroke flag and a sequence number. IsStroked starts true, and no property raises change
 * notifications.
 */
using IxbeZo.CadLib;
using IxbeZo.Views.Info;
using System;
using System.Windows;

namespace IxbeZo.ViewModels
{
    public class KabeDeleteListModel
    {
        /// <summary>
        /// アイテム名
        /// </summary>
        private string name;

        /// <summary>
        /// UI入力種類
        /// </summary>
        private KabeDeleteInputType inputType;

        /// <summary>
        /// 線種類（幅木(0)、回り縁(1)、Line(2),矩形(3),ポリライン(4)）
        /// </summary>
        private KabeDeleteType type;

        /// <summary>
        /// 切り抜きする枠線
        /// </summary>
        private bool isStroked = true;

        /// <summary>
        /// Plain integer with no setter logic; nothing here assigns or checks it.
        /// </summary>
        private int seq;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public KabeDeleteInputType InputType
        {
            get { return inputType; }
            set { inputType = value; }
        }

        public KabeDeleteType Type
        {
            get { return type; }
            set { type = value; }
        }

        public bool IsStroked
        {
            get { return isStroked; }
            set { isStroked = value; }
        }

        public int Seq
        {
            get
            {
                return seq;
            }
            set
            {
                seq = value;
            }
        }
    }
}
