/*
 * Handles ribbon and backstage events for the main window. The backstage handler re-saves,
 * rebuilds the printer list or closes the window. The input-group toggle handler shows or hides
 * ribbon groups, puts a panel into the left pane, hooks that panel's events and starts the
 * matching CAD input operation. The ribbon tab handler replays the last input group by clicking
 * its button, or clears or replaces the left pane. The sketch handlers load, edit, show, hide and
 * delete the back-layer picture. All of them share ViewModel, cadView/CadView,
 * LeftLayoutAnchorable and the ribbon controls, and the panel event handlers pass a selected path
 * or input type on to the class's input and select methods.
 */
using Fluent;
using IxbeZo.CadLib;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using IxbeZo.ViewModels;
using IxbeZo.Views;
using IxbeZo.Views.Info;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Printing;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;

namespace IxbeZo
{
    partial class MainWindow
    {

        /// <summary>
        /// Runs when a backstage tab is selected and acts on the BackstageTabType stored in the
        /// tab's Tag.
        /// </summary>
        private void BackstageTabItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that bubbles up from child selectors, so only
            // events raised by BackstageTabControl itself are handled.
            if (!e.Source.Equals(BackstageTabControl)) return;
            // Deselections, where AddedItems is empty, and items that are not a BackstageTabItem
            // are ignored.
            if (!(((BackstageTabControl)sender).SelectedItem is BackstageTabItem target) || e.AddedItems.Count == 0) return;
            // The Tag must hold a BackstageTabType. Any other type throws InvalidCastException,
            // and a null Tag throws NullReferenceException when it is unboxed.
            BackstageTabType tabType = (BackstageTabType)target.Tag;
            switch (tabType)
            {
                // 保存
                case BackstageTabType.Resave:
                    // In almevik mode the re-save goes through the upload command, and the plan
                    // check and local save below are skipped.
                    if (App.almevikMode)
                    {
                        AlmevikUploadCommand.Execute(BackstageTabType.Resave);
                        // The backstage is closed so the user returns to the drawing view.
                        Backstage.IsOpen = false;
                        break;
                    }
                    // If the plan check for saving fails, the backstage closes and nothing is
                    // saved.
                    if (!AppStorage.Instance.Plan.CheckPlan(Data.Plan.CheckType.save, ViewModel))
                    {
                        Backstage.IsOpen = false;
                        break;
                    }
                    // 保存コマンドと同じく、保存先が無い・古い形式（.mdz）のときは保存先を選ぶ
                    string resavePath = CadView?.Cad == null ? null : SaveDocument(false);
                    // The upload runs only when SaveDocument returned a path. There is no path
                    // when no CAD document is loaded or when the save produced none. If Cloud is
                    // null, nothing is uploaded.
                    if (resavePath != null) AppStorage.Instance.Cloud?.UploadFileToCloud(resavePath);
                    Backstage.IsOpen = false;
                    break;

                // 印刷
                case BackstageTabType.Print:
                    try
                    {
                        // The current selection is kept so that the same printer can be marked
                        // again after the list is rebuilt.
                        PrintQueueModel tempPrinterModel = PrinterComboBox.SelectedItem as PrintQueueModel;
                        int tempIndex = PrinterComboBox.SelectedIndex;
                        LocalPrintServer printServer = new LocalPrintServer();
                        PrintQueue defaultPrinter = printServer.DefaultPrintQueue;
                        // Only local queues become list entries. Fax queues are used only to flag
                        // which local entries are fax devices, matched by FullName.
                        PrintQueueCollection myPrintQueues = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local });
                        PrintQueueCollection faxQueues = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Fax });
                        List<PrintQueueModel> printDevice = new List<PrintQueueModel>();
                        // Reverse() walks the local queues from back to front, so the list order
                        // is the opposite of the enumeration order.
                        foreach (var printer in myPrintQueues.Reverse())
                        {
                            PrintQueueModel checkedDefaultPrinter = new PrintQueueModel();
                            checkedDefaultPrinter.PrintQueue = printer;
                            if (printer.FullName.Equals(defaultPrinter.FullName))
                            {
                                checkedDefaultPrinter.IsDefault = true;
                            }
                            foreach (var fax in faxQueues)
                            {
                                if (printer.FullName.Equals(fax.FullName))
                                {
                                    checkedDefaultPrinter.IsFax = true;
                                    break;
                                }
                            }
                            // With no earlier selection, the default printer is the one marked.
                            // Otherwise the entry whose FullName equals the earlier selection's
                            // FullName is marked. For example, if the earlier choice was a
                            // non-default queue, only that entry gets IsSelected.
                            if (tempPrinterModel == null)
                            {
                                if (checkedDefaultPrinter.IsDefault)
                                {
                                    checkedDefaultPrinter.IsSelected = true;
                                }
                            }
                            else if (printer.FullName.Equals(tempPrinterModel.PrintQueue.FullName))
                            {
                                checkedDefaultPrinter.IsSelected = true;
                            }
                            printDevice.Add(checkedDefaultPrinter);
                        }
                        // When no local printer is found, PrintQueueList keeps its old contents
                        // and an information message is shown instead.
                        if (printDevice.Count != 0)
                        {
                            ViewModel.PrintQueueList = printDevice;
                            // The combo box goes to the first entry flagged IsDefault when there
                            // is one, otherwise to index 0. This choice is separate from the
                            // IsSelected flags set above.
                            if (printDevice.Exists(x => x.IsDefault))
                            {
                                PrinterComboBox.SelectedItem = ViewModel.PrintQueueList.Where(x => x.IsDefault).FirstOrDefault();
                            }
                            else
                            {
                                PrinterComboBox.SelectedIndex = 0;
                            }
                            // The print layout takes the selected model. Portrait is checked when
                            // there is no model or when its user print ticket has no page
                            // orientation.
                            printLayout.PrintModel = PrinterComboBox.SelectedItem as PrintQueueModel;
                            if (printLayout.PrintModel == null || !printLayout.PrintModel.PrintQueue.UserPrintTicket.PageOrientation.HasValue)
                            {
                                RB_PrintPortrait.IsChecked = true;
                            }
                        }
                        else
                        {
                            MessageBox.Show("プリンターを検出できませんでした。", "情報", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    catch (Exception)
                    {

                    }

                    break;
                // 終了
                case BackstageTabType.Quit:
                    // Choosing the quit tab closes the main window.
                    this.Close();
                    break;

                default:
                    break;
            }
        }

        // 選択された間仕切り系の区分を処理します。
        private void HeyaGroupSelectButton_Click(object sender, RoutedEventArgs e)
        {
            // The clicked ToggleButton's Tag must be a HeyaGroupType. curBPCon is cleared on every
            // click and is set again only for Bihin.
            HeyaGroupType command = ((HeyaGroupType)(sender as ToggleButton).Tag);
            ViewModel.curBPCon = null;
            // First step: show or hide the ribbon groups for the chosen group.
            if (command == HeyaGroupType.Heya)
            {
                SetHeyaRibbon(Visibility.Visible);
                SetBihinRibbon(Visibility.Collapsed);
                SetPositionSelectorRibbon(Visibility.Collapsed);
            }
            else if (command == HeyaGroupType.Bihin)
            {
                SetHeyaRibbon(Visibility.Collapsed);
                SetBihinRibbon(Visibility.Visible);
                SetPositionSelectorRibbon(Visibility.Collapsed);
                ViewModel.curBPCon = InputBihinPlaceController.ViewModel;
            }
            else if (command == HeyaGroupType.Gaikou)
            {
                SetHeyaRibbon(Visibility.Collapsed);
                SetBihinRibbon(Visibility.Collapsed);
                // SetBihinRibbon has just collapsed BihinPosTypeGroupBox, so showing it again here
                // leaves the position-type box as the only visible Bihin group for Gaikou.
                BihinPosTypeGroupBox.Visibility = Visibility.Visible;
            }
            else if (command == HeyaGroupType.Tategu)
            {
                SetHeyaRibbon(Visibility.Collapsed);
                SetBihinRibbon(Visibility.Collapsed);
                SetPositionSelectorRibbon(Visibility.Visible);
            }
            else if (command == HeyaGroupType.Houi)
            {
                SetHeyaRibbon(Visibility.Collapsed);
                SetBihinRibbon(Visibility.Collapsed);
                // Houi gets the same visibility as Gaikou: only the position-type box is shown.
                BihinPosTypeGroupBox.Visibility = Visibility.Visible;
            }
            else
            {
                SetHeyaRibbon(Visibility.Collapsed);
                SetBihinRibbon(Visibility.Collapsed);
            }

            // Second step: put the group's panel into the left pane, connect its events and start
            // its input operation.
            switch (command)
            {
                case HeyaGroupType.Heya:
                    {
                        //スライドメニューは登録済のものを後から表示させるので聞き出しラベルなどを書き換える。
                        var heyaUserControl = HeyaUserControl.Instance;

                        // Most panels are shared Instance objects, so their state stays between
                        // clicks. Sunpou is the exception and is created anew each time.
                        LeftLayoutAnchorable.Content = heyaUserControl;
                        LeftLayoutAnchorable.Title = heyaUserControl.Title;
                        //入力選択のイベント登録とかね
                        HeyaUserControl.inputFormChanged -= Heya_InputFormChanged;
                        HeyaUserControl.inputFormChanged += Heya_InputFormChanged;

                        // CadViewにセットすることで、選択状態がCadViewで管理される。
                        if (this.CadView != null) this.CadView.Panel = LeftLayoutAnchorable?.Content as UserControl;
                        //動作状態を設定します。
                        setInputHeyaType(Views.HeyaUserControl.FormSelectArgs.selectType.RECT);
                        // The panel starts with the same RECT form that setInputHeyaType has just
                        // applied, so the panel and the CAD operation begin in step.
                        heyaUserControl.InitializeInput(Views.HeyaUserControl.FormSelectArgs.selectType.RECT);

                        // Heya passes three filter buttons to CheckedToggleButton. Each other
                        // group passes its own single button, while KabeDelete and the default
                        // case pass none.
                        CheckedToggleButton(true, FilterButtonHeya, FilterButtonKabe, FilterButtonMoji);
                        break;
                    }
                case HeyaGroupType.Tategu:
                    {
                        var senUserControl = TateguUserControl.Instance;

                        LeftLayoutAnchorable.Content = senUserControl;
                        LeftLayoutAnchorable.Title = senUserControl.Title;

                        // The Tategu input operation is started with the panel's view model before
                        // the panel leaves select mode.
                        inputTategu(senUserControl.ViewModel);
                        senUserControl.SelectMode = false;

                        CheckedToggleButton(true, FilterButtonTategu);
                        break;
                    }
                case HeyaGroupType.Bihin:
                    {

                        var bihinUserControl = BihinUserControl.Instance;
                        // The Bihin panel is initialized again on each click and given the shared
                        // flip and position-type view models of the ribbon controllers. The flip
                        // one is the same object stored in curBPCon above.
                        bihinUserControl.Initialize();
                        bihinUserControl.SetFlipVM(InputBihinPlaceController.ViewModel);
                        bihinUserControl.SetPosTypeVM(InputPosTypeController.ViewModel);

                        // Removing the handler before adding it keeps exactly one subscription on
                        // these static events. Without the removal, each click would add another
                        // copy and the handler would run once per earlier click.
                        BihinUserControl.selectChanged -= Bihin_SelectChanged;
                        BihinUserControl.selectChanged += Bihin_SelectChanged;
                        LeftLayoutAnchorable.Content = bihinUserControl;
                        LeftLayoutAnchorable.Title = bihinUserControl.Title;
                        inputBihin(bihinUserControl?.ViewModel);
                        bihinUserControl.SelectMode = false;

                        CheckedToggleButton(true, FilterButtonBihin);
                        break;
                    }
                case HeyaGroupType.Gaikou:
                    {
                        var gaikouUserControl = GaikouUserControl.Instance;
                        gaikouUserControl.Initialize();
                        gaikouUserControl.SetPosTypeVM(InputPosTypeController.ViewModel);
                        gaikouUserControl.SelectMode = false;

                        GaikouUserControl.selectChanged -= Gaikou_SelectChanged;
                        GaikouUserControl.selectChanged += Gaikou_SelectChanged;

                        GaikouUserControl.Instance.SetPosTypeVM(InputPosTypeController.ViewModel);

                        LeftLayoutAnchorable.Content = gaikouUserControl;
                        LeftLayoutAnchorable.Title = gaikouUserControl.Title;
                        inputGaikou(gaikouUserControl?.ViewModel);

                        // As in the Heya case, the CAD view is given the shown panel as its Panel.
                        // Unlike Heya, there is no null check on CadView here.
                        CadView.Panel = LeftLayoutAnchorable?.Content as UserControl;

                        CheckedToggleButton(true, FilterButtonGaikou);

                        break;
                    }
                case HeyaGroupType.Kaidan:
                    {
                        var kaidanUserControl = KaidanUserControl.Instance;
                        LeftLayoutAnchorable.Content = kaidanUserControl;
                        LeftLayoutAnchorable.Title = kaidanUserControl.Title;
                        kaidanUserControl.ViewModel.SelectMode = false;
                        // The stair width starts from the CAD setting's Module, converted to int.
                        // A fractional module is truncated, so 910.6 would become 910.
                        kaidanUserControl.ViewModel.Width = (int)AppStorage.Instance.CadSetting.Module;
                        inputKaidan(kaidanUserControl?.ViewModel);
                        // All three stair events are detached and attached again so that each has
                        // one handler after repeated clicks.
                        kaidanUserControl.kaidanPropertyChanged -= KaidanUserControl_PropertyChanged;
                        kaidanUserControl.kaidanPropertyChanged += KaidanUserControl_PropertyChanged;
                        kaidanUserControl.kaidanSelectedChanged -= Kaidan_SelectChanged;
                        kaidanUserControl.kaidanSelectedChanged += Kaidan_SelectChanged;
                        kaidanUserControl.kaidanOpChanged -= KaidanUserControl_OpChanged;
                        kaidanUserControl.kaidanOpChanged += KaidanUserControl_OpChanged;

                        CheckedToggleButton(true, FilterButtonKaidan);
                        break;
                    }

                // 壁、柱のタブ表示
                case HeyaGroupType.Kabe:
                    {
                        var kabeHasiraUC = KabeHasiraUserControl.Instance;
                        KabeHasiraUserControl.selectChanged -= setInputHandler;
                        KabeHasiraUserControl.selectChanged += setInputHandler;
                        // The view is reset and input is enabled before the panel is shown and its
                        // first operation is started.
                        kabeHasiraUC.SetInitView();
                        LeftLayoutAnchorable.Content = kabeHasiraUC;
                        LeftLayoutAnchorable.Title = kabeHasiraUC.Title;
                        kabeHasiraUC.SelectMode = false;
                        kabeHasiraUC.SetInputEnabled(true, true);
                        // The handler is called directly with the panel's current InputType so
                        // that an operation starts at once. It reads the panel from
                        // LeftLayoutAnchorable.Content, which is why Content is assigned first.
                        setInputHandler(kabeHasiraUC, kabeHasiraUC.ViewModel.InputType);

                        CheckedToggleButton(true, FilterButtonKabe);
                        break;
                    }
                case HeyaGroupType.Sen:
                    {
                        var senUserControl = SenUserControl.Instance;
                        SenUserControl.selectChanged -= senInputHanler;
                        SenUserControl.selectChanged += senInputHanler;
                        LeftLayoutAnchorable.Content = senUserControl;
                        LeftLayoutAnchorable.Title = senUserControl.Title;
                        senUserControl.SelectMode = false;
                        senUserControl.SetInputEnabled(true);
                        senUserControl.InitializeColorPickerBrush();
                        // This works like the Kabe case: senInputHanler finds the panel through
                        // LeftLayoutAnchorable.Content, so the direct call must come after Content
                        // is set.
                        senInputHanler(senUserControl, senUserControl.ViewModel.InputType);
                        CheckedToggleButton(true, FilterButtonSen);
                        break;
                    }
                case HeyaGroupType.Sunpou:
                    {
                        // A new panel is created on each click, so nothing entered in it lasts
                        // past the next group switch.
                        var sunpouUC = new SunpouUserControl();
                        LeftLayoutAnchorable.Content = sunpouUC;
                        LeftLayoutAnchorable.Title = sunpouUC.Title;
                        inputSunpou();
                        CheckedToggleButton(true, FilterButtonSunpou);
                        break;
                    }
                case HeyaGroupType.KabeDelete:
                    { 
                        //スライドメニューは登録済のものを後から表示させるので聞き出しラベルなどを書き換える。
                        var kabeDeleteUC = KabeDeleteUserControl.Instance;

                        KabeDeleteUserControl.selectChanged -= KabeDelete_SelectChanged;
                        KabeDeleteUserControl.selectChanged += KabeDelete_SelectChanged;

                        LeftLayoutAnchorable.Content = kabeDeleteUC;
                        LeftLayoutAnchorable.Title = kabeDeleteUC.Title;

                        // KabeDelete starts its operation but leaves the filter buttons unchanged.
                        inputKabeDelete(kabeDeleteUC?.ViewModel);

                        break;
                    }
                case HeyaGroupType.Houi:
                    {
                        var houiUC = HouiUserControl.Instance;
                        houiUC.Initialize();
                        houiUC.SetPosTypeVM(InputPosTypeController.ViewModel);
                        houiUC.SelectMode = false;

                        HouiUserControl.selectChanged -= Houi_SelectChanged;
                        HouiUserControl.selectChanged += Houi_SelectChanged;

                        LeftLayoutAnchorable.Content = houiUC;
                        LeftLayoutAnchorable.Title = houiUC.Title;
                        inputHoui(houiUC?.ViewModel);

                        CheckedToggleButton(true, FilterButtonHoui);
                        break;
                    }
                default:
                    // For an unknown group the pane is emptied. The cast of the null Content then
                    // sets CadView.Panel to null.
                    LeftLayoutAnchorable.Content = null;
                    LeftLayoutAnchorable.Title = String.Empty;
                    CadView.Panel = LeftLayoutAnchorable?.Content as UserControl;
                    break;
            }

            //間仕切り系のボタンを表示させます。
            foreach (var group in RibbonTabItemHeya.Groups)
            {
                // Every Fluent ToggleButton with a Tag in the Heya tab is checked only when its
                // Tag equals the chosen group, so exactly the matching buttons remain checked. A
                // Tag that is not a HeyaGroupType would throw here.
                foreach (var item in group.Items)
                {
                    if (!(item is Fluent.ToggleButton)) continue;

                    var menu = item as Fluent.ToggleButton;

                    if (menu.Tag == null) continue;
                    menu.IsChecked = (HeyaGroupType)menu.Tag == command;
                }
            }
            lastHeyaGroupType = HeyaGroupType.Heya;
            // Choosing an input group always unchecks the ribbon select button.
            RibbonSelectButton.IsChecked = false;
        }
        /// <summary>
        /// Shows or hides the Heya ribbon groups. If there is no selected tab, it returns before
        /// changing any visibility.
        /// </summary>
        private void SetHeyaRibbon(Visibility visibility)
        {
            // 表示したらこの区分を表示状態にして、その他を非表示にする
            var tab = MyRibbon.SelectedTabItem;
            if (tab == null) return;
            if ((RibbonTabType)tab.Tag != RibbonTabType.Input && CadView.isSelectOp() && visibility == Visibility.Visible)
            {
                // The tab-changed handler is detached while the index changes, so
                // MyRibbon_SelectedTabChanged does not run. That handler would click the last
                // group's button again and re-enter the group-select handler.
                this.MyRibbon.SelectedTabChanged -= new SelectionChangedEventHandler(this.MyRibbon_SelectedTabChanged);
                this.MyRibbon.SelectedTabIndex = 0; //間仕切り以外が選択されていた場合は間仕切りタブを選択
                this.MyRibbon.SelectedTabChanged += new SelectionChangedEventHandler(this.MyRibbon_SelectedTabChanged);
            }
            InputRibbonGroupBox_TextBox.Visibility = visibility;
            InputRibbonGroupBox_Font.Visibility = visibility;
            InputRibbonGroupBox_RoomFloor.Visibility = visibility;
            InputRibbonGroupBox_RoomWall.Visibility = visibility;
            HeyaOtherRibbonGroupBox.Visibility = visibility;
        }
        /// <summary>
        /// Shows or hides the Bihin ribbon groups, including the position-type box. It uses the
        /// same tab-switch rule as SetHeyaRibbon: when showing while a non-Input tab is selected
        /// and the CAD view is in select mode, it moves to tab 0.
        /// </summary>
        private void SetBihinRibbon(Visibility visibility)
        {
            var tab = MyRibbon.SelectedTabItem;
            if (tab == null) return;
            if ((RibbonTabType)tab.Tag != RibbonTabType.Input && CadView.isSelectOp() && visibility == Visibility.Visible)
            {
                this.MyRibbon.SelectedTabChanged -= new SelectionChangedEventHandler(this.MyRibbon_SelectedTabChanged);
                this.MyRibbon.SelectedTabIndex = 0; //間仕切り以外が選択されていた場合は間仕切りタブを選択
                this.MyRibbon.SelectedTabChanged += new SelectionChangedEventHandler(this.MyRibbon_SelectedTabChanged);
            }
            BihinSizeGroupBox.Visibility = visibility;
            BihinPlacementGroupBox.Visibility = visibility;
            BihinPosTypeGroupBox.Visibility = visibility;
        }
        private void SetPositionSelectorRibbon(Visibility visibility)
        {
            PositionSelector.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The sketch edit, view and delete groups are shown only while the CAD view has a back
        /// picture. It is called again after a sketch is loaded or deleted and when the Sketch tab
        /// is opened.
        /// </summary>
        private void SetSketchRibbon()
        {
            Visibility visibility = CadView.existsBackPicture() ? Visibility.Visible : Visibility.Collapsed;
            SketchEditGroupBox.Visibility = visibility;
            SketchViewGroupBox.Visibility = visibility;
            SketchDeleteGroupBox.Visibility = visibility;
        }

        /// <summary>
        /// 下絵の編集（水平線指定回転・サイズ変更・基準点変更）
        /// </summary>
        private void SketchEditButton_Click(object sender, RoutedEventArgs e)
        {
            // Each button carries a SketchExplanationCmd in Tag and is handed to its operation,
            // which releases the button when it finishes.
            var button = (Fluent.ToggleButton)sender;
            // Unchecking the button ends the running sketch operation through noOp instead of
            // starting a new one.
            if (button.IsChecked != true)
            {
                cadView.noOp();
                return;
            }
            // A Tag other than these three commands starts no operation, and the button stays
            // checked.
            switch ((SketchExplanationCmd)button.Tag)
            {
                case SketchExplanationCmd.Angle:
                    cadView.newOp(new CadView.BackHorizontalOp(cadView, button));
                    break;
                case SketchExplanationCmd.Size:
                    cadView.newOp(new CadView.BackSizeOp(cadView, button));
                    break;
                case SketchExplanationCmd.Point:
                    cadView.newOp(new CadView.BackBasePointOp(cadView, button));
                    break;
            }
        }

        /// <summary>
        /// 下絵の読込（画像かSVGのファイルを選ぶ）
        /// </summary>
        private void SketchLoadButton_Click(object sender, RoutedEventArgs e)
        {
            if (cadView == null) return;
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "下絵 (*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff;*.svg)|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff;*.svg|すべてのファイル (*.*)|*.*",
            };
            // If the dialog is cancelled, nothing is loaded.
            if (dialog.ShowDialog(this) != true) return;
            loadSketch(dialog.FileName);
        }

        /// <summary>
        /// 画像かSVGのファイルを現在の階の下絵にする
        /// </summary>
        private void loadSketch(string path)
        {
            // 部品・敷地の編集中は階の図面でないので置かない
            if (cadView.groupOp?.groudId() > 0) return;
            // When loading fails, the error is logged and shown, and the method returns before
            // CommandDone and the ribbon refresh, so no change is recorded.
            try
            {
                cadView.loadBackPicture(path);
            }
            catch (Exception ex)
            {
                logger.Warn("Err: load sketch: " + ex);
                MessageBox.Show("下絵を読み込めませんでした。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // After a successful load, the command is completed and the sketch groups are
            // refreshed, which makes them visible now that a back picture exists.
            CommandDone();
            SetSketchRibbon();
        }

        /// <summary>
        /// 下絵の削除
        /// </summary>
        private void SketchDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // All items on the Back layer of the current figure are collected. If there are none,
            // nothing is changed and no command is recorded.
            var backs = cadView.Cad.Figure.items.Where(x => x.drawLayer == CadFigure.Layer.Back).ToList();
            if (backs.Count == 0) return;
            // All back-layer items are removed through one DeleteCadElement command instead of one
            // by one.
            new CadView.DeleteCadElement("下絵の削除", cadView.Cad.Figure, backs).invoke();
            CommandDone();
            SetSketchRibbon();
        }

        /// <summary>
        /// 下絵の表示・非表示
        /// </summary>
        private void ShowSketchToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (cadView == null) return;
            if (ShowSketchToggleButton.IsChecked == true)
            {
                // Only the Sketch mask bit changes and the other filter bits stay as they are. For
                // example, if that bit were 0b0010, a filter of 0b0101 would become 0b0111, and
                // clearing the bit would return it to 0b0101.
                cadView.Filter = cadView.Filter | FilterType.Sketch.MaskBit();
            }
            else
            {
                cadView.Filter = cadView.Filter & ~FilterType.Sketch.MaskBit();
            }
            cadView.redraw();
        }

        /// <summary>
        /// 下絵の透明度
        /// </summary>
        private void ImageTranparentSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 透明度を使えない契約では、ViewModelの透明度が戻される
            if (!AppStorage.Instance.Plan.CheckPlan(Data.Plan.CheckType.imageTransparency, ViewModel)) return;
            // The redraw happens only after the plan check passes, once the mouse button is
            // released on the slider.
            cadView?.redraw();
        }

        /// <summary>
        /// 入力項目が変わったらここでユーザコントロールを変更する（間仕切り）
        /// </summary>
        public void Heya_InputFormChanged(object sender, Views.HeyaUserControl.FormSelectArgs fsa)
        {
            // Applies the form type chosen in the Heya panel to the current input operation.
            setInputHeyaType(fsa.FormType);
        }

        /// <summary>
        /// 選択された部品・柱
        /// </summary>
        public void Bihin_SelectChanged(object sender, string path)
        {
            // Passes the selected path on with the Bihin panel's view model, which is null when no
            // Instance exists.
            selectBihin(path, BihinUserControl.Instance?.ViewModel);
        }

        // 内構えで
        public void Gaikou_SelectChanged(object sender, string path)
        {
            selectGaikou(path, GaikouUserControl.Instance?.ViewModel);
        }

        // 階段で
        public void Kaidan_SelectChanged(KaidanUserControlViewModel vm)
        {
            // vm.SelectedViewModel must not be null, because its Path is read directly.
            selectKaidan(vm.SelectedViewModel.Path, vm);
        }

        public void Houi_SelectChanged(object sender, string path)
        {
            // Houi selections use the Bihin selection path, with PosType fixed to center_center
            // instead of the ribbon's position type.
            selectBihin(path, CadLib.CadElement.PosType.center_center, HouiUserControl.Instance?.ViewModel);
        }

        public void KabeDelete_SelectChanged(object sender)
        {
            // Any selection change in the KabeDelete panel restarts inputKabeDelete with that
            // panel's view model.
            inputKabeDelete(KabeDeleteUserControl.Instance?.ViewModel);
        }
        /// <summary>
        /// 線の動作を設定します。
        /// </summary>
        private void senInputHanler(object o, Views.Info.LineInputType inputType)
        {
            // The Sen panel is read from the left pane. If another panel is shown there, suc is
            // null and the input method receives a null view model.
            SenUserControl suc = LeftLayoutAnchorable.Content as SenUserControl;
            switch (inputType)
            {
                case Views.Info.LineInputType.Sen:
                    inputLine(suc?.ViewModel);
                    break;
                case Views.Info.LineInputType.Kukei:
                    inputRectLine(suc?.ViewModel);
                    break;
                case Views.Info.LineInputType.Renzoku:
                    inputPolyLine(suc?.ViewModel);
                    break;
                case Views.Info.LineInputType.Arc:
                    inputArcLine(suc?.ViewModel);
                    break;
                case Views.Info.LineInputType.Circle:
                    inputCircleLine(suc?.ViewModel);
                    break;
                // Renzoku and Poly both start inputPolyLine. Any other input type starts nothing.
                case Views.Info.LineInputType.Poly:
                    inputPolyLine(suc?.ViewModel);
                    break;
            }
        }

        private void setInputHandler(object o, KabeHasiraInputType type)
        {
            KabeHasiraUserControl uc = LeftLayoutAnchorable?.Content as KabeHasiraUserControl;
            // Only the four Kabe types get wall input. Every other type goes to inputHasira.
            if (type == KabeHasiraInputType.KabeLine)
                inputKabeLine(uc?.ViewModel);
            else if (type == KabeHasiraInputType.KabeRect)
                inputKabeRect(uc?.ViewModel);
            else if (type == KabeHasiraInputType.KabePoly)
                inputKabePoly(uc?.ViewModel);
            else if (type == KabeHasiraInputType.KabeArc)
                inputKabeArc(uc?.ViewModel);
            else
                inputHasira(uc?.ViewModel);
        }

        private void MyRibbon_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the event handled stops any context menu from opening on the ribbon.
            e.Handled = true;
        }
        private void MyRibbon_SelectedTabChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selection leaves no tab, nothing happens, not even the cursor restore
            // below.
            if (MyRibbon.SelectedTabItem == null) return;
            // Restores the point-cursor setting the user last chose through TogglePointType_Click
            // on every tab change.
            ViewModel.IsPointCur = LastUserSelectCurIsPoint;
            var tabType = ((RibbonTabType)MyRibbon.SelectedTabItem.Tag);
            switch (tabType)
            {
                case RibbonTabType.Input:
                    // The Input tab clicks the button of the remembered group. That click runs
                    // HeyaGroupSelectButton_Click, which sets the left pane and the operation
                    // again.
                    switch (lastHeyaGroupType)
                    {
                        case HeyaGroupType.Heya:
                            RibbonHeyaButton.PerformClick();
                            break;
                        case HeyaGroupType.Tategu:
                            RibbonTateguButton.PerformClick();
                            break;
                        case HeyaGroupType.Bihin:
                            RibbonBihinButton.PerformClick();
                            break;
                        case HeyaGroupType.Gaikou:
                            RibbonGaikouButton.PerformClick();
                            break;
                        case HeyaGroupType.Kaidan:
                            RibbonkaidanButton.PerformClick();
                            break;
                        case HeyaGroupType.Kabe:
                            RibbonKabeHasiraButton.PerformClick();
                            break;
                        case HeyaGroupType.Sen:
                            RibbonSenButton.PerformClick();
                            break;
                        case HeyaGroupType.Sunpou:
                            RibbonSunpouButton.PerformClick();
                            break;
                        case HeyaGroupType.KabeDelete:
                            RibbonKabeDeleteButton.PerformClick();
                            break;
                        case HeyaGroupType.Houi:
                            RibbonHouiButton.PerformClick();
                            break;
                        default:
                            break;
                    }
                    break;
                case RibbonTabType.String:
                    // The String tab hides both font groups.
                    _StringFontGroupBox.Visibility = Visibility.Collapsed;
                    StringFontStyleGroupBox.Visibility = Visibility.Collapsed;
                    break;
                case RibbonTabType.View:
                    // 背景画像がない場合は、下書きのリボンを削除
                    if (CadView.existsBackPicture())
                    {
                        SketchSeparator.Visibility = Visibility.Visible;
                        ShowSketchToggleButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        SketchSeparator.Visibility = Visibility.Collapsed;
                        ShowSketchToggleButton.Visibility = Visibility.Collapsed;
                    }
                    // The View tab ends any operation other than selection.
                    if (!CadView.isSelectOp()) cadView.noOp();
                    break;
                case RibbonTabType.Edit:
                    SetEditRibbonItemsNeutral();
                    break;
                case RibbonTabType.Sketch:
                    SetSketchRibbon();
                    // The Sketch tab refreshes its groups from the back picture and ends the
                    // running operation.
                    cadView.noOp();
                    break;
                default:
                    break;
            }
            // The left pane is set after the per-tab work. Edit clears it and clicks the select
            // button, Sketch shows a new CommandEx, and other non-Input tabs clear it. Input keeps
            // the panel set by the replayed click.
            if (tabType == RibbonTabType.Edit)
            {
                LeftLayoutAnchorable.Content = null;
                LeftLayoutAnchorable.Title = "";
                RibbonSelectButton.PerformClick();
            }
            else if (tabType == RibbonTabType.Sketch)
            {
                LeftLayoutAnchorable.Content = new CommandEx();
                LeftLayoutAnchorable.Title = "";
            }
            else if (tabType != RibbonTabType.Input) // スライドメニューの表示をキャンセル
            {
                LeftLayoutAnchorable.Content = null;
                LeftLayoutAnchorable.Title = "";
            }
        }


        private void TogglePointType_Click(object sender, RoutedEventArgs e)
        {
            // Records the user's direct choice so that MyRibbon_SelectedTabChanged can restore it
            // on later tab changes.
            LastUserSelectCurIsPoint = ViewModel.IsPointCur; // 位置指定方法をユーザが直接入力
        }

    }
}
