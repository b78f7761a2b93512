/*
 * Drives the main CAD window. Each document tab hosts a CadView, and the CadView and cadView
 * properties resolve to the selected tab on every access; ribbon and panel handlers act on that
 * view by starting operations with newOp or newGroupOp. AppStorage.Instance.CadSetting is
 * re-pointed at the selected document's setting whenever the tab changes, so ribbon values and
 * grid choices follow the document. Panel edits reach the drawing through modifySelected, which
 * applies them only to the single selected element and wraps each change in a geometry command.
 * The window also owns a five-minute autosave timer, zip import of user fixtures, plan-dependent
 * cloud handling and a multipart upload of the current drawing.
 */
using Fluent;
using IxbeZo.CadLib;
using IxbeZo.Constants;
using IxbeZo.Custom;
using IxbeZo.Data;
using IxbeZo.Data.Cloud;
using IxbeZo.Data.Storage;
using IxbeZo.Http;
using IxbeZo.Utils;
using IxbeZo.ViewModels;
using IxbeZo.Views;
using IxbeZo.Views.Dialog;
using IxbeZo.Views.Info;
using Microsoft.VisualBasic;
using NLog;
using Svg;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace IxbeZo
{
    public partial class MainWindow : RibbonWindow
    {
        /// <summary>
        /// Starts in-place editing of a fixture's figure inside the selected view.
        /// cadView.setupBihinFigure supplies the fixture to edit; when it returns null, the method
        /// goes on only if EdittingBihin is already set, and then reuses that fixture. The first
        /// action passed to BihinControlOp puts the view into the editing state. The second action
        /// restores what the first changed and clears EdittingBihin, so every value it puts back is
        /// captured in locals before the operation is installed.
        /// </summary>
        private void setupBihinEditing()
        {
            var bihin = cadView.setupBihinFigure();
            if (bihin == null && ViewModel.EdittingBihin == null) return;

            if (bihin != null)
            {
                // The bound taken here is the reference for later size scaling. Both the end
                // action and BihinSave_Click divide the edited figure's bound by it to get the
                // fixture's new width and height.
                ViewModel.EdittingBihin = bihin;
                ViewModel.BeforeEditBihinRect = bihin.figure.getBound();
            }
            SenUserControl senUserControl = SenUserControl.Instance;
            // Removing the handler before adding it keeps exactly one subscription of
            // senInputHanler on the static selectChanged event, however often editing is started.
            SenUserControl.selectChanged -= senInputHanler;
            SenUserControl.selectChanged += senInputHanler;
            LeftLayoutAnchorable.Content = senUserControl;
            LeftLayoutAnchorable.Title = senUserControl.Title;
            // The last figure, grid, module and view rectangle are captured before the start
            // action overwrites them, so the end action can put the view back exactly as it was.
            var lastfig = cadView.Cad.LastFigure;
            var g = cadView.Grid;
            var m = cadView.Module;
            var docView = cadView.docViewRect;
            // The selected tab of the first document pane is captured here. The actions lock and
            // later unlock closing of this same tab, even if the selection moves in between.
            var selectedTab = MainDockingManager.Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault().SelectedContent;
            var callback = new CadView.BihinControlOp(ViewModel.EdittingBihin, new Action(() =>
            {
                // The start action locks the tab, switches the view to the figure named 備品 and
                // hides the floor controls and module button. It releases any pressed input button
                // and applies a finer setup: scroll steps 10 and 100, module 1000, and grid
                // choices 5, 10, 50 and 100 with 100 selected.
                selectedTab.CanClose = false;
                cadView.Cad.LastFigure = cadView.Cad.getFigure("備品");
                cadView.FloorSettingButton.Visibility = Visibility.Hidden;
                cadView.FloorScrollViewer.Visibility = Visibility.Hidden;
                ModuleButton.Visibility = Visibility.Hidden;
                CommandChanged(null);
                cadView.setScrollSteps(10, 100);
                cadView.Module = 1000;
                var gridlist = new List<string> { "5", "10", "50", "100" };
                MakeGridButtonsPanel(gridlist, 100);
                cadView.AutoGrid = false;
                cadView.showFit();
                // While editing, the edit button's caption reads as line input; the end action
                // sets it back.
                BihinEdit.Header = "線入力";
                var list = SettingsStorage.Instance.UserBihinList.Find(x => x.Path == ViewModel.EdittingBihin.relativePath);
                BihinSave.Visibility = Visibility.Visible;
                EditRibbonGroupBox_ChangeBihinSize.Visibility = Visibility.Hidden;
                EditRibbonGroupBox_ChangeBihinPlace.Visibility = Visibility.Hidden;
                EditRibbonGroupBox_ChangeBihinPosType.Visibility = Visibility.Hidden;
            }), new Action(() =>
            {
                // 備品編集時の図形のサイズを更新。
                var rect = ViewModel.EdittingBihin.figure.getBound();
                // Example: a fixture stored as 600 high whose figure bound was 100 high before
                // editing and 150 high afterwards gives 600 × 150 / 100 = 900. The width is
                // derived the same way from the bound widths.
                var h = ViewModel.EdittingBihin.Height * (rect.Height / ViewModel.BeforeEditBihinRect.Height);
                var w = ViewModel.EdittingBihin.Width * (rect.Width / ViewModel.BeforeEditBihinRect.Width);

                // 編集前の備品の拡大率にあわせて、編集中のデータも拡大率を変更、
                ViewModel.EdittingBihin.SetRect(w, h);
                // If Cad is null by the time this action runs, the selection and last-figure
                // restore are skipped, while the rest of the view state is still reset.
                if (cadView.Cad != null)
                {
                    cadView.Cad.SelectItems = new List<CadElement>();
                    cadView.Cad.LastFigure = lastfig;
                }
                cadView.AutoGrid = false;
                // Grid, module and view rectangle go back to the values captured before editing.
                // AutoGrid stays off during the fit.
                cadView.Grid = g;
                cadView.Module = m;
                cadView.docViewRect = docView;
                cadView.showFit();
                cadView.FloorSettingButton.Visibility = Visibility.Visible;
                cadView.FloorScrollViewer.Visibility = Visibility.Visible;
                ModuleButton.Visibility = Visibility.Visible;
                // Passing null rebuilds the module menu from DefaultGridNumberList, with 1
                // selected.
                MakeGridButtonsPanel(null, 1);
                BihinSave.Visibility = Visibility.Hidden;
                BihinEdit.Header = "備品編集";
                EditRibbonGroupBox_BihinEdit.Visibility = Visibility.Hidden;
                // Clearing EdittingBihin and the reference bound marks editing as finished.
                // BihinEdit_Click, cadViewStateChanged and SetEditRibbonItemsNeutral all branch on
                // this field.
                ViewModel.EdittingBihin = null;
                ViewModel.BeforeEditBihinRect = new Rect();
                selectedTab.CanClose = true;
                // The view's state callback, which NewDocument sets to cadViewStateChanged, runs
                // last, so the edit ribbon is recomputed from the restored selection.
                cadView.changeStateCallback?.Invoke();
            }));
            // The line panel is put into input mode, and senInputHanler is called with its current
            // input type so a line input starts right away. CheckedToggleButton then leaves only
            // the line filter button checked.
            senUserControl.SelectMode = false;
            senUserControl.SetInputEnabled(true);
            senInputHanler(senUserControl, senUserControl.ViewModel.InputType);
            CheckedToggleButton(true, FilterButtonSen);
            cadView.newGroupOp(callback);
        }

        /// <summary>
        /// Saves a copy of the edited fixture through the SaveBihin dialog. The clone keeps the
        /// live EdittingBihin unscaled while editing goes on; only the copy gets the size derived
        /// from the current bound, using the same ratio formula as the end-of-edit action.
        /// </summary>
        private void BihinSave_Click(object sender, RoutedEventArgs e)
        {
            // 編集前の備品の拡大率にあわせて、編集中のデータも拡大率を変更、
            var bihin = ViewModel.EdittingBihin.clone() as CadBihin;
            var rect = bihin.figure.getBound();
            var h = bihin.Height * (rect.Height / ViewModel.BeforeEditBihinRect.Height);
            var w = bihin.Width * (rect.Width / ViewModel.BeforeEditBihinRect.Width);
            // Math.Abs drops the sign that marks a flip, so the saved copy always has a positive
            // size; for example, w = -900 becomes 900.
            bihin.SetRect(new Rect(new Size(Math.Abs(w), Math.Abs(h))));

            var dialog = new SaveBihin(bihin, CadView.Cad.Figure) { Owner = this };
            // ShowDialog returns a nullable bool. Only an explicit true copies the saved path and
            // name back, so that the editing fixture then refers to the entry just saved.
            if (dialog.ShowDialog().Value)
            {
                var viewmodel = dialog.ViewModel;
                ViewModel.EdittingBihin.relativePath = viewmodel.BihinList.Path;
                ViewModel.EdittingBihin.name = viewmodel.BihinList.Bihin_name;
            }
        }

        /// <summary>
        /// When the button is checked, the guideline operation starts on the current view and the
        /// left panel is emptied. When it is unchecked, the view goes back to its default input
        /// state through inputInit.
        /// </summary>
        private void TButtonEditGuideLine_Click(object sender, RoutedEventArgs e)
        {
            if (cadView == null) return;

            // The sender is cast to a Fluent toggle button, and IsChecked.Value needs a non-null
            // state.
            ToggleButton toggleButton = sender as Fluent.ToggleButton;
            if (toggleButton.IsChecked.Value)
            {
                CadView.guidLineOp(GuidLineController.ViewModel);
                LeftLayoutAnchorable.Content = null;
                LeftLayoutAnchorable.Title = "";
            }
            else
            {
                cadView.inputInit();
            }
        }

        /// <summary>
        /// Applies the cursor style to every open view, not only the selected one. A point cursor
        /// means crossCursor(false).
        /// </summary>
        private void ChangeCurType(bool isPointCur)
        {
            foreach (var v in cadViews)
            {
                v.crossCursor(!isPointCur);
            }
        }

        private void KabeSizesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores events from senders that are not Fluent combo boxes, and events arriving
            // when no view is selected or before a CadSetting exists. Otherwise the wall size from
            // the view model is stored in the selected document's setting, pushed into an open
            // wall panel, and the view is redrawn.
            if (!(sender is Fluent.ComboBox) || CadView == null ||
                AppStorage.Instance.CadSetting == null) return;
            AppStorage.Instance.CadSetting.KabeSize = ViewModel.KabeSize;
            ReloadUserControl();
            CadView.redraw();
        }
        private void TBsepalate_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // IsMatch succeeds when the composed text contains any digit. For single typed
            // characters this lets digits through and marks every other character as handled,
            // which drops it.
            Regex regex = new Regex("[0-9]");
            e.Handled = !regex.IsMatch(e.Text);
        }

        private void TBsepalat_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Pasting is cancelled here because pasted text would bypass the per-character digit
            // check above.
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void MostTopButton_Click(object sender, RoutedEventArgs e)
        {
            // Both ordering buttons do nothing without a selected view; the reordering itself
            // happens in CadView.
            if (cadView == null) return;
            CadView.OrderTopFromMain();
        }

        private void MostBottomButton_Click(object sender, RoutedEventArgs e)
        {
            if (CadView == null) return;
            CadView.OrderBottomFromMain();
        }

        private void FloorCopySplitButton_DropDownOpened(object sender, EventArgs e)
        {
            // Enables every floor in the copy menu except the floor currently shown. Each item's
            // Tag must hold an int floor sequence, which is compared with floorSeq of the current
            // figure; for example, with floorSeq 2 only the item tagged 2 is disabled.
            var curFigIndex = cadView.Cad.Figure.floorSeq;
            foreach(Fluent.MenuItem f in ((DropDownButton)sender).Items)
            {
                f.IsEnabled = ((int)f.Tag == curFigIndex) ? false : true;
            }
        }

        private void changeModulFromCadview(int gridNum)
        {
            // Delegate given to each CadView. When the view reports a new division count, the
            // ribbon's module menu and the grid are updated through SetGridNumber.
            SetGridNumber(gridNum);
        }

        private void changeDispGridFromCadview()
        {
            // Delegate given to each CadView to toggle grid display. It clicks the radio button
            // opposite the current IsGridShow state, so that button's own click handling does the
            // work, and it also sets IsChecked explicitly.
            if (ViewModel.IsGridShow)
            {
                RBGridDispOff.PerformClick();
                RBGridDispOff.IsChecked = true;
            }
            else
            {
                RBGridDispOn.PerformClick();
                RBGridDispOn.IsChecked = true;
            }
        }
        private void changedPlan(PlanType type)
        {
            // Handles plan changes from AppStorage and also runs once from the constructor. The
            // plan is applied to the window and to every open view before the cloud is handled.
            AppStorage.Instance.Plan.SetPlanView(this);
            ReloadRibbonUI();
            CadView?.redraw();

            if(type != PlanType.Trial)
            {
                // Any plan other than Trial gets a new CloudService, stored in AppStorage where
                // the other cloud handlers look it up. A failure while starting it is shown as the
                // full exception text.
                try
                {
                    CloudService cloud = new CloudService(StatusChangedClouseService);
                    AppStorage.Instance.Cloud = cloud;
                    cloud.StartCloud();
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.ToString());
                }
            }
            else
            {
                // On the Trial plan the shared cloud reference is cleared and the cloud switch in
                // the view model is turned off.
                AppStorage.Instance.Cloud = null;
                ViewModel.SwitchCloud = false;
            }

            // When the plan fails the fontTransparency check, the transparency slider is disabled,
            // and clicking its group shows the plan's message. The handler is removed before it is
            // added, so repeated plan changes never stack it.
            if (!(AppStorage.Instance.Plan.CheckPlan(IxbeZo.Data.Plan.CheckType.fontTransparency, ViewModel)))
            {
                this.ImageTranparentSlider.IsEnabled = false;
                this._SketchViewGroupBox.MouseDown -= _SketchViewGroupBox_MouseDown;
                this._SketchViewGroupBox.MouseDown += _SketchViewGroupBox_MouseDown;
                this._SketchViewGroupBox.ToolTip = "ビジネスプラン専用";
            }
            else
            {
                this.ImageTranparentSlider.IsEnabled = true;
                this._SketchViewGroupBox.MouseDown -= _SketchViewGroupBox_MouseDown;
                this._SketchViewGroupBox.ToolTip = null;
            }
        }

        private void _SketchViewGroupBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AppStorage.Instance.Plan.ShowMessage();
        }

        private void WallColorCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cadView == null) return;
            // A white wall colour is kept as a filter bit on the view: white sets the KabeWhite
            // bit and any other colour clears it. ApplyFilter leaves this bit untouched, because
            // no filter button maps to it. The colour is also stored as a string, which
            // ReloadRibbonUI later parses back.
            if(ViewModel.KabeColor == Colors.White)
            { 
                cadView.Filter = cadView.Filter | FilterType.KabeWhite.MaskBit();
                AppStorage.Instance.CadSetting.KabeColor = Colors.White.ToString();
            }
            else
            {
                cadView.Filter = cadView.Filter & ~FilterType.KabeWhite.MaskBit();
                AppStorage.Instance.CadSetting.KabeColor = ViewModel.KabeColor.ToString();
            }
            cadView?.redraw();
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Autosave, run every five minutes by the timer set up in the constructor. Each open
            // document with a non-empty title is saved into the temp folder under the data
            // directory. A title-to-file map kept in the application settings makes later ticks
            // overwrite the same file for the same title instead of creating a new one.
            if (CadView == null || dispatcherTimer == null) return;
            // Autosave is skipped entirely while the App-level flag checked here is set.
            if (App.ieloveMode) return;
            var savefolder = Path.Combine(CommonUtils.GetDataDirectoryPath(), CommonConst.TEMP_FOLDER);

            if (!Directory.Exists(savefolder))
            {
                Directory.CreateDirectory(savefolder);
            }

            StringCollection autoSave = Properties.Settings.Default.AutoSave;
            if(autoSave == null)
            {
                // A missing setting is treated as an empty map.
                autoSave = new StringCollection();
            }
            var dictAutoSave = autoSave.ToDictionary();

            foreach (LayoutDocument adoc in MainDockingManager.Layout.Descendents().OfType<LayoutDocument>())
            {
                if(!(string.IsNullOrEmpty(adoc.Title)))
                { 
                    // A fresh name is generated for every document but is used only when the title
                    // has no entry yet. For example, the first tick for a tab titled 図面1 stores a
                    // random-name .mdzx under that title, and later ticks reuse that file.
                    string filename = System.IO.Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".mdzx";
                    string URL = Path.Combine(savefolder, filename);
                    // This local shadows the window's cadView property inside the loop body; the
                    // redraw after the loop uses the property again.
                    IxbeZo.CadLib.CadView cadView = (IxbeZo.CadLib.CadView)adoc.Content;
                    if (cadView != null)
                    {
                        // 保存している名前であればそれを使う。
                        if (dictAutoSave.ContainsKey(adoc.Title)) cadView.Save(Path.Combine(savefolder, dictAutoSave[adoc.Title]), true);
                        else
                        {
                            cadView.Save(URL,true);
                            dictAutoSave.Add(adoc.Title, filename);
                        }
                    }
                }
            }

            // 変更したものを登録
            Properties.Settings.Default.AutoSave = dictAutoSave.ToStringCollection();
            // The settings are written out on every tick, even when no new title was added.
            Properties.Settings.Default.Save();

            cadView?.redraw();
        }


        /// <summary>
        /// Imports user fixtures from a zip archive into the additional-fixture folder and the user
        /// database. Every .fig entry is extracted first. CSV rows then register only figures that
        /// were extracted, and figures left without a database row are deleted again. Returns true
        /// when at least one row was added; outcomes are reported to the user in message boxes.
        /// </summary>
        public static bool importBihinZip(string ipath)
        {
            var addList = new List<string>();
            var DBAddList = new List<string>();
            var zipChildFigList = new List<string>();
            var zipFigAddErrorList = new List<string>();

            using (var archive = ZipFile.OpenRead(ipath))
            {
                var csvs = archive.Entries.Where(entry => entry.FullName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase));
                var figs = archive.Entries.Where(entry => entry.FullName.EndsWith(".fig", StringComparison.OrdinalIgnoreCase));

                var savefolder = Path.Combine(CommonUtils.GetDataDirectoryPath(), CommonConst.FOLDER_NAME_ADDITIONAL_BIHIN);
                if (!Directory.Exists(savefolder)) Directory.CreateDirectory(savefolder);
                string saveFolderFull = Path.GetFullPath(savefolder);
                // The trailing separator makes the prefix test below exact. Without it, a sibling
                // folder whose name merely begins with the same text would also pass.
                if (!saveFolderFull.EndsWith(Path.DirectorySeparatorChar.ToString())) saveFolderFull += Path.DirectorySeparatorChar;

                foreach (var fig in figs)
                {
                    try
                    {
                        // Each entry's full path is resolved and must stay under the save folder.
                        // An entry such as ..\x.fig resolves outside it and is rejected with an
                        // IOException, which is recorded in the error list like any other
                        // extraction failure.
                        string filepath = Path.GetFullPath(Path.Combine(savefolder, fig.FullName));
                        if (!filepath.StartsWith(saveFolderFull, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new IOException("Entry is outside the destination folder: " + fig.FullName);
                        }
                        // ExtractToFile without the overwrite flag throws when the file already
                        // exists. Re-importing a figure that is already present therefore also
                        // lands in the error list, which the summary message says includes
                        // duplicates.
                        fig.ExtractToFile(filepath);
                    }
                    catch (Exception e)
                    {
                        zipFigAddErrorList.Add(fig.FullName);
                        logger.Warn("Err: copy fig: " + e);
                        continue;
                    }

                    // Only successfully extracted names are kept. CSV rows are matched against
                    // these FullName values, including any folder part of the entry.
                    zipChildFigList.Add(fig.FullName);
                }
                // With no figure extracted there is nothing a CSV row could refer to, so the
                // import stops before touching the database.
                if(zipChildFigList.Count == 0)
                {
                    MessageBox.Show("画像ファイル (.fig) をコピーに失敗したが、画像ファイルが存在しません。", "備品追加", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false; // fig無しでコピーに失敗していたら抜ける
                }

                foreach (var csv in csvs)
                {
                    try
                    {
                        // CSV files are read as Shift_JIS text with no header row. The columns by
                        // index are: 0 name, 1 figure file name, 2 group id, 3 usage code, 4
                        // initial anchor, 5 class id, 6 width and 7 height.
                        using (var reader = new StreamReader(csv.Open(), Encoding.GetEncoding("Shift_JIS")))
                        using (var csvReader = new CsvHelper.CsvReader(reader))
                        {
                            // Configure reading
                            csvReader.Configuration.HasHeaderRecord = false;

                            // Read the CSV records
                            while (csvReader.Read())
                            {
                                // Access a specific field by index
                                string fn = csvReader.GetField<string>(1);
                                // Rows whose file name was not extracted are skipped without a
                                // message.
                                if (zipChildFigList.Exists(item => item == fn))
                                {
                                    var list = new BihinList();

                                    list.Visibility = 1;
                                    list.Bihin_name = csvReader.GetField<string>(0);
                                    // The stored path is relative to the data directory: the
                                    // folder name, a backslash and the file name.
                                    list.Path = CommonConst.FOLDER_NAME_ADDITIONAL_BIHIN + @"\" + fn;
                                    list.Group_id = csvReader.GetField<int>(2);

                                        var useBuhin = csvReader.GetField<int>(3); // 1: Gaikou, 2: Houi, 3: Kaidan
                                        list.Init_anchor = csvReader.GetField<int>(4);
                                        list.Class_id = csvReader.GetField<int>(5);
                                        // Width and height are read as doubles and truncated
                                        // toward zero by the cast; for example, 910.7 becomes 910.
                                        list.Width = (int)csvReader.GetField<double>(6);
                                        list.Height = (int)csvReader.GetField<double>(7);
                                        // The usage code sets at most one of the three flags. Any
                                        // value other than 1, 2 or 3 leaves all three at 0.
                                        list.Gaikou = (byte)((useBuhin == 1) ? 1 : 0);
                                        list.Houi = (byte)((useBuhin == 2) ? 1 : 0);
                                        list.Kaidan = (byte)((useBuhin == 3) ? 1 : 0);

                                    // Insert into the database
                                    if (DBAccess.InsertBihinList(DBAccess.GetUserConnectionString(), list))
                                    {
                                        addList.Add(fn);
                                    }
                                    else
                                    {
                                        // A false return from InsertBihinList counts as a database
                                        // failure and is reported separately from extraction
                                        // failures.
                                        DBAddList.Add(fn);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception while reading a CSV shows an error and returns false at
                        // once. The summary message and the deletion of unregistered figures below
                        // then do not happen.
                        MessageBox.Show("備品リストの書込みに失敗しました。", "備品追加", MessageBoxButton.OK, MessageBoxImage.Error);
                        logger.Warn("Err: read bihin csv: " + e);
                        return false;
                    }
                }

                // The summary lists added names, extraction failures and database failures in that
                // order, with each name on its own line.
                var message = "";
                if (addList.Count != 0)
                {
                    message += "以下の備品を追加しました。";
                    addList.ForEach(item => message += Environment.NewLine + item);
                }
                if(zipFigAddErrorList.Count != 0)
                {
                    message += Environment.NewLine + "以下の備品のファイルコピーに失敗しました。(重複を含む)";
                    zipFigAddErrorList.ForEach(item => message += Environment.NewLine + item);
                }
                if (DBAddList.Count != 0)
                {
                    message += Environment.NewLine + "以下の備品のDBへの登録に失敗しました。(重複を含む)";
                    DBAddList.ForEach(item => message += Environment.NewLine + item);
                }

                // Extracted figures that are not in addList are deleted. This covers figures no
                // CSV row mentioned and those whose insert failed; for example, extracting a.fig
                // and b.fig with only a.fig inserted deletes b.fig.
                var unlisted = zipChildFigList.FindAll(file => !(addList.Exists(list => list == file)));

                try
                {
                    // One failed delete throws out of ForEach, so later files in the list stay in
                    // place, and a note is appended to the message.
                    unlisted.ForEach(item => {
                        item = Path.Combine(savefolder , item);
                        File.Delete(item);
                     });
                }
                catch (Exception e)
                {
                    message += Environment.NewLine + "DB未登録ファイルの削除に失敗";
                    logger.Warn("Err: delete unlisted fig file: " + e);
                }

                MessageBox.Show(message, "備品追加", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return (addList.Count != 0);
        }

        /// <summary>
        /// Status callback handed to every CloudService created in this window. It copies the
        /// service's switch, storage, auto-update flag, usage rate and user name into the view
        /// model. The string argument is not read. When auto-update is off, radioEveryCheck is
        /// checked so the ribbon matches.
        /// </summary>
        private void StatusChangedClouseService(string str)
        {
            CloudService  cloud = AppStorage.Instance.Cloud;
            if (cloud != null)
            {
                ViewModel.SwitchCloud = cloud.SwitchCloud;
                ViewModel.StatusCloudStorage = cloud.Storage;
                ViewModel.IsAutoUpToCloud = cloud.IsAutoUpdate;
                if (!cloud.IsAutoUpdate) radioEveryCheck.IsChecked = true;
                ViewModel.CloudStorageRatio = cloud.UseRate;
                ViewModel.CloudUserName = cloud.UserName;
            }
        }

        private async void CloudPageButton_Click(object sender, RoutedEventArgs e)
        {
            CloudService cloud = AppStorage.Instance.Cloud;
            // With an active cloud service, the management URL is fetched first and then opened;
            // if no URL comes back, nothing is shown. Without an active service, only the Trial
            // plan opens the trial page, and other plans do nothing.
            if (cloud != null && ViewModel.SwitchCloud)
            {
                await cloud.GetManagementURL();
                if (cloud.ManagementUrl != null && !CommonUtils.OpenUri(cloud.ManagementUrl))
                {
                    MessageBox.Show("URLが見つかりませんでした。", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else if(AppStorage.Instance.Plan.Type == PlanType.Trial)
            {
                if (!CommonUtils.OpenUri(CommonConst.CLOUD_SERVICE_TRIAL_URL))
                {
                    MessageBox.Show("URLが見つかりませんでした。", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void ClickConnectToCloud(object sender, RoutedEventArgs e)
        {
            // Trial plans cannot change the cloud connection. An existing service toggles its
            // activation unless a request is still running, in which case the click is ignored.
            // Without a service, a new one is created, stored in AppStorage, switched on and
            // started.
            if (AppStorage.Instance.Plan.Type == PlanType.Trial) return; // ※変更はできません。
            CloudService cloud = AppStorage.Instance.Cloud;
            if (cloud != null)
            {
                if (cloud.IsProcessing) return;
                cloud.ChangeActivateCloud();
            }
            else
            {
                cloud = new CloudService(StatusChangedClouseService);
                AppStorage.Instance.Cloud = cloud;
                cloud.SwitchCloud = true;
                cloud.StartCloud();
            }
        }

        private void RadioButton_Click_CloudUpData(object sender, RoutedEventArgs e)
        {
            // Copies the auto-upload choice from the view model into the current cloud service.
            AppStorage.Instance.Cloud.IsAutoUpdate = ViewModel.IsAutoUpToCloud;
        }


        private void CloudUserName_Button_Click(object sender, RoutedEventArgs e)
        {
            var service = AppStorage.Instance.Cloud;
            if (service == null) return;
            var d = new CloudUserNameDialog();
            // The dialog is prefilled with the current name only when that name has non-whitespace
            // text. The name changes only when the dialog is confirmed.
            if (!(string.IsNullOrWhiteSpace(service.UserName))) d.ViewModel.CloudName = service.UserName;
            if (d.ShowDialog().Value)
            {
                service.UserName = d.ViewModel.CloudName;
            }
        }

        private void PremiumFolderButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog(CommonConst.PREMIUM_DATA_FOLDER_PATH);
        }

        private void Backstage_OpenImageOutput(object sender, RoutedEventArgs e)
        {
            Backstage.IsOpen = true;
            BackstageTabControl.SelectedItem = BackTabImageOutput;
        }

        /// <summary>
        /// Exports the current drawing as an .mdzx file and posts it as multipart form data to the
        /// upload URL in CommonConst, using the account fields held on App's argument object. A Tag
        /// of template registers a new template under a name the user types; other buttons upload
        /// an image for the values already held on App.
        /// </summary>
        private async void IeloveUploadCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // An upload needs a drawing with at least one item on the current figure.
            if(CadView.Cad == null || CadView.Cad.Figure.items.Count ==0)
            {
                MessageBox.Show("図面が入力されていません。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string templateName = "";
            // The button's Tag selects the mode. InputBox returns an empty string when the user
            // cancels, and an empty name aborts the upload here.
            var tag = (string)(e.OriginalSource as System.Windows.Controls.Button).Tag;
            if("template" == tag)
            {
                templateName = Interaction.InputBox("テンプレート名を入力してください", "間取図名登録", "");
                if (templateName.Length == 0) return;
            }

            // 統一するために画像出力と同じ処理で画像を作成する。
            var setting = SettingsStorage.Instance.UserSettingImage;
            // The image settings object from SettingsStorage is written directly: a fixed 640 ×
            // 640 size and format 0, with floor pattern, tatami, fill style and effect taken from
            // the image output panel. The effect falls back to none when the panel's format is EMF
            // or SVG.
            setting.Size_value = ImageOutput.ViewModel.SizeValue;
            setting.Size_width = 640;
            setting.Size_height = 640;
            setting.File_format = 0;
            setting.Floor_pattern = (byte)(ImageOutput.ViewModel.IsCheckedFloorPattern ? 1 : 0);
            setting.Floor_tatami = (byte)(ImageOutput.ViewModel.IsCheckedTatami ? 1 : 0);
            setting.Floor_style = (int)ImageOutput.ViewModel.FloorStyle;
            setting.Effect_style = isAffectable(ImageOutput.ViewModel.FileFormat) ? (int)ImageOutput.ViewModel.EffectType : (int)ImageEffectType.Non;
            // The same values are copied onto the drawing's own print settings, where they remain
            // after the upload.
            CadView.Cad.CadSetting.PrintFillStyle = setting.Floor_style;
            CadView.Cad.CadSetting.PrintFloorPattern = (setting.Floor_pattern == 1);
            CadView.Cad.CadSetting.PrintTatami = (setting.Floor_tatami == 1);
            CadView.Cad.CadSetting.PrintEffect = setting.Effect_style;

            // クラウドに送るファイルを作成。
            var filename = System.IO.Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".mdzx";
             // The temporary file goes to the Downloads folder under the user profile with a
             // random name, and it is deleted after the request finishes.
             var pathName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Downloads", filename);
            CadView.Save4ielove(pathName, setting);

            var postUrl = CommonConst.UPLOAD_IELOVE_URL;

            using (FileStream fs = new FileStream(pathName, FileMode.Open, FileAccess.Read))
            {
                var uploadFilecontent = new MultipartFormDataContent();
                // Every request carries account, group and type fields; the rest depends on the
                // mode. Template mode adds a further type part and the name, a madori-type request
                // adds templateId, and anything else adds bknId and imageNum.
                AddParam(uploadFilecontent, "accountId", App.ieloveArgs.AccountId);
                AddParam(uploadFilecontent, "groupId", App.ieloveArgs.GroupId);
                AddParam(uploadFilecontent, "bknType", App.ieloveArgs.BknType);

                if ("template" == tag)
                {
                    AddParam(uploadFilecontent, "bknType", "madori");
                    AddParam(uploadFilecontent, "name", templateName);
                }
                else if (App.ieloveArgs.BknType == "madori")
                {
                    AddParam(uploadFilecontent, "templateId", App.ieloveArgs.TemplateId);
                }
                else
                {
                    AddParam(uploadFilecontent, "bknId", App.ieloveArgs.BknId);
                    AddParam(uploadFilecontent, "imageNum", App.ieloveArgs.ImageNum);
                }
                // The file part streams from the open FileStream, so the stream must stay open
                // until PostRequestAsync completes. The using block ends only after the response
                // has been handled.
                var fileContent = new StreamContent(fs);
                fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name = "fileData",
                    FileName = "honya"
                };
                fileContent.Headers.ContentType = new MediaTypeHeaderValue("binary/octet-stream");

                uploadFilecontent.Add(fileContent);
                // The API key header is set on the multipart content itself.
                uploadFilecontent.Headers.Add("x-api-key", App.ieloveArgs.Key);

                ConnectCloud http = new ConnectCloud();
                var result = await http.PostRequestAsync<ConnectCloud.IeloveResponse>(postUrl, uploadFilecontent);

                // Success requires a response whose result field equals the code compared here;
                // that also enables template use on App's argument object. A null response or any
                // other code logs the result and detail and shows a warning.
                if (result != null && result.result == "0000")
                {
                    App.ieloveArgs.IsEnableTemplate = true;
                    string msg;
                    if("template" == tag)
                    {
                        msg = $"間取図を新規登録しました。 間取り図番号: {result.message}";
                    }
                    else
                    {
                        msg = "いえらぶCLOUDへ間取り画像をアップロードしました。";
                    }
                    MessageBox.Show(msg, Properties.Settings.Default.App_Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    logger.Warn($"upload result={result?.result}, detail={result?.detail}.");
                    MessageBox.Show("間取り画像のアップロードに失敗しました。", Properties.Settings.Default.App_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            // The file is removed only after the using block has closed the stream.
            File.Delete(pathName);
        }

        private void AddParam(MultipartFormDataContent content, string name, string value)
        {
            // Each text field becomes its own part, with a form-data Content-Disposition carrying
            // the field name.
            var part = new StringContent(value);
            part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = name
            };
            content.Add(part);
        }

        private void Notify(string message)
        {
            // Shows a non-modal popup with the given text for eight seconds (Delay 8000 ms). The
            // body colour is parsed from a WPF colour string and rebuilt as a System.Drawing.Color
            // because the popup uses System.Drawing types. The header is shrunk to 1 pixel and the
            // grip is hidden.
            System.Drawing.Color col = new System.Drawing.Color();
            // when using colors direct from a Wpf element or window you need to convert it
            System.Windows.Media.SolidColorBrush Brush = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFAF0");

            // now you have the Alpha, Red, Green and Blue components even if they are not all visible.
            col = System.Drawing.Color.FromArgb(Brush.Color.A, Brush.Color.R, Brush.Color.G, Brush.Color.B);

            Tulpep.NotificationWindow.PopupNotifier popup = new Tulpep.NotificationWindow.PopupNotifier();
            popup.Delay = 8000;
            popup.Size = new System.Drawing.Size(400, 110);
            popup.ShowGrip = false;
            popup.HeaderHeight = 1;
            popup.TitleText = "間取りクラウド";
            popup.ContentText = message;
            popup.BodyColor = col;
            popup.ContentFont = new System.Drawing.Font("メイリオ", 11, System.Drawing.FontStyle.Bold);
            popup.Popup();
        }

        #region ウィンドウの構築と文書
        /// <summary>
        /// ログ
        /// </summary>
        public static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// コピーした要素（貼り付けの元）
        /// </summary>
        public static CadFigure CadCopyData;

        /// <summary>
        /// モジュールの分割数の選択肢（グリッドのボタン。Spaceキーで順に切り替わる）
        /// </summary>
        private static readonly string[] DefaultGridNumberList = { "1", "2", "3", "4", "6", "8" };

        /// <summary>
        /// 自動保存のタイマー
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// 入力タブで最後に選んでいた入力の種類
        /// </summary>
        private HeyaGroupType lastHeyaGroupType = HeyaGroupType.Heya;

        /// <summary>
        /// 利用者が選んだ位置指定の方法（点で指定するか）
        /// </summary>
        private bool LastUserSelectCurIsPoint;

        /// <summary>
        /// 表示中の図面
        /// </summary>
        public CadView CadView
        {
            // Null when no tab is selected or when the selected tab holds something other than a
            // CadView. Handlers that start an operation return early in that case.
            get { return DocumentPane?.SelectedContent?.Content as CadView; }
        }

        private CadView cadView
        {
            // Lower-case alias of CadView. Both names read the selected tab again on every access.
            get { return CadView; }
        }

        /// <summary>
        /// 開いている全ての図面
        /// </summary>
        private IEnumerable<CadView> cadViews
        {
            // Enumerated lazily. A caller that may change views while looping takes a snapshot
            // first, as ReloadRibbonUI does with ToList.
            get { return DocumentPane.Children.Select(x => x.Content).OfType<CadView>(); }
        }

        public MainWindow()
        {
            InitializeComponent();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.fontCon = StringFontController;
            // Size changes in the input panel resize the fixture being placed in the selected
            // view, truncated to int.
            InputBihinSizeController.ViewModel.bihinSizeChanged = vm => cadView?.changeBihinSize((int)vm.WidthOfBihin, (int)vm.HeightOfBihin);
            InputHeyaOtherController.setInputData(InputTextEditController.ViewModel, InputHeyaFloorController.ViewModel, InputHeyaTexController.ViewModel, InputHeyaWallController.ViewModel);
            // Panel and edit-ribbon delegates are wired once here. They act on whichever view is
            // selected when they fire.
            setupPanelEditing();
            setupEditBihin();
            // 配置の備品一覧のリンク（入力・編集タブ）
            InputBihinPlaceController.hyperlinkClick = EditBihinPlaceController.hyperlinkClick = obj => showBihinDialog();

            // FileIndex is read and then incremented, so with FileIndex 1 this tab is named 図面1
            // and the next new tab gets 2. This tab is created before the selection hook below is
            // added, so selecting it does not run documentSelected.
            NewDocument("図面" + AppStorage.FileIndex++);
            // 選ぶ図面のタブが替わったら、その図面の設定に合わせる
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(LayoutDocumentPane.SelectedContentIndexProperty, typeof(LayoutDocumentPane))
                .AddValueChanged(DocumentPane, (s, e) => documentSelected());

            // プランが変わったら画面とクラウドを合わせる
            AppStorage.Instance.changedPlan += changedPlan;
            // When no plan is loaded yet, nothing is applied now; the subscription above handles
            // later plan changes.
            if (AppStorage.Instance.Plan != null) changedPlan(AppStorage.Instance.Plan.Type);

            // 5分ごとに自動保存
            dispatcherTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMinutes(5) };
            // The timer runs at Background priority on the UI dispatcher, so each autosave tick
            // waits behind pending input and rendering.
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            dispatcherTimer.Start();
        }

        /// <summary>
        /// 新しい図面のタブを作って選択する
        /// </summary>
        /// <param name="title">タブの名前</param>
        /// <returns>作った図面</returns>
        private CadView NewDocument(string title)
        {
            // Every view gets the same callbacks into this window. The floor callback captures the
            // new view itself, while the others act on whatever view is selected when they are
            // called.
            var view = new CadView(ViewModel);
            view.changeModuleDelegate = changeModulFromCadview;
            view.changeDistGridDelegate = changeDispGridFromCadview;
            view.changeStateCallback = cadViewStateChanged;
            view.selectCallBack = cadViewSelected;
            view.floorReloadCallBack = () => floorReload(view);
            view.dragFileDelegate = dragFile;

            var doc = new LayoutDocument { Title = title, Content = view };
            DocumentPane.Children.Add(doc);
            // Selecting the new tab makes it the target of cadView before the grid panel and plan
            // values below are applied.
            DocumentPane.SelectedContentIndex = DocumentPane.Children.IndexOf(doc);

            view.ResetExFilter();
            // カーソルはリボンの点指定に合わせる
            view.crossCursor(!ViewModel.IsPointCur);
            // Passing null resets this document's grid choices to the defaults.
            MakeGridButtonsPanel(null, view.Cad.CadSetting.GridNumber);
            AppStorage.Instance.Plan?.SetPlanValue(view);
            return view;
        }

        /// <summary>
        /// 選んだ図面の設定を、設定の参照先とリボンに戻す
        /// </summary>
        private void documentSelected()
        {
            var setting = cadView?.Cad?.CadSetting;
            if (setting == null) return;
            // AppStorage.Instance.CadSetting is the shared setting that many handlers read and
            // write, so it is re-pointed at each newly selected document.
            AppStorage.Instance.CadSetting = setting;
            // An empty stored list falls back to the defaults. For example, a document left with
            // choices 5, 10, 50 and 100 gets those back in the module menu.
            MakeGridButtonsPanel(setting.GridNumberList.Count > 0 ? setting.GridNumberList : null, setting.GridNumber);
            ReloadRibbonUI();
            // 敷地の編集は図面ごとなので、敷地入力ボタンを選んだ図面に合わせる
            ShikichiEditButton.IsChecked = cadView.groupOp is CadView.ShikichiControlOp;
            // 部屋の欄は選んだ図面の選択と部屋の単位に合わせる（他のパネルは選択が無い時だけ入力に戻す）
            if (selectedOne() == null || LeftLayoutAnchorable.Content is HeyaUserControl) setPanelSelectData();
            if (selectedHeyaRoom == null && HeyaUserControl.Instance != null) setInputHeyaData(HeyaUserControl.Instance.ViewModel.Model);
        }

        /// <summary>
        /// ドロップされたファイルを新しいタブで開く（旧形式の図面も同じOpenで開く）
        /// </summary>
        private void dragFile(string filePath)
        {
            // 画像かSVGのファイルは開いている図面の下絵にする
            if (cadView != null && CadView.isPictureFile(filePath))
            {
                loadSketch(filePath);
                return;
            }
            // Any other file opens in a new tab named after the file, without its extension.
            var view = NewDocument(Path.GetFileNameWithoutExtension(filePath));
            try
            {
                view.Open(filePath);
                AppStorage.Instance.Plan?.SetPlanValue(view);
                view.ResetExFilter();
                MakeGridButtonsPanel(null, view.Cad.CadSetting.GridNumber);
                AddRecentFile(filePath);
            }
            catch (Exception e)
            {
                // 開けなかったタブは閉じる
                DocumentPane.Children.Remove(DocumentPane.Children.First(x => x.Content == view));
                // After the failed tab is removed, the last remaining tab is selected; with no
                // tabs left, the index becomes -1.
                DocumentPane.SelectedContentIndex = DocumentPane.Children.Count - 1;
                logger.Warn("Err: open file: " + e);
                MessageBox.Show("ファイルを開けませんでした。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 図面の操作や選択が変わった時、編集タブの表示を合わせる
        /// </summary>
        private void cadViewStateChanged()
        {
            var view = cadView;
            if (view?.Cad == null) return;
            // 開いた図面にグリッドの選択肢が無ければ作る
            if (view.Cad.CadSetting.GridNumberList.Count == 0) MakeGridButtonsPanel(null, view.Cad.CadSetting.GridNumber);
            // 下絵のタブは、階の切り替えや元に戻すで下絵が出来たり無くなったりするのに合わせる
            if (MyRibbon.SelectedTabItem?.Tag is RibbonTabType tab && tab == RibbonTabType.Sketch) SetSketchRibbon();
            // 備品の編集中は編集の終わりで元に戻す
            if (ViewModel.EdittingBihin != null) return;
            var sel = view.Cad.SelectItems;
            setPanelSelectData();
            // The fixture groups on the edit ribbon appear only for a single selected fixture
            // while the select operation is active. Any other state hides them through
            // SetEditRibbonItemsNeutral.
            if (view.isSelectOp() && sel != null && sel.Count == 1 && sel[0] is CadBihin)
            {
                EditRibbonGroupBox_BihinEdit.Visibility = Visibility.Visible;
                EditRibbonGroupBox_ChangeBihinSize.Visibility = Visibility.Visible;
                EditRibbonGroupBox_ChangeBihinPlace.Visibility = Visibility.Visible;
                EditRibbonGroupBox_ChangeBihinPosType.Visibility = Visibility.Visible;
                showEditBihin((CadBihin)sel[0]);
            }
            else
            {
                SetEditRibbonItemsNeutral();
            }
        }

        /// <summary>
        /// 一つだけ選んだ要素（選択の操作中でなければnull）
        /// </summary>
        private CadElement selectedOne()
        {
            var sel = cadView?.Cad?.SelectItems;
            // Returns null for zero or several selected items. It also returns null while another
            // operation, such as an input, is active, even if one item is selected.
            return sel?.Count == 1 && cadView.isSelectOp() ? sel[0] : null;
        }

        /// <summary>
        /// 一つだけ選んだ要素の種類の入力パネルが出ていれば、パネルをその要素の編集にする
        /// </summary>
        private void setPanelSelectData()
        {
            var panel = LeftLayoutAnchorable.Content;
            var one = selectedOne();
            // 部屋の選択が外れたら、部屋の欄を入力中の部屋の種類に戻す
            if (selectedHeyaRoom != null && !(one is CadRoom))
            {
                selectedHeyaRoom = null;
                inputHeyaRoom = null;
                InputHeyaFloorController.ViewModel.HeyaFloorGradStyle = inputHeyaGrad;
                setInputHeyaData(HeyaUserControl.Instance.ViewModel.Model);
            }
            // Case order matters. The Kaidan panel's catch-all case comes after the two staircase
            // cases, so with that panel shown a non-staircase selection only leaves select mode.
            // The later fixture and pillar cases are reached only when some other panel is shown,
            // and a selection with no matching panel leaves the panel unchanged.
            switch (one)
            {
                case CadTategu t when panel is TateguUserControl tu:
                    tu.SetSelectData(t);
                    break;
                case CadDraws d when panel is KabeHasiraUserControl kh:
                    kh.SetSelectData(d);
                    break;
                case CadKaidan k when panel is KaidanUserControl ku && k.PartIndex >= 0:
                    // 階段の選択解除で外れるので、選ぶたびに付け直す
                    ku.kaidanPropertyChanged -= KaidanUserControl_PropertyChanged;
                    ku.kaidanPropertyChanged += KaidanUserControl_PropertyChanged;
                    ku.SetSelectData(k);
                    break;
                // A fixture counts as a staircase here only when it is not also a pillar.
                case CadBihin b when b.isKaidan() && !b.isHasira() && panel is KaidanUserControl ku:
                    ku.SetSelectData(b);
                    break;
                case var _ when panel is KaidanUserControl ku:
                    // 階段を選んでいなければ、階段パネルは入力に戻す
                    ku.ViewModel.SelectMode = false;
                    break;
                case CadBihin b when b.isBihin() && panel is BihinUserControl bu:
                    bu.SetSelectData(b);
                    break;
                case CadBihin b when b.isHasira() && panel is KabeHasiraUserControl kh:
                    kh.SetSelectHasiraData(b);
                    break;
                case CadRoom r when panel is HeyaUserControl:
                    setSelectHeyaData(r);
                    break;
            }
        }

        /// <summary>
        /// 部屋の欄で編集している選択中の部屋（部屋の入力中はnull）
        /// </summary>
        private CadRoom selectedHeyaRoom;

        /// <summary>
        /// 部屋を選ぶ前の入力のグラデーション（部屋の種類は持たないので、選択が外れたら戻す）
        /// </summary>
        private GradationStyleType inputHeyaGrad;

        /// <summary>
        /// 選択中の部屋を部屋の欄（部屋名・床・テクスチャー・壁）に読み込み、欄の変更をその部屋に反映する
        /// </summary>
        private void setSelectHeyaData(CadRoom room)
        {
            // The input gradation is saved only when going from input to a first room selection.
            // Switching between rooms therefore keeps the value to restore once the selection is
            // dropped.
            if (selectedHeyaRoom == null) inputHeyaGrad = InputHeyaFloorController.ViewModel.HeyaFloorGradStyle;
            selectedHeyaRoom = room;
            // Only the first floor-layer attribute of the room's floor is read; it supplies hatch,
            // fill colour, hatch colour and image name.
            var yuka = room.getFloor().getLayerAttr(CadFigure.Layer.Floor)[0];
            // Each panel gets a change callback that edits this room through modifySelected. A
            // change therefore applies only while the room is still the single selection, and each
            // one is wrapped in its own command.
            InputTextEditController.SetTextData(InputFontController, room, null,
                (tvm, fvm) => modifySelected("部屋名の変更", true, room, () => CadView.BaseOp.setRoomName(room, tvm)));
            InputTextEditController.IsEnabled = true;
            InputHeyaFloorController.SetFloorData(yuka.hatching.HatchStyle, room.FloorGradStyle, new SolidColorBrush(yuka.fillColor), new SolidColorBrush(yuka.hatching.color), room.Opacity,
                fvm => modifySelected("床の変更", true, room, () => CadView.BaseOp.setRoomFloor(room, fvm, InputHeyaTexController.ViewModel)));
            // 床の画像の名前はテクスチャーのフォルダから（入力した部屋はフルパス）
            InputHeyaTexController.setTextureData(yuka.imageName != null, yuka.imageName == null ? null : Path.Combine(CommonConst.TEXTURE_FOLDER, yuka.imageName),
                htvm => modifySelected("床の変更", true, room, () => CadView.BaseOp.setRoomFloor(room, InputHeyaFloorController.ViewModel, htvm)));
            InputHeyaWallController.setWallData(room.kabeType,
                wvm => modifySelected("部屋の壁の変更", true, room, () => CadView.BaseOp.setRoomWall(room, wvm)));
        }

        /// <summary>
        /// 編集中のパネルの値が変わった時、選択中の要素に反映する（一度だけ登録）
        /// </summary>
        private void setupPanelEditing()
        {
            var tategu = TateguUserControl.Instance;
            // Each callback reads the panel's current target from its view model when it fires,
            // not when it is registered.
            tategu.ViewModel.dataChanged = vm => modifySelected("建具の変更", tategu.SelectMode, tategu.ViewModel.CadTategu, () => applyTategu(tategu.ViewModel));
            var kabe = KabeHasiraUserControl.Instance;
            kabe.ViewModel.dataChanged = vm =>
            {
                // 柱を選んでいる時は壁がnull
                if (kabe.ViewModel.CadBihin != null) modifySelected("柱の変更", kabe.SelectMode, kabe.ViewModel.CadBihin, () => applyHasira(kabe.ViewModel));
                else modifySelected("壁の変更", kabe.SelectMode, kabe.ViewModel.CadDraws, () => applyKabe(kabe.ViewModel));
            };
            var bihin = BihinUserControl.Instance;
            bihin.ViewModel.dataChanged = vm => modifySelected("備品の変更", bihin.SelectMode, bihin.ViewModel.CadBihin, () => applyBihin(bihin.ViewModel.CadBihin, bihin.ViewModel.SelectedViewModel));
            var kaidan = KaidanUserControl.Instance.ViewModel;
            kaidan.dataChanged = vm => modifySelected("階段の変更", kaidan.SelectMode, kaidan.CadBihin, () => applyBihin(kaidan.CadBihin, kaidan.SelectedViewModel));
        }

        /// <summary>
        /// 選択中の要素がパネルの編集しているものなら変更する。変わった時だけ元に戻せるように覚える
        /// </summary>
        private void modifySelected(string name, bool selectMode, CadElement ce, Action action)
        {
            // All three guards must pass: the panel is in select mode, it has a target, and that
            // target is the one item selected under the select operation. Otherwise panel changes
            // leave the drawing alone.
            if (!selectMode || ce == null || selectedOne() != ce) return;
            var command = new CadView.ModifyCadGeometryCommand(name, cadView.Cad.Figure);
            command.begin();
            action();
            // The element is marked modified between begin and done, after the action has run.
            ce.modified();
            command.done();
            cadView.redraw();
            // 備品は編集タブの表示も合わせる
            if (ce is CadBihin b) showEditBihin(b);
        }

        /// <summary>
        /// 編集タブの備品の大きさ・反転・基準位置を、選択中の備品の変更にする（一度だけ登録）
        /// </summary>
        private void setupEditBihin()
        {
            // 幅と高さの符号は反転なので、大きさの変更では残す
            EditBihinSizeController.ViewModel.bihinSizeChanged = vm => modifySelectedBihin("備品の大きさ変更",
                b => b.SetRect(b.Width < 0 ? -vm.WidthOfBihin : vm.WidthOfBihin, b.Height < 0 ? -vm.HeightOfBihin : vm.HeightOfBihin));
            // The flip sets each sign from its checkbox and keeps the magnitude: width 600 with
            // horizontal flip becomes -600, and unchecking gives 600 again. By the same sign rule,
            // the size delegate above turns a flipped width of -600 resized to 900 into -900. The
            // anchor below is mirrored when exactly one of the two sizes is negative.
            EditBihinPlaceController.ViewModel.flipBihinDelegate = vm => modifySelectedBihin("備品の反転",
                b => b.SetRect(vm.FlipHorizontal ? -Math.Abs(b.Width) : Math.Abs(b.Width), vm.FlipVertical ? -Math.Abs(b.Height) : Math.Abs(b.Height)));
            // 片側だけ反転した備品は、表示の基準位置を図形での位置に戻す（入力の基準位置と同じ）
            EditPosTypeController.ViewModel.posTypeChangedDelegate = pt => modifySelectedBihin("基準位置の変更",
                b => b.posType = (b.Width < 0) != (b.Height < 0) ? pt.flipH() : pt);
        }

        /// <summary>
        /// 選択中の備品を変更する
        /// </summary>
        private void modifySelectedBihin(string name, Action<CadBihin> action)
        {
            // Does nothing unless exactly one fixture is selected under the select operation.
            // Select mode is passed as true because the edit ribbon has no mode of its own.
            if (selectedOne() is CadBihin b) modifySelected(name, true, b, () => action(b));
        }

        /// <summary>
        /// 編集タブに備品の大きさ・反転・基準位置を出す
        /// </summary>
        private void showEditBihin(CadBihin b)
        {
            // Negative width and height act as the flip flags, and the size control receives the
            // signed values unchanged.
            EditBihinSizeController.SetBihinSize(b.Width, b.Height);
            EditBihinPlaceController.ViewModel.SetViewHorizontalCheckBox(b.Width < 0);
            EditBihinPlaceController.ViewModel.FlipVertical = b.Height < 0;
            EditPosTypeController.ViewModel.SetViewPosType(b.posType, b.Width < 0, b.Height < 0);
        }

        /// <summary>
        /// 建具パネルの選択を建具に（建具入力の操作と同じ属性）
        /// </summary>
        private void applyTategu(TateguUserControlViewModel vm)
        {
            var t = vm.CadTategu;
            // With no list selection nothing is applied, and the element keeps its current type.
            if (vm.SelectedTateguList == null) return;
            t.name = vm.SelectedTateguList.Tategu_name;
            // The group name is taken from the group list at the index of the TateguType value, so
            // the list order must follow that enum.
            t.groupName = vm.TateguGroupLists[(int)vm.TateguType].Group_name;
            t.tateguId = Tategu.getSeq(vm);
            t.isAmado = vm.IsCheckedAmado;
            t.isKousi = vm.IsCheckedKousi;
            t.isCenter = vm.IsCheckedCenter;
            t.isFrame = vm.IsCheckedWall;
            t.isUpside = vm.IsCheckedDashLine;
        }

        /// <summary>
        /// 壁パネルの色と厚さを壁に（部分壁の属性も作り直す）
        /// </summary>
        private void applyKabe(KabeHasiraUserControlViewModel vm)
        {
            var kabe = vm.CadDraws;
            var wall = kabe.getLayerAttr(CadFigure.Layer.Wall)?.Find(x => x.strokeType == KabeDeleteType.None);
            var white = kabe.getLayerAttr(CadFigure.Layer.Wall_White)?.Find(x => x.strokeType == KabeDeleteType.None);
            // Without a plain wall attribute nothing changes; the white attribute is optional.
            if (wall == null) return;
            wall.color = vm.ComboBackground;
            wall.PenSize = vm.ComboThickness;
            // The white line stays narrower by CadDoc.whiteOffset; for example, thickness 120
            // gives 120 minus that offset.
            if (white != null) white.PenSize = vm.ComboThickness - CadDoc.whiteOffset;
            CadDraws.AddAllWallAttr(kabe);
        }

        /// <summary>
        /// 壁・柱パネルで選んだ柱の種類を柱に（柱入力の操作と同じく、図形・名前・大きさ・種類のタグ）
        /// </summary>
        private void applyHasira(KabeHasiraUserControlViewModel vm)
        {
            var b = vm.CadBihin;
            // The figure is loaded from the data-directory path for the panel's pillar type, and
            // the type itself is stored as the tag text.
            var path = Path.Combine(CommonUtils.GetDataDirectoryPath(), CadBihin.GetHasiraPath(vm.InputType));
            b.figure = CadFigure.Load(path);
            b.name = path;
            b.initialize(path);
            b.tag = vm.InputType.ToString();
        }

        /// <summary>
        /// パネルで選んだ部品と基準位置を配置済みの部品に（部品が替われば図形と大きさも）
        /// </summary>
        private void applyBihin(CadBihin b, BihinViewListModel m)
        {
            if (m == null) return;
            // The figure is replaced only when the chosen item's path differs and its figure
            // loads. Otherwise only the anchor changes.
            if (b.relativePath != m.RelativePath && BihinView.loadFigure(m.Path) is CadFigure figure)
            {
                b.figure = figure;
                b.name = m.Name;
                // The flip flags are read before initialize and reapplied after it. For example, a
                // width of -600 before and 800 after initialize ends up as -800.
                bool flipH = b.Width < 0, flipV = b.Height < 0;
                b.initialize(m.Path);
                // 反転はパネルの表示のまま残す
                b.SetRect(flipH ? -b.Width : b.Width, flipV ? -b.Height : b.Height);
            }
            b.posType = m.InitAnchor;
        }

        /// <summary>
        /// 図面側（Escキー）で選択に戻った時
        /// </summary>
        private void cadViewSelected()
        {
            CommandChanged(null);
            RibbonSelectButton.IsChecked = true;
        }

        /// <summary>
        /// プランで階の使用可否が変わった時、階のボタンを作り直し、使えない階を表示していれば使える階にする
        /// </summary>
        private void floorReload(CadView view)
        {
            if (view.Cad?.Figure == null) return;
            view.makeFloorButtons();
            // When the current floor is still usable, nothing else changes. Otherwise the active
            // default floor wins, then any active floor; with no active floor the view stays where
            // it is.
            if (view.Cad.Figure.isActive) return;
            var figure = view.Cad.Floors.FirstOrDefault(x => x.isActive && x.isDefault) ?? view.Cad.Floors.FirstOrDefault(x => x.isActive);
            if (figure != null) view.changeFloor(figure);
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // These settings in the shared view model apply to every open view, so each case
            // covers all documents, not only the selected one.
            switch (e.PropertyName)
            {
                case nameof(MainWindowViewModel.SnapValue):
                    // スナップが変わるとガイド線の表示も変わる
                    foreach (var v in cadViews)
                    {
                        v.SnapWall();
                        v.ResetExFilter();
                        v.redraw();
                    }
                    break;
                case nameof(MainWindowViewModel.IsGridShow):
                    foreach (var v in cadViews) v.redraw();
                    break;
                case nameof(MainWindowViewModel.IsPointCur):
                    ChangeCurType(ViewModel.IsPointCur);
                    break;
            }
        }
        #endregion

        #region リボン
        /// <summary>
        /// 表示フィルタのボタンと種類
        /// </summary>
        private IEnumerable<KeyValuePair<ToggleButton, FilterType>> FilterButtons
        {
            get
            {
                // The ten pairs are produced anew on each enumeration. Filter types missing from
                // this list keep whatever bit the view already has.
                yield return new KeyValuePair<ToggleButton, FilterType>(FilterButtonHeya, FilterType.Heya);
                yield return new KeyValuePair<ToggleButton, FilterType>(FilterButtonKabe, FilterType.Kabe);
                yield return new KeyValuePair<ToggleButton, FilterType>(FilterButtonMoji, FilterType.Moji);
                yield return new KeyValuePair<ToggleButton, FilterType>(FilterButtonTategu, FilterType.Tategu);
                yield return new KeyValuePair<ToggleButton, FilterType>(FilterButtonBihin, FilterType.Bihin);
                yield return new KeyValuePair<ToggleButton, FilterType>(FilterButtonGaikou, FilterType.Gaikou);
                yield return new KeyValuePair<ToggleButton, FilterType>(FilterButtonKaidan, FilterType.Kaidan);
                yield return new KeyValuePair<ToggleButton, FilterType>(FilterButtonSen, FilterType.Sen);
                yield return new KeyValuePair<ToggleButton, FilterType>(FilterButtonSunpou, FilterType.Sunpou);
                yield return new KeyValuePair<ToggleButton, FilterType>(FilterButtonHoui, FilterType.Houi);
            }
        }

        /// <summary>
        /// 表示フィルタのボタンを指定のものだけ isChecked にし、他は逆にして、図面の表示フィルタに反映する
        /// </summary>
        private void CheckedToggleButton(bool isChecked, params ToggleButton[] buttons)
        {
            foreach (var pair in FilterButtons)
            {
                // Example: isChecked true with FilterButtonSen checks only the line button and
                // unchecks the other nine; isChecked false inverts that.
                pair.Key.IsChecked = buttons.Contains(pair.Key) ? isChecked : !isChecked;
            }
            ApplyFilter();
        }

        /// <summary>
        /// 表示フィルタのボタンが押された時
        /// </summary>
        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyFilter();
        }

        /// <summary>
        /// 表示フィルタのボタンの状態を図面に反映する（ボタンの無い種類は通常表示のまま）
        /// </summary>
        private void ApplyFilter()
        {
            if (cadView == null) return;
            // Starts from the view's current filter so that bits without a button, such as
            // KabeWhite, survive. Checked buttons set their bit and unchecked ones clear it.
            int filter = cadView.Filter;
            foreach (var pair in FilterButtons)
            {
                if (pair.Key.IsChecked == true) filter |= pair.Value.MaskBit();
                else filter &= ~pair.Value.MaskBit();
            }
            cadView.Filter = filter;
            cadView.redraw();
        }

        /// <summary>
        /// 入力の種類のボタンを command のものだけ押された状態にする（nullなら全て離す）
        /// </summary>
        private void CommandChanged(object command)
        {
            foreach (var group in RibbonTabItemHeya.Groups)
            {
                foreach (var item in group.Items)
                {
                    if (item is ToggleButton menu && menu.Tag != null)
                    {
                        // Only toggle buttons with a Tag on the room tab take part. With command
                        // null no Tag equals it, so all of them are released.
                        menu.IsChecked = menu.Tag.Equals(command);
                    }
                }
            }
        }

        /// <summary>
        /// 選択ボタン：図面を選択の操作にする
        /// </summary>
        private void RibbonSelectButton_Click(object sender, RoutedEventArgs e)
        {
            if (cadView == null) return;
            // Input buttons are released before the select button is pressed and the view is
            // switched to selection.
            CommandChanged(null);
            RibbonSelectButton.IsChecked = true;
            cadView.selectOp();
        }

        /// <summary>
        /// 備品編集ボタン：選択した備品の図形の編集を始める。編集中なら終える
        /// </summary>
        private void BihinEdit_Click(object sender, RoutedEventArgs e)
        {
            if (cadView == null) return;
            if (ViewModel.EdittingBihin == null)
            {
                setupBihinEditing();
            }
            else
            {
                // Clearing the group operation ends fixture editing, and selectOp then puts the
                // view back into selection.
                cadView.newGroupOp(null);
                cadView.selectOp();
            }
        }

        /// <summary>
        /// グリッド（モジュールの分割数）のボタンを作る
        /// </summary>
        /// <param name="gridList">分割数の選択肢（nullなら既定）</param>
        /// <param name="gridNumber">選ぶ分割数</param>
        private void MakeGridButtonsPanel(List<string> gridList, int gridNumber)
        {
            // The list is stored on the selected document's setting, or on the shared one when no
            // view exists. Null stores a fresh copy of the defaults, so later changes to that list
            // never touch the static array.
            var setting = cadView?.Cad?.CadSetting ?? AppStorage.Instance.CadSetting;
            if (setting != null) setting.GridNumberList = gridList ?? new List<string>(DefaultGridNumberList);
            ModuleButton.Items.Clear();
            foreach (var g in gridList ?? new List<string>(DefaultGridNumberList))
            {
                // Each entry must be an integer string, because it is parsed into the item's Tag
                // and the click handler casts the Tag back to int.
                var item = new Fluent.MenuItem { Header = g, Tag = int.Parse(g), IsCheckable = true };
                item.Click += (s, e) => SetGridNumber((int)((Fluent.MenuItem)s).Tag);
                ModuleButton.Items.Add(item);
            }
            SetGridNumber(gridNumber);
        }

        /// <summary>
        /// グリッドの分割数を図面に設定し、ボタンの選択を合わせる
        /// </summary>
        private void SetGridNumber(int gridNumber)
        {
            cadView?.SetGrid(gridNumber);
            foreach (var item in ModuleButton.Items.OfType<Fluent.MenuItem>())
            {
                // Only the item whose Tag equals the number is checked. With no match, such as 7
                // against the defaults, every item ends up unchecked.
                item.IsChecked = (int)item.Tag == gridNumber;
            }
        }

        /// <summary>
        /// 壁厚の設定を入力パネルに反映する
        /// </summary>
        private void ReloadUserControl()
        {
            // Only an open wall/pillar panel is updated here.
            if (LeftLayoutAnchorable.Content is KabeHasiraUserControl uc)
            {
                uc.ViewModel.ComboThickness = AppStorage.Instance.CadSetting.KabeSize;
            }
        }

        /// <summary>
        /// プランの制限を図面に当て、リボンの値を設定に合わせる
        /// </summary>
        private void ReloadRibbonUI()
        {
            // ToList takes a snapshot of the open views before the plan values are applied to
            // each.
            foreach (var v in cadViews.ToList())
            {
                AppStorage.Instance.Plan.SetPlanValue(v);
            }
            var setting = AppStorage.Instance.CadSetting;
            if (setting == null) return;
            ViewModel.KabeSize = setting.KabeSize;
            // The stored colour string is parsed back into a WPF Color; an empty value leaves the
            // ribbon colour unchanged.
            if (!string.IsNullOrEmpty(setting.KabeColor)) ViewModel.KabeColor = (Color)ColorConverter.ConvertFromString(setting.KabeColor);
        }

        /// <summary>
        /// 編集タブの備品用のグループを隠す
        /// </summary>
        private void SetEditRibbonItemsNeutral()
        {
            // 備品の編集中は編集の終わりで隠す
            if (ViewModel.EdittingBihin != null) return;
            // Collapsed removes the groups from the layout. This differs from the Hidden state set
            // during fixture editing, which keeps their space.
            EditRibbonGroupBox_BihinEdit.Visibility = Visibility.Collapsed;
            EditRibbonGroupBox_ChangeBihinSize.Visibility = Visibility.Collapsed;
            EditRibbonGroupBox_ChangeBihinPlace.Visibility = Visibility.Collapsed;
            EditRibbonGroupBox_ChangeBihinPosType.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// データフォルダの下のフォルダをエクスプローラーで開く（無ければ作る）
        /// </summary>
        private void OpenFileDialog(string folder)
        {
            var path = Path.Combine(CommonUtils.GetDataDirectoryPath(), folder);
            // CreateDirectory does nothing when the folder already exists, so it can be called
            // every time before opening.
            Directory.CreateDirectory(path);
            System.Diagnostics.Process.Start("explorer.exe", path);
        }

        /// <summary>
        /// 画像の効果をかけられる形式か（ベクター形式のEMF、SVGはかけない）
        /// </summary>
        private bool isAffectable(ImageType type)
        {
            return type != ImageType.EMF && type != ImageType.SVG;
        }
        #endregion

        #region 入力の開始
        /// <summary>
        /// 部屋の入力（矩形、多角形、円弧）
        /// </summary>
        private void setInputHeyaType(HeyaUserControl.FormSelectArgs.selectType type)
        {
            if (cadView == null) return;
            var tvm = InputTextEditController.ViewModel;
            var fvm = InputHeyaFloorController.ViewModel;
            var htvm = InputHeyaTexController.ViewModel;
            var wvm = InputHeyaWallController.ViewModel;
            // The room panel is refreshed from the chosen room type before the operation is
            // created with the four panel view models.
            setInputHeyaData(HeyaUserControl.Instance.ViewModel.Model);
            switch (type)
            {
                case HeyaUserControl.FormSelectArgs.selectType.POLY:
                    cadView.newOp(new CadView.RoomPolyOp(cadView, tvm, fvm, htvm, wvm));
                    break;
                case HeyaUserControl.FormSelectArgs.selectType.ARC:
                    cadView.newOp(new CadView.RoomArcOp(cadView, tvm, fvm, htvm, wvm));
                    break;
                // Any other shape type falls back to the rectangle operation.
                default:
                    cadView.newOp(new CadView.RoomRectOp(cadView, tvm, fvm, htvm, wvm));
                    break;
            }
        }

        /// <summary>
        /// 入力欄に読み込んである部屋の種類と、その時の図面の部屋の単位
        /// </summary>
        private RoomList inputHeyaRoom;
        private int inputHeyaUnit;

        /// <summary>
        /// 部屋の一覧で選んだ部屋の種類を入力欄に読み込む（入力方法を変えただけのときは入力欄の変更を残す。
        /// 図面の部屋の単位が違えば、部屋名の単位を合わせるために読み直す）
        /// </summary>
        private void setInputHeyaData(HeyaListViewModel model)
        {
            RoomList room = model?.Room;
            int unit = AppStorage.Instance.CadSetting.RoomUnit;
            // Returns early when no room type is chosen, or when the same type is already loaded
            // at the same room unit. Picking the same type again after only changing the shape
            // keeps the user's panel edits, while a unit change reloads the panel.
            if (room == null || room == inputHeyaRoom && unit == inputHeyaUnit) return;
            inputHeyaRoom = room;
            inputHeyaUnit = unit;
            InputTextEditController.isInput = true;
            InputTextEditController.SetTextData(InputFontController, null, room, null);
            // 部屋名の欄は部屋の種類を読み込んでから使える（部屋名の元が無いと欄の処理が動かない）
            InputTextEditController.IsEnabled = true;
            // 部屋の種類は透明度を持たないので、新しい部屋と同じ不透明にする
            InputHeyaFloorController.SetFloorData((HatchingStyleType)room.Floor_style, InputHeyaFloorController.ViewModel.HeyaFloorGradStyle, model.Color, CommonUtils.GetBrush(room.Floor_color), 1.0, null);
            InputHeyaTexController.setTextureData(room.Texture == 1, room.Image_path, null);
            InputHeyaWallController.setWallData((KabeType)room.Wall, null);
            InputHeyaOtherController.setOhterData(room.Room_disp_name);
        }

        private void inputTategu(TateguUserControlViewModel vm)
        {
            if (cadView == null) return;
            // Each input handler here follows the same pattern. Nothing happens without a selected
            // view; otherwise the operation for that input is started on the selected view with
            // newOp.
            cadView.newOp(new CadView.TateguOp(cadView, vm));
        }

        private void inputBihin(BihinUserControlViewModel vm)
        {
            if (cadView == null) return;
            // Fixture, exterior and bearing input all use BihinOp and differ only in the name
            // string and the group passed.
            cadView.newOp(new CadView.BihinOp(cadView, "備品入力", CadBihin.bihinGroup.bihin, vm));
        }

        private void inputGaikou(GaikouUserControlViewModel vm)
        {
            if (cadView == null) return;
            cadView.newOp(new CadView.BihinOp(cadView, "外構入力", CadBihin.bihinGroup.gaikou, vm));
        }

        private void inputHoui(HouiUserControlViewModel vm)
        {
            if (cadView == null) return;
            cadView.newOp(new CadView.BihinOp(cadView, "方位入力", CadBihin.bihinGroup.houi, vm));
        }

        /// <summary>
        /// 階段の入力。部品は備品と同じ操作で置き、手書きは階段の線を入力する
        /// </summary>
        private void inputKaidan(KaidanUserControlViewModel vm)
        {
            if (cadView == null) return;
            // A null view model does not count as Auto, so it starts the hand-drawn KaidanOp.
            if (vm?.Mode == KaidanMode.Auto)
            {
                cadView.newOp(new CadView.BihinOp(cadView, "階段入力", CadBihin.bihinGroup.kaidan, vm));
            }
            else
            {
                cadView.newOp(new CadView.KaidanOp(cadView, vm));
            }
        }

        /// <summary>
        /// 部品を選んだ時、その部品を置く操作を始める（pathがnullなら選択を解除）
        /// </summary>
        private void selectBihin(string path, BihinUserControlViewModel vm)
        {
            var m = vm?.SelectedViewModel;
            // Without a selected item, the anchor defaults to left_top and the width and height to
            // 0.
            startBihin(path, "備品入力", CadBihin.bihinGroup.bihin, vm, m?.InitAnchor ?? CadElement.PosType.left_top, m?.Width ?? 0, m?.Height ?? 0);
        }

        private void selectBihin(string path, CadElement.PosType pos, HouiUserControlViewModel vm)
        {
            var m = vm?.SelectedViewModel;
            // Bearing input takes the anchor from the caller instead of from the selected item.
            startBihin(path, "方位入力", CadBihin.bihinGroup.houi, vm, pos, m?.Width ?? 0, m?.Height ?? 0);
        }

        private void selectGaikou(string path, GaikouUserControlViewModel vm)
        {
            var m = vm?.SelectedViewModel;
            startBihin(path, "外構入力", CadBihin.bihinGroup.gaikou, vm, m?.InitAnchor ?? CadElement.PosType.left_top, m?.Width ?? 0, m?.Height ?? 0);
        }

        private void selectKaidan(string path, KaidanUserControlViewModel vm)
        {
            var m = vm?.SelectedViewModel;
            startBihin(path, "階段入力", CadBihin.bihinGroup.kaidan, vm, m?.InitAnchor ?? CadElement.PosType.left_top, m?.Width ?? 0, m?.Height ?? 0);
        }

        private void startBihin(string path, string name, CadBihin.bihinGroup group, ViewModelBase vm, CadElement.PosType pos, double width, double height)
        {
            if (cadView == null) return;
            var op = new CadView.BihinOp(cadView, name, group, vm);
            // A null path starts the operation without a fixture and clears the size control.
            if (path != null)
            {
                op.newBihin(path, pos, width, height);
                // 大きさの無い部品は図形の大きさで置くので、その大きさを出す
                InputBihinSizeController.SetBihinSize(op.Width, op.Height);
            }
            else
            {
                InputBihinSizeController.UnSetBihinSize();
            }
            // The operation is installed only after its fixture and size are prepared.
            cadView.newOp(op);
        }

        /// <summary>
        /// 階段の種類（手書き・部品）が変わった時
        /// </summary>
        private void KaidanUserControl_OpChanged(KaidanUserControlViewModel vm)
        {
            inputKaidan(vm);
        }

        /// <summary>
        /// 選択中の手書きの階段の値が変わった時、階段に反映する
        /// </summary>
        private void KaidanUserControl_PropertyChanged(KaidanUserControlViewModel vm, string propertyName)
        {
            var kaidan = vm.CadKaidan;
            if (kaidan == null || cadView == null) return;
            // 変わった時だけ元に戻せるように覚える
            var command = new CadView.ModifyCadGeometryCommand("階段の変更", cadView.Cad.Figure, null, kaidan);
            command.begin();
            // The panel's step count is written to the selected part before the other panel values
            // are applied. Both steps run inside one geometry command.
            kaidan.DanArray[kaidan.PartIndex] = vm.Dan;
            CadView.KaidanOp.setPanelValues(kaidan, vm, cadView, propertyName);
            command.done();
            cadView.redraw();
            // 段数を決め直した時は、選んだ部分の段数を出す
            vm.Dan = kaidan.DanArray[kaidan.PartIndex];
        }

        private void inputLine(SenUserControlViewModel vm)
        {
            if (cadView == null) return;
            cadView.newOp(new CadView.LineOp(cadView, vm));
        }

        private void inputRectLine(SenUserControlViewModel vm)
        {
            if (cadView == null) return;
            cadView.newOp(new CadView.LineRectOp(cadView, vm));
        }

        private void inputPolyLine(SenUserControlViewModel vm)
        {
            if (cadView == null) return;
            // 連続線は開いた線、多角形は閉じた線
            if (vm?.InputType == LineInputType.Renzoku) cadView.newOp(new CadView.LineSerialOp(cadView, vm));
            else cadView.newOp(new CadView.LinePolyOp(cadView, vm));
        }

        private void inputArcLine(SenUserControlViewModel vm)
        {
            if (cadView == null) return;
            cadView.newOp(new CadView.LineArc2Op(cadView, vm));
        }

        private void inputCircleLine(SenUserControlViewModel vm)
        {
            if (cadView == null) return;
            cadView.newOp(new CadView.CircleCenterOp(cadView, vm));
        }

        private void inputKabeLine(KabeHasiraUserControlViewModel vm)
        {
            if (cadView == null) return;
            cadView.newOp(new CadView.KabeOp(cadView, vm));
        }

        private void inputKabeRect(KabeHasiraUserControlViewModel vm)
        {
            if (cadView == null) return;
            cadView.newOp(new CadView.KabeRectOp(cadView, vm));
        }

        private void inputKabePoly(KabeHasiraUserControlViewModel vm)
        {
            if (cadView == null) return;
            cadView.newOp(new CadView.KabePolyOp(cadView, vm));
        }

        private void inputKabeArc(KabeHasiraUserControlViewModel vm)
        {
            if (cadView == null) return;
            cadView.newOp(new CadView.KabeArcOp(cadView, vm));
        }

        /// <summary>
        /// 柱の入力（柱の種類の図形を置く）
        /// </summary>
        private void inputHasira(KabeHasiraUserControlViewModel vm)
        {
            if (cadView == null || vm == null) return;
            var op = new CadView.HasiraOp(cadView, vm);
            // The pillar figure path is built from the data directory and the pillar type, the
            // same path applyHasira uses when a selected pillar's type changes.
            op.newBihin(Path.Combine(CommonUtils.GetDataDirectoryPath(), CadBihin.GetHasiraPath(vm.InputType)));
            cadView.newOp(op);
        }

        private void inputSunpou()
        {
            if (cadView == null) return;
            cadView.newOp(new CadView.SunpouOp(cadView));
        }

        /// <summary>
        /// 壁の削除（2点指定、範囲指定）
        /// </summary>
        private void inputKabeDelete(KabeDeleteUserControlViewModel vm)
        {
            if (cadView == null || vm == null) return;
            // Range selects deletion by rectangle; any other input type uses two-point deletion.
            if (vm.InputType == KabeDeleteInputType.Range)
            {
                cadView.newOp(new CadView.KabeDeleteRangeOp(cadView, vm));
            }
            else
            {
                cadView.newOp(new CadView.KabeDeleteOp(cadView, vm));
            }
        }
        #endregion

        #region 文字・敷地・範囲表示
        /// <summary>
        /// 文字入力の操作（フォントと枠の変更を入力中の文字に反映する）
        /// </summary>
        private CadView.StringOp stringOp;

        /// <summary>
        /// 文字入力ボタン：文字入力の操作を始め、フォントと枠のグループを表示する
        /// </summary>
        private void StringInputButton_Click(object sender, RoutedEventArgs e)
        {
            if (cadView == null) return;
            var fvm = StringFontController.ViewModel;
            // The operation is kept in stringOp so later font and frame changes can reach it;
            // starting text input again replaces it.
            stringOp = new CadView.StringOp(cadView, fvm);
            // 既定のフォントを読んだ後で、フォントの変更を入力中の文字に反映する
            fvm.fontChangeDelegate = StringFontChanged;
            var font = AppStorage.Instance.CadSetting.StringFont;
            // The ribbon checkboxes are set from the stored font before the operation starts.
            StringTextDispStyleController.FrameBoxRibbonCheckBox.IsChecked = font.IsFraming;
            StringTextDispStyleController.FrameTextRibbonCheckBox.IsChecked = font.IsFringing;
            cadView.newOp(stringOp);
            _StringFontGroupBox.Visibility = Visibility.Visible;
            StringFontStyleGroupBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 文字のフォントが変わった時、入力中の文字に反映する
        /// </summary>
        /// <param name="type">変わったプロパティの名前</param>
        private void StringFontChanged(string type)
        {
            if (stringOp == null) return;
            // Property names not listed are ignored. An alignment change passes None to changeFont
            // and then calls alignmentChanged.
            switch (type)
            {
                case "Font":
                    stringOp.changeFont(TextElementType.FontFamily);
                    break;
                case "FontSize":
                    stringOp.changeFont(TextElementType.FontSize);
                    break;
                case "IsBold":
                    stringOp.changeFont(TextElementType.FontWeight);
                    break;
                case "IsItalic":
                    stringOp.changeFont(TextElementType.FontStyle);
                    break;
                case "FontColorBrush":
                    stringOp.changeFont(TextElementType.Foreground);
                    break;
                case "WithUnderLine":
                    stringOp.changeFont(TextElementType.TextDecoration);
                    break;
                case "RTextAlignment":
                    stringOp.changeFont(TextElementType.None);
                    stringOp.alignmentChanged();
                    break;
            }
        }

        /// <summary>
        /// 文字の枠・縁取りのチェックが変わった時、文字の設定と入力中の文字に反映する
        /// </summary>
        private void StringTextDispStyle_Click(object sender, RoutedEventArgs e)
        {
            var font = AppStorage.Instance.CadSetting?.StringFont;
            if (font == null) return;
            // Checkbox states are written to the shared font setting, and a null IsChecked counts
            // as off.
            font.IsFraming = StringTextDispStyleController.FrameBoxRibbonCheckBox.IsChecked == true;
            font.IsFringing = StringTextDispStyleController.FrameTextRibbonCheckBox.IsChecked == true;
            stringOp?.frameChanged();
            cadView?.redraw();
        }

        /// <summary>
        /// 敷地入力ボタン：敷地の編集を始める。編集中なら終える
        /// </summary>
        private void ShikichiEditButton_Click(object sender, RoutedEventArgs e)
        {
            if (cadView == null) return;
            if (ShikichiEditButton.IsChecked == true)
            {
                setupShikichiEditing();
            }
            else
            {
                // 敷地入力の操作を終えてから元の図面に戻す
                cadView.selectOp();
                cadView.newGroupOp(null);
                LeftLayoutAnchorable.Content = null;
                LeftLayoutAnchorable.Title = "";
            }
        }

        /// <summary>
        /// 敷地の編集。「敷地」の図面を表示し、敷地パネルと敷地入力の操作にする
        /// </summary>
        private void setupShikichiEditing()
        {
            ShikichiUserControl shikichiUserControl = ShikichiUserControl.Instance;
            LeftLayoutAnchorable.Content = shikichiUserControl;
            LeftLayoutAnchorable.Title = shikichiUserControl.Title;
            // The view is captured once, so the end action restores this same view even if another
            // tab is selected in the meantime.
            var view = cadView;
            var lastfig = view.Cad.LastFigure;
            // 始めに「敷地」の図面に切り替え、終わりに元の図面に戻す
            var callback = new CadView.ShikichiControlOp(new Action(() =>
            {
                view.Cad.LastFigure = view.Cad.getFigure("敷地");
                view.FloorSettingButton.Visibility = Visibility.Hidden;
                view.FloorScrollViewer.Visibility = Visibility.Hidden;
                view.showFit();
            }), new Action(() =>
            {
                view.Cad.SelectItems = new List<CadElement>();
                view.Cad.LastFigure = lastfig;
                view.FloorSettingButton.Visibility = Visibility.Visible;
                view.FloorScrollViewer.Visibility = Visibility.Visible;
                view.showFit();
                // The end action also unchecks the ribbon button, so the button stops showing
                // editing once the action has run.
                ShikichiEditButton.IsChecked = false;
            }));
            view.newGroupOp(callback);
            // The site group operation is installed first, and then the site input operation is
            // started with the site panel's view model.
            view.newOp(new CadView.ShikichiOp(view, shikichiUserControl.ViewModel));
        }

        /// <summary>
        /// 範囲表示ボタン：指定した矩形の範囲を拡大して表示する操作にする
        /// </summary>
        private void ViewRectButton_Click(object sender, RoutedEventArgs e)
        {
            if (cadView == null) return;
            // Without a selected view, nothing happens.
            cadView.newOp(new CadView.ViewRectOp(cadView));
        }
        #endregion
    }
}
