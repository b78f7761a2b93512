/*
 * Code-behind for a site panel that passes grid selection changes and a mouse-point request on to
 * its view model, and loads coordinate files into it. The import button opens a file dialog.
 * readCSV then parses the chosen file as comma-separated Shift_JIS text into a list of points and
 * hands the whole list to ViewModel.resetPoint. A malformed line or an empty result ends the
 * import with an error message, so resetPoint is reached only with at least one point.
 */
using IxbeZo.CadLib;
using IxbeZo.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace IxbeZo.Views
{
    /// <summary>
    /// ShikichiUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ShikichiUserControl : UserControl
    {
        /// <summary>
        /// One shared instance is built when the type is first used, but the constructor stays
        /// public, so other instances can still be created.
        /// </summary>
        private static ShikichiUserControl instance = new ShikichiUserControl();
        public static ShikichiUserControl Instance { get { return instance; } }

        public string Title { get; set; } = "敷地";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ShikichiUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// コーナー選択
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void coordinateGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event is passed on unchanged; if no handler is attached to selectChanged,
            // nothing happens.
            ViewModel.selectChanged?.Invoke(sender, e);
        }

        private void Shikichi_OK_Click(object sender, RoutedEventArgs e)
        {
        }

        private void linkGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.linkSelectChanged?.Invoke(sender, e);
        }

        private void AddMousePoint_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.addMousePoint();
        }

        /// <summary>
        /// 座標ファイル取込ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddCSVFile_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.FilterIndex = 1;
            dialog.Filter = "CSV (*.csv;*.txt;*.sim)|*.csv;*.txt;*.sim";
            dialog.Title = "CSVファイルを開く";

            // ShowDialog returns a nullable bool, and only an explicit true, meaning a file was
            // chosen, starts the import.
            if (dialog.ShowDialog() == true)
            {
                readCSV(dialog.FileName);
            }
        }

        /// <summary>
        /// 座標ファイル反映
        /// </summary>
        /// <param name="filename"></param>
        private void readCSV(string filename)
        {
            // The survey format is chosen only by the lower-cased name ending in "sim"; every
            // other file is read as plain rows of two numbers.
            bool isSim = filename.ToLower().EndsWith("sim");
            var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(filename, Encoding.GetEncoding("Shift_JIS"));
            List<Point> ptList = new List<Point>();
            using (parser)
            {
                parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                parser.SetDelimiters(",");
                parser.HasFieldsEnclosedInQuotes = true;
                parser.TrimWhiteSpace = false;
                while (!parser.EndOfData)
                {
                    try
                    {
                        var line = parser.ReadFields();
                        if (isSim && line.Length > 1)
                        {
                            // A survey row is used only when its first field is "A01" and fields 3
                            // and 4 are numbers. A row with fewer than 5 fields is skipped.
                            if ("A01" == line[0] && line.Length >= 5 && double.TryParse(line[3], out double pos1_x) && double.TryParse(line[4], out double pos1_y))
                            {
                                // Field 4 becomes the point's X and field 3 its Y, so the two
                                // survey values are swapped into the point.
                                ptList.Add(new Point(pos1_y, pos1_x));
                            }
                        }
                        else
                        {
                            // Plain rows need two numeric leading fields, so header or text rows
                            // fail TryParse and are skipped. For example, the row "100.5,200.25"
                            // becomes a point with X 200.25 and Y 100.5.
                            if (line.Length >= 2 && double.TryParse(line[0], out double pos_x) && double.TryParse(line[1], out double pos_y))
                            {
                                ptList.Add(new Point(pos_y, pos_x));
                            }

                        }
                    }
                    catch (Microsoft.VisualBasic.FileIO.MalformedLineException ex)
                    {
                        MessageBox.Show("読み込みに失敗しました。", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                        // A malformed line aborts the whole import: points read so far are dropped
                        // and the view model is left unchanged.
                        return;
                    }
                }
            }

            if (ptList.Count() == 0)
            {
                MessageBox.Show("座標を読み取れません。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The parsed points are handed over as one list, in file order.
            ViewModel.resetPoint(ptList);
        }



    }
}
