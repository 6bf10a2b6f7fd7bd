/*
 * Runs a rich text editor with a ribbon. On first load the embedded editor becomes this control's
 * DataContext, so ribbon bindings follow the current selection's character, paragraph, list and
 * table-cell formatting, and click handlers change that formatting, the zoom, the layout and the
 * read-only state. Handlers are attached in WireUpEvents and detached in UnWireEvents. The list
 * and cell-alignment bindings are cleared and rebuilt whenever the editor's DataContext changes,
 * so each setup path tears down before it builds. Files are opened and saved through dialogs, and
 * GetFormatType picks the format from the file extension. Loads run asynchronously, and their task
 * and token source are kept so Dispose can cancel a load that is still running.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using SELREVEX.Win.Controls.RichTextBoxAdv;
using SELREVEX.Win.TL.Controls;
using System.Windows.Controls.Primitives;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using SELREVEX.Win.SH;
using SELREVEX.Win.Controls;
using System.Windows.Ink;

namespace ELDENO.TextEditor
{
    public partial class StextEditor : UserControl
    {
        public static RoutedCommand OpenWinCommand = new RoutedCommand();
        /// <summary>
        /// Text the font-size box showed when it last got keyboard focus. The lost-focus handler
        /// compares against it to decide whether the user typed a new size.
        /// </summary>
        string FontSizeText = "";
        public Border parBorder { get; set; }
        /// <summary>
        /// The last size parsed from the font-size box's text. Only the lost-focus handler writes
        /// it, and it passes the value straight to setNewSizeToFontSizes.
        /// </summary>
        double ManuallyFontSize = 0;
        internal static bool isRunedInternal = false;
        private bool? openingOrNew = false;
        static StextEditor()
        {
            // Metadata can be overridden once per type, so it is registered once for every editor.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SfRichTextRibbon), new FrameworkPropertyMetadata(typeof(SfRichTextRibbon)));
        }
        /// <summary>
        /// Only event hookups happen here. Setup that touches the editor and the ribbon controls
        /// waits for the Loaded handler, which detaches itself after one run, and the Unloaded
        /// handler disposes the editor.
        /// </summary>
        public StextEditor()
        {
            this.InitializeComponent();
            this.Loaded += this.OnSfRichTextRibbonLoaded;
            this.Unloaded += this.OnUnloaded;
            openWin.Visibility = Visibility.Collapsed;
        }

        private void OpenWinCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs once: it detaches itself, then disposes the editor and nulls the field. After that,
        /// every handler that checks richTextBoxAdv for null skips its editor work. The Loaded
        /// handler has also removed itself, so setup does not run again on a later load.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= this.OnUnloaded;
            if (richTextBoxAdv != null)
            {
                richTextBoxAdv.Dispose();
                richTextBoxAdv = null;
            }
        }

        /// <summary>
        /// The Table Tools context group, taken from TableTools in WireUpEvents. It stays null
        /// until then, and the selection and document handlers skip their visibility update while
        /// it is null.
        /// </summary>
        private SELREVEX.Win.TL.Controls.ContextTabGroup tableTabGroup;

        /// <summary>
        /// When the editor in the DataContext changes, handlers move from the old editor to the new
        /// one. The list and alignment bindings are cleared before being rebuilt so they never
        /// point at two view models.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The type test passes over a null or non-editor old value. A handler built from the
            // same method on the same instance compares equal, so the earlier subscription really
            // is removed.
            if (e.OldValue is SfRichTextBoxAdv)
            {
                (e.OldValue as SfRichTextBoxAdv).DocumentChanged -= new SfRichTextBoxAdv.DocumentChangedEventHandler(SfRichTextBoxAdv_DocumentChanged);
                (e.OldValue as SfRichTextBoxAdv).SelectionChanged -= new SfRichTextBoxAdv.SelectionChangedEventHandler(SfRichTextBoxAdv_SelectionChanged);
            }
            // These are cleared whether or not a new editor arrives, so a null or non-editor new
            // DataContext leaves the list and alignment buttons unbound.
            DisposeListOptions();
            DisposeCellContentAlignmentBindings();
            if (e.NewValue is SfRichTextBoxAdv)
            {
                (e.NewValue as SfRichTextBoxAdv).DocumentChanged += new SfRichTextBoxAdv.DocumentChangedEventHandler(SfRichTextBoxAdv_DocumentChanged);
                (e.NewValue as SfRichTextBoxAdv).SelectionChanged += new SfRichTextBoxAdv.SelectionChangedEventHandler(SfRichTextBoxAdv_SelectionChanged);
                // Both of these build their view models from the richTextBoxAdv field, not from
                // e.NewValue.
                InitListOptions();
                InitCellContentAlignment();
            }
        }

        /// <summary>
        /// This handler and the selection handler apply the same test, so the group's visibility
        /// follows the caret after edits as well as after moves. The sender is cast to the editor
        /// type, so it must be the SfRichTextBoxAdv that raised the event.
        /// </summary>
        private void SfRichTextBoxAdv_DocumentChanged(object sender, DocumentChangedEventArgs args)
        {
            if (tableTabGroup != null)
            {
                // The Table Tools tab group is shown only while the caret or selection is inside a
                // table.
                tableTabGroup.IsGroupVisible = ((sender as SfRichTextBoxAdv).Selection.EditingContext.Type == EditingContextType.Table);
            }
        }

        private void SfRichTextBoxAdv_SelectionChanged(object sender, SELREVEX.Win.Controls.RichTextBoxAdv.SelectionChangedEventArgs args)
        {
            if (tableTabGroup != null)
            {
                tableTabGroup.IsGroupVisible = ((sender as SfRichTextBoxAdv).Selection.EditingContext.Type == EditingContextType.Table);
            }
        }

        /// <summary>
        /// The task of the most recent OpenDocument load. Dispose reads it to decide whether
        /// cancellation is needed and then drops it.
        /// </summary>
        private System.Threading.Tasks.Task<bool> loadAsync;
        /// <summary>
        /// Each OpenDocument call replaces this source. Dispose cancels through whichever source is
        /// current, so only the latest load can be cancelled.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Runs once per instance. It points the ribbon at the editor, resets and then wires every
        /// handler and binding, fills the font family and size lists, and sets the first layout,
        /// slider value, zoom and focus.
        /// </summary>
        private void OnSfRichTextRibbonLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing here makes the setup below run on the first load only.
            this.Loaded -= this.OnSfRichTextRibbonLoaded;

            // Lets the editor receive touch manipulation events.
            this.richTextBoxAdv.IsManipulationEnabled = true;
            // Hooked before the DataContext assignment below, so any DataContext change that
            // assignment causes on the editor is already handled.
            this.richTextBoxAdv.DataContextChanged += this.OnDataContextChanged;
            // The ribbon's XAML bindings, such as the font-size combo's
            // Selection.CharacterFormat.FontSize path, resolve against this DataContext.
            this.DataContext = this.richTextBoxAdv;
            // Unwiring and disposing before wiring means a repeated setup cannot attach the same
            // handler or binding twice.
            this.UnWireEvents();
            this.DisposeListOptions();
            this.DisposeCellContentAlignmentBindings();
            this.WireUpEvents();
            if (fontFamilyComboBox != null)
            {
                // Fills the box with the sorted system font names. The two-way Text binding made
                // in InitFormatBindings then shows the selection's family in the box.
                fontFamilyComboBox.ItemsSource = this.GetFontFamilySource();
            }
            if (fontSizeComboBox != null)
            {
                // Presets for the combo box. The grow and shrink buttons use only the entries up
                // to 96.
                fontSizeComboBox.ItemsSource = new double[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 26, 28, 36, 48, 72, 96, 120, 150, 200, 260, 320 };
            }
            // The focus handlers track whether the typed size changed while the box had focus.
            fontSizeComboBox.GotKeyboardFocus += FontSizeComboBox_GotKeyboardFocus;
            fontSizeComboBox.LostKeyboardFocus += FontSizeComboBox_LostKeyboardFocus;

            richTextBoxAdv.LayoutType = LayoutType.Pages;
            // The slider starts at 5. The RunAdv mouse handler at the end of the class sets it to
            // 1.
            this.rangeslider.Value = 5;
            // The view starts at half size. The zoom buttons keep this factor between 10 and 500.
            this.richTextBoxAdv.ZoomFactor = 50;
            // Keyboard focus starts in the editor, inside the Print command binding.
            this.richTextBoxAdv.Focus();
        }

        private void FontSizeComboBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Trimming first means that " 12 " and "12" compare equal to the remembered text
            // below.
            fontSizeComboBox.Text = fontSizeComboBox.Text.Trim();
            // Text is only applied when it differs from what was shown when focus arrived, so
            // tabbing through the box does not reapply the current size. Text that does not parse
            // is ignored by the empty catch.
            if (!String.IsNullOrWhiteSpace(fontSizeComboBox.Text) && FontSizeText.Trim() != fontSizeComboBox.Text)
            {
                try
                {
                    // double.Parse reads the text with the current culture's number format.
                    // Non-numeric input throws, and the empty catch below swallows it, so the size
                    // stays as it was.
                    ManuallyFontSize = double.Parse(fontSizeComboBox.Text);
                    setNewSizeToFontSizes(ManuallyFontSize);
                }
                catch
                { }
            }
        }
        /// <summary>
        /// Brings a typed size into the combo box's list and selects it. Any exception is caught
        /// and the box keeps its current value. This includes an ItemsSource that is not a double
        /// array, which makes the cast give null so that Contains throws.
        /// </summary>
        private void setNewSizeToFontSizes(double s)
        {
            try
            {
                // Scales by four, rounds to two decimals and scales back, so a typed 10.333
                // becomes 41.332, then 41.33, then 10.3325. The result is a multiple of 0.0025,
                // not of a quarter point.
                s = Math.Round(s * 4, 2, MidpointRounding.AwayFromZero) / 4;
                double[] fontSizes = this.fontSizeComboBox.ItemsSource as double[];

                // A typed size that is not in the list is added and the list re-sorted so the
                // combo box can select it. Clearing ItemsSource first makes the combo box take the
                // new array instead of keeping the old one.
                if (!fontSizes.Contains(s))
                {
                    fontSizeComboBox.ItemsSource = null;
                    List<double> sizes = fontSizes.ToList();
                    sizes.Add(s);
                    sizes.Sort();
                    // An added size stays in the list for the life of the control. Later grow and
                    // shrink steps by index therefore pass through it too.
                    fontSizeComboBox.ItemsSource = sizes.ToArray();
                }
                // Selecting the value pushes it to the selection's font size through the two-way
                // SelectedValue binding in the XAML.
                fontSizeComboBox.SelectedValue = s;
            }
            catch { }
        }

        private void FontSizeComboBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Remembered so the lost-focus handler can tell whether the user actually typed a new
            // size.
            FontSizeText = fontSizeComboBox.Text;
        }
        /// <summary>
        /// Focus goes back to the editor once the print call returns, so keyboard input reaches the
        /// document and not the ribbon.
        /// </summary>
        private void OnPrintExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (richTextBoxAdv != null)
            {
                richTextBoxAdv.PrintDocument();
                richTextBoxAdv.Focus();
            }
        }

        /// <summary>
        /// Only a button whose label is exactly "Save" saves. Every other SimpleMenuButton wired
        /// here opens a file.
        /// </summary>
        private void DocCommands_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as SimpleMenuButton).Label == "Save")
            {
                // WordExport asks for a file name and picks the save format from the extension
                // chosen in the dialog.
                this.WordExport(".docx");
                return;
            }
            // The open dialog uses the same filter string as saving, so every listed type can be
            // both read and written.
            OpenFileDialog openFileDialog = new OpenFileDialog() { Filter = DocumentFilter };
            if (openFileDialog.ShowDialog() == true)
            {
                // OpenDocument is async void, so this returns before the file has loaded, and load
                // errors are reported inside that method.
                this.OpenDocument(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Loads the file in the format its extension names; the file's name becomes the document
        /// title. A file that cannot be read leaves the document as it was and says why.
        /// </summary>
        private async void OpenDocument(string fileName)
        {
            // A new token source for each call. Dispose cancels through this field if the load
            // started here is still running.
            this.cancellationTokenSource = new CancellationTokenSource();
            try
            {
                // The using block encloses the await, so the stream stays open until LoadAsync
                // finishes and is closed even when the load throws.
                using (Stream fileStream = File.OpenRead(fileName))
                {
                    // GetFormatType reads an unrecognised extension as Word2007. Keeping the task
                    // lets Dispose check whether the load is still running.
                    this.loadAsync = richTextBoxAdv.LoadAsync(fileStream, GetFormatType(Path.GetExtension(fileName)), this.cancellationTokenSource.Token);
                    // The title changes only when the load returns true. A false result leaves the
                    // old title in place.
                    if (await this.loadAsync)
                    {
                        richTextBoxAdv.DocumentTitle = Path.GetFileNameWithoutExtension(fileName);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception from opening or loading is shown under the "Open" caption. It goes
                // no further, because the method is async void.
                MessageBox.Show(exception.Message, "Open");
            }
        }

        /// <summary>
        /// Runs the editor's encrypt-document dialog command with the editor as its target, and
        /// only while the editor exists.
        /// </summary>
        private void OnShowEncryptDocumentExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (richTextBoxAdv != null)
            {
                SfRichTextBoxAdv.ShowEncryptDocumentDialogCommand.Execute(null, richTextBoxAdv);
            }
        }

        /// <summary>
        /// Attaches every handler that UnWireEvents detaches, so the two lists must stay in step.
        /// It also sets the commands and bindings that UnWireEvents leaves alone. SetBinding
        /// replaces any binding already on the same property, so running this again does not stack
        /// bindings.
        /// </summary>
        private void WireUpEvents()
        {
            this.IncreaseFontSizeButton.Click += new RoutedEventHandler(IncreaseFontSizeButton_Click);
            this.DecreaseFontSizeButton.Click += new RoutedEventHandler(DecreaseFontSizeButton_Click);
            this.fontColorSplitButton.Click += new RoutedEventHandler(FontColorSplitButton_Click);
            // The palette's colour is two-way bound through FontColorConverter. Picking a colour
            // changes the selection's font colour, and moving the selection updates the palette.
            this.fontColorPicker.SetBinding(ColorPickerPalette.ColorProperty, new Binding() { Path = new PropertyPath("Selection.CharacterFormat.FontColor"), Mode = BindingMode.TwoWay, Converter = new FontColorConverter() });
            this.fontColorPicker.ColorChanged += new PropertyChangedCallback(FontColorPicker_ColorChanged);
            this.fontColorPicker.MoreColorWindowOpening += new ColorPickerPalette.MoreColorWindowEventHandler(fontColorPicker_MoreColorWindowOpening);
            this.BtnBackColor.Click += new RoutedEventHandler(BtnBackColor_Click);
            this.NoHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.YellowHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.BrightGreenHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.TurquoiseHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.PinkHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.BlueHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.redHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.DarkBlueHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.TealHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.GreenHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.VioletHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.DarkRedHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.DarkYellowHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.DarkGrayHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.LightGrayHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.BlackHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            // Each line-spacing item gets a click handler and a one-way IsChecked binding. The
            // same LineSpacingParameter string is the converter parameter in both, so the item
            // shown as checked and the spacing it applies agree.
            foreach (MenuItem lineSpacing in this.LineSpacingMenuGroup.Items)
            {
                lineSpacing.Click += new RoutedEventHandler(LineSpacingItem_Click);
                lineSpacing.SetBinding(MenuItem.IsCheckedProperty, new Binding("Selection.ParagraphFormat.LineSpacing") { Mode = BindingMode.OneWay, Converter = new LineSpacingToggleConverter(), ConverterParameter = LineSpacingParameter(lineSpacing) });
            }
            this.restrictEditingButton.IsSelectedChanged += new PropertyChangedCallback(RestrictEditingButton_IsSelectedChanged);
            this.TablePicker.Click += new RoutedEventHandler(TablePicker_Click);
            this.InsertTableButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.ZoomInButton.Click += new RoutedEventHandler(ZoomInButton_Click);
            this.ZoomOutButton.Click += new RoutedEventHandler(ZoomOutButton_Click);
            this.resetZoomButton.Click += new RoutedEventHandler(ZoomButton_Click);
            this.fitOnePageButton.Click += new RoutedEventHandler(ZoomButton_Click);
            this.fitMultiPagesButton.Click += new RoutedEventHandler(ZoomButton_Click);
            this.fitPageWidthButton.Click += new RoutedEventHandler(ZoomButton_Click);
            this.pageLayout.Click += new RoutedEventHandler(LayoutButton_Click);
            this.webLayout.Click += new RoutedEventHandler(LayoutButton_Click);
            this.ltr.Click += new RoutedEventHandler(DirectionButton_Click);
            this.rtl.Click += new RoutedEventHandler(DirectionButton_Click);
            // CommandTarget sends these routed commands to the editor even while keyboard focus is
            // on the ribbon.
            this.TablePicker.Command = SfRichTextBoxAdv.InsertTableCommand;
            this.TablePicker.CommandTarget = this.richTextBoxAdv;
            this.InsertTableButton.Command = SfRichTextBoxAdv.ShowInsertTableDialogCommand;
            this.InsertTableButton.CommandTarget = this.richTextBoxAdv;
            this.TablePropertiesButton.Command = SfRichTextBoxAdv.ShowTableDialogCommand;
            this.TablePropertiesButton.CommandTarget = this.richTextBoxAdv;
            // The list and cell-alignment view models made here are made again on each editor
            // DataContext change, each time after the old bindings are cleared.
            this.InitFormatBindings();
            this.InitListOptions();
            // From here on the document and selection handlers can show or hide Table Tools.
            this.tableTabGroup = this.TableTools;
            this.InitCellContentAlignment();
        }

        /// <summary>
        /// Sizes from 96 up grow by 10. Sizes the combo box has no entry for go to the next preset,
        /// or step by one point below 8: 11.5 gives 12, 0.5 jumps to 8, 5 becomes 6. Sizes the
        /// combo box has selected move to the next entry in its list, so 72 steps to 96, or to a
        /// typed 80 if one was added earlier.
        /// </summary>
        private void IncreaseFontSizeButton_Click(object sender, RoutedEventArgs e)
        {

            if (richTextBoxAdv != null)
            {
                // This preset copy stops at 96, unlike the combo box list, which runs to 320 and
                // may also hold typed sizes.
                double[] fontSizes = new double[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 26, 28, 36, 48, 72, 96 };
                // Sizes at or above the last preset, 96, grow in steps of 10, for example 96 to
                // 106 and 106 to 116.
                if (richTextBoxAdv.Selection.CharacterFormat.FontSize >= fontSizes[fontSizes.Length - 1])
                {
                    richTextBoxAdv.Selection.CharacterFormat.FontSize += 10;
                    return;
                }
                else if (fontSizeComboBox.SelectedIndex < 0)
                {
                    // Sizes below 1 jump to 8, and sizes from 1 up to 8 grow by one point at a
                    // time.
                    if (richTextBoxAdv.Selection.CharacterFormat.FontSize < 1)
                        richTextBoxAdv.Selection.CharacterFormat.FontSize = 8;
                    else if (richTextBoxAdv.Selection.CharacterFormat.FontSize < 8)
                        richTextBoxAdv.Selection.CharacterFormat.FontSize = richTextBoxAdv.Selection.CharacterFormat.FontSize + 1;
                    else
                        richTextBoxAdv.Selection.CharacterFormat.FontSize = fontSizes.First(d => d > richTextBoxAdv.Selection.CharacterFormat.FontSize);

                    return;
                }

                // Stepping the index raises the size through the combo box's two-way binding to
                // Selection.CharacterFormat.FontSize.
                this.fontSizeComboBox.SelectedIndex++;
            }
        }

        /// <summary>
        /// The branches are tried in order, so a size the combo box has selected always steps down
        /// by index, even above 96. For example, 120 goes to 96, while growing from 120 adds 10. At
        /// index 0 the size 8 fails the index test and drops to 7.
        /// </summary>
        private void DecreaseFontSizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (richTextBoxAdv != null)
            {
                // Sizes of 1 or less are left alone, so shrinking never reaches zero or below.
                if (richTextBoxAdv.Selection.CharacterFormat.FontSize - 1 <= 0)
                    return;

                // Trace for sizes the combo box has no entry for: 7.5 becomes 6.5, 110 becomes 100
                // because 100 is above 96, and 106 falls through to the largest preset below it,
                // 96.
                double[] fontSizes = new double[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 26, 28, 36, 48, 72, 96 };
                // When the size is a list entry, stepping the index down selects the next smaller
                // preset through the binding.
                if (fontSizeComboBox.SelectedIndex > 0)
                {
                    this.fontSizeComboBox.SelectedIndex--;
                    return;
                }
                else if (richTextBoxAdv.Selection.CharacterFormat.FontSize <= 8)
                {
                    richTextBoxAdv.Selection.CharacterFormat.FontSize = richTextBoxAdv.Selection.CharacterFormat.FontSize - 1;
                    return;
                }
                else if ((richTextBoxAdv.Selection.CharacterFormat.FontSize - 10) > fontSizes[fontSizes.Length - 1])
                {
                    richTextBoxAdv.Selection.CharacterFormat.FontSize -= 10;
                    return;
                }

                // The size goes to the largest preset below it, for example 100 becomes 96 and
                // 11.8 becomes 11.
                richTextBoxAdv.Selection.CharacterFormat.FontSize = fontSizes.Last(d => d < richTextBoxAdv.Selection.CharacterFormat.FontSize);
            }
        }

        /// <summary>
        /// The Parent is cast directly, so the palette must sit inside a SplitButton. The null
        /// check only covers a palette that has no parent.
        /// </summary>
        private void FontColorPicker_ColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Picking a colour or opening the more-colours window closes the drop-down that holds
            // the palette.
            SplitButton splitButton = (SplitButton)this.fontColorPicker.Parent;
            if (splitButton != null)
            {
                splitButton.IsDropDownOpen = false;
            }
        }

        private void fontColorPicker_MoreColorWindowOpening(object sender, MoreColorCancelEventArgs args)
        {
            SplitButton splitButton = (SplitButton)this.fontColorPicker.Parent;
            if (splitButton != null)
            {
                splitButton.IsDropDownOpen = false;
            }
        }

        private void FontColorSplitButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.fontColorPicker != null && richTextBoxAdv != null)
            {
                // The split button's face reapplies the most recently used colour, and only when
                // that colour is a solid brush.
                if (this.fontColorPicker.RecentlyUsedCollection.Count > 0 && this.fontColorPicker.RecentlyUsedCollection[0].Color is SolidColorBrush)
                {
                    richTextBoxAdv.Selection.CharacterFormat.FontColor = ((this.fontColorPicker.RecentlyUsedCollection[0].Color as SolidColorBrush).Color);
                }
            }
        }
        /// <summary>
        /// Any highlight other than NoColor, yellow included, reaches the last line and is cleared.
        /// For example, red becomes no highlight.
        /// </summary>
        private void BtnBackColor_Click(object sender, RoutedEventArgs e)
        {
            if (richTextBoxAdv != null)
            {
                // Clicking the highlight button toggles between no highlight and yellow.
                if (richTextBoxAdv.Selection.CharacterFormat.HighlightColor == HighlightColor.NoColor)
                {
                    richTextBoxAdv.Selection.CharacterFormat.HighlightColor = HighlightColor.Yellow;
                    return;
                }
            }
            richTextBoxAdv.Selection.CharacterFormat.HighlightColor = HighlightColor.NoColor;
        }

        #region Restrict Editing

        /// <summary>
        /// The cast needs a bool NewValue. IsReadOnly is set before OnRestrictEditing runs, because
        /// that method reads it to decide each button's state.
        /// </summary>
        private void RestrictEditingButton_IsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            richTextBoxAdv.IsReadOnly = (bool)e.NewValue;
            this.OnRestrictEditing();
        }
        /// <summary>
        /// Reapplies the enabled state of every ribbon bar to match the editor's read-only state.
        /// In the Clipboard bar every button except Copy follows it. In the Editing bar only
        /// Replace does. In the Comments bar every button except Show Comments does. Views, Zoom
        /// and Color Scheme are never touched, and every other bar is enabled or disabled as a
        /// whole.
        /// </summary>
        private void OnRestrictEditing()
        {
            if (richTextBoxAdv != null)
            {
                // The skin is read once for each pass. Only the three Office2010 names below add
                // the extra disable effect.
                ItemCollection ribbonItems = this.richTextRibbon.Items;
                string activeSkin = SkinStorage.GetVisualStyle(this);

                // Items that are not a RibbonTab, RibbonBar or RibbonButton are skipped at each
                // level and keep their current state.
                foreach (object tab in ribbonItems)
                {
                    RibbonTab ribbonTab = tab as RibbonTab;
                    if (ribbonTab != null)
                    {
                        foreach (object bar in ribbonTab.Items)
                        {
                            RibbonBar ribbonBar = bar as RibbonBar;
                            if (ribbonBar != null)
                            {
                                // Bars are matched by their header text from the resource wrapper.
                                // A bar whose header matches none of the named ones gets the
                                // whole-bar treatment at the end.
                                if (ribbonBar.Header == SfRichTextRibbonResourceWrapper.Clipboard)
                                {
                                    foreach (object button in ribbonBar.Items)
                                    {
                                        RibbonButton ribbonButton = button as RibbonButton;
                                        // Buttons are matched by label. Every Clipboard
                                        // RibbonButton except the one labelled Copy follows the
                                        // read-only state, and controls of other types in the bar
                                        // are untouched.
                                        if (ribbonButton != null && ribbonButton.Label != SfRichTextRibbonResourceWrapper.Copy)
                                        {
                                            if (richTextBoxAdv.IsReadOnly)
                                            {
                                                ribbonButton.IsEnabled = false;
                                            }
                                            else
                                            {
                                                ribbonButton.IsEnabled = true;
                                            }
                                        }
                                    }
                                }
                                else if (ribbonBar.Header == SfRichTextRibbonResourceWrapper.Editing)
                                {
                                    foreach (object button in ribbonBar.Items)
                                    {
                                        RibbonButton ribbonButton = button as RibbonButton;
                                        if (ribbonButton != null && ribbonButton.Label == SfRichTextRibbonResourceWrapper.Replace)
                                        {
                                            if (richTextBoxAdv.IsReadOnly)
                                            {
                                                ribbonButton.IsEnabled = false;
                                            }
                                            else
                                            {
                                                ribbonButton.IsEnabled = true;
                                            }
                                        }
                                    }
                                }
                                else if (ribbonBar.Header == SfRichTextRibbonResourceWrapper.Comments)
                                {
                                    foreach (object button in ribbonBar.Items)
                                    {
                                        RibbonButton ribbonButton = button as RibbonButton;
                                        if (ribbonButton != null && ribbonButton.Label != SfRichTextRibbonResourceWrapper.ShowCommentsToolTipHeader)
                                        {
                                            if (richTextBoxAdv.IsReadOnly)
                                            {
                                                ribbonButton.IsEnabled = false;
                                            }
                                            else
                                            {
                                                ribbonButton.IsEnabled = true;
                                            }
                                        }
                                    }
                                }
                                else if (ribbonBar.Header != SfRichTextRibbonResourceWrapper.Views && ribbonBar.Header != SfRichTextRibbonResourceWrapper.Zoom && ribbonBar.Header != "Color Scheme")
                                {
                                    // "Color Scheme" is a literal, not a resource string, so only
                                    // a bar with exactly that header is excluded by it.
                                    if (richTextBoxAdv.IsReadOnly)
                                    {
                                        ribbonBar.IsEnabled = false;
                                        // The disable effect is added only for the Office2010
                                        // skins, and it is cleared again when editing is allowed.
                                        if (activeSkin == "Office2010Blue" || activeSkin == "Office2010Black" || activeSkin == "Office2010Silver")
                                        {
                                            ribbonBar.Effect = new DisableEffect();
                                        }
                                    }
                                    else
                                    {
                                        // The effect is removed before the bar is enabled, which
                                        // restores the normal look whichever skin added it.
                                        ribbonBar.Effect = null;
                                        ribbonBar.IsEnabled = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Table


        /// <summary>
        /// Does nothing unless the sender is the picker itself. The drop-down that holds the picker
        /// is closed afterwards by walking up from the picker's parent.
        /// </summary>
        private void TablePicker_Click(object sender, RoutedEventArgs e)
        {
            if (richTextBoxAdv != null && sender is TablePickerUI)
            {
                TablePickerUI picker = sender as TablePickerUI;
                // The picker's cell is zero-based, so adding one turns the picked cell into row
                // and column counts. Cell (2,3) gives a table of 3 rows and 4 columns.
                int[] selectedRowColumnArray = { picker.SelectedCell.Row + 1, picker.SelectedCell.Column + 1 };
                // The row and column counts are handed over as the picker's command parameter.
                picker.CommandParameter = selectedRowColumnArray;
                this.CloseDropDown(picker.Parent);
            }
        }

        #endregion

        #region DropDownButton Item Handler
        /// <summary>
        /// Shared by the highlight, list and insert-table items. The walk starts at the item's
        /// parent, so the item itself is never tested.
        /// </summary>
        private void DropDownItem_Click(object sender, RoutedEventArgs e)
        {
            this.CloseDropDown((sender as FrameworkElement).Parent);
        }

        private void CloseDropDown(object obj)
        {
            // Walks up the logical parents until it reaches the enclosing DropDownButton or
            // SplitButton. Only a DropDownButton is closed here.
            while (!(obj is DropDownButton) && !(obj is SplitButton))
            {
                // Each step follows the logical Parent and needs the current object to be a
                // FrameworkElement.
                obj = (obj as FrameworkElement).Parent;
            }

            if (obj is DropDownButton)
            {
                (obj as DropDownButton).IsDropDownOpen = false;
            }
        }

        #endregion

        #region List Options

        private void InitListOptions()
        {
            // One view model drives the checked state of every bullet, numbering and list button.
            // Each converter parameter is the list name that checks that button, and "NoList"
            // checks the None buttons.
            ListViewModel viewModel = new ListViewModel(richTextBoxAdv);

            // No Mode is set, so each IsChecked binding uses that property's default mode. The
            // Click handler also closes the drop-down that holds the button.
            this.NoBulletButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "NoList" });
            this.NoBulletButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.ArrowBulletButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_Bullet_Arrow" });
            this.ArrowBulletButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.DotBulletButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_Bullet_Dot" });
            this.DotBulletButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.flowerBulletButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_Bullet_Flower" });
            this.flowerBulletButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.CircleBulletButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_Bullet_Circle" });
            this.CircleBulletButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.SquareBulletButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_Bullet_Square" });
            this.SquareBulletButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.TickBulletButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_Bullet_Tick" });
            this.TickBulletButton.Click += new RoutedEventHandler(DropDownItem_Click);

            // The bullet None button, this numbering None button and the No List button all carry
            // "NoList", so the three show as checked together.
            this.NoNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "NoList" });
            this.NoNumberingButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.NumberDotNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_Numbering_Number_Dot" });
            this.NumberDotNumberingButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.NumberBraceNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_Numbering_Number_Brace" });
            this.NumberBraceNumberingButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.LowLetterDotNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_Numbering_LowLetter_Dot" });
            this.LowLetterDotNumberingButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.LowLetterBraceNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_Numbering_LowLetter_Brace" });
            this.LowLetterBraceNumberingButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.UpLetterNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_Numbering_UpLetter" });
            this.UpLetterNumberingButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.UpRomanNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_Numbering_UpRoman" });
            this.UpRomanNumberingButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.LowRomanNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_Numbering_LowRoman" });
            this.LowRomanNumberingButton.Click += new RoutedEventHandler(DropDownItem_Click);

            this.NoListButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "NoList" });
            this.NoListButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.BulletedListButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_List_Bullet" });
            this.BulletedListButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.NormalListButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_List_Normal" });
            this.NormalListButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.MultilevelListButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("ListName"), Converter = new ListToggleConverter(), ConverterParameter = "_List_Multilevel" });
            this.MultilevelListButton.Click += new RoutedEventHandler(DropDownItem_Click);
            // The split buttons read the same view model back from their DataContext in their
            // click handlers.
            this.BulletedListSplitButton.DataContext = viewModel;
            // The split-button handlers read this view model back through DataContext, so they act
            // on the one made in this call.
            this.BulletedListSplitButton.Click += new RoutedEventHandler(BulletedListSplitButton_Click);
            this.NumberedListSplitButton.DataContext = viewModel;
            this.NumberedListSplitButton.Click += new RoutedEventHandler(NumberedListSplitButton_Click);
        }
        #endregion

        #region Cell Content Alignment
        /// <summary>
        /// A new view model is made on every call. Apart from these nine bindings, nothing here
        /// holds on to it.
        /// </summary>
        private void InitCellContentAlignment()
        {
            // Each of the nine cell-alignment buttons is two-way bound to the same alignment
            // value, and the converter parameter names the alignment that selects it.
            CellContentAlignmentViewModel viewModel = new CellContentAlignmentViewModel(richTextBoxAdv);
            // With TwoWay, a change on the button side goes back through the converter to
            // CellContentAlignment, and a change in the view model updates which button is
            // selected.
            this.CellContentAlignTopLeftButton.SetBinding(RibbonButton.IsSelectedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("CellContentAlignment"), Mode = BindingMode.TwoWay, Converter = new CellContentAlignmentBooleanConverter(), ConverterParameter = "TopLeft" });
            this.CellContentAlignTopCenterButton.SetBinding(RibbonButton.IsSelectedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("CellContentAlignment"), Mode = BindingMode.TwoWay, Converter = new CellContentAlignmentBooleanConverter(), ConverterParameter = "TopCenter" });
            this.CellContentAlignTopRightButton.SetBinding(RibbonButton.IsSelectedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("CellContentAlignment"), Mode = BindingMode.TwoWay, Converter = new CellContentAlignmentBooleanConverter(), ConverterParameter = "TopRight" });
            this.CellContentAlignCenterLeftButton.SetBinding(RibbonButton.IsSelectedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("CellContentAlignment"), Mode = BindingMode.TwoWay, Converter = new CellContentAlignmentBooleanConverter(), ConverterParameter = "CenterLeft" });
            // The middle button's parameter is "CenterCenter", not "Center".
            this.CellContentAlignCenterButton.SetBinding(RibbonButton.IsSelectedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("CellContentAlignment"), Mode = BindingMode.TwoWay, Converter = new CellContentAlignmentBooleanConverter(), ConverterParameter = "CenterCenter" });
            this.CellContentAlignCenterRightButton.SetBinding(RibbonButton.IsSelectedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("CellContentAlignment"), Mode = BindingMode.TwoWay, Converter = new CellContentAlignmentBooleanConverter(), ConverterParameter = "CenterRight" });
            this.CellContentAlignBottomLeftButton.SetBinding(RibbonButton.IsSelectedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("CellContentAlignment"), Mode = BindingMode.TwoWay, Converter = new CellContentAlignmentBooleanConverter(), ConverterParameter = "BottomLeft" });
            this.CellContentAlignBottomCenterButton.SetBinding(RibbonButton.IsSelectedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("CellContentAlignment"), Mode = BindingMode.TwoWay, Converter = new CellContentAlignmentBooleanConverter(), ConverterParameter = "BottomCenter" });
            this.CellContentAlignBottomRightButton.SetBinding(RibbonButton.IsSelectedProperty, new Binding() { Source = viewModel, Path = new PropertyPath("CellContentAlignment"), Mode = BindingMode.TwoWay, Converter = new CellContentAlignmentBooleanConverter(), ConverterParameter = "BottomRight" });
        }
        #endregion

        #region List SplitButton Click Events
        /// <summary>
        /// "_List_Bullet" from the list gallery does not start with "_Bullet", so it also switches
        /// to dot bullets, while "_Bullet_Tick" becomes "NoList". A button without a ListViewModel
        /// DataContext leaves viewModel null.
        /// </summary>
        private void BulletedListSplitButton_Click(object sender, RoutedEventArgs e)
        {
            ListViewModel viewModel = (sender as FrameworkElement).DataContext as ListViewModel;
            // Empty, "NoList", "Null" or any non-bullet list switches to dot bullets. A bullet
            // list already present is removed.
            if (String.IsNullOrEmpty(viewModel.ListName) || viewModel.ListName == "NoList" || viewModel.ListName == "Null" || !viewModel.ListName.StartsWith("_Bullet"))
            {
                viewModel.ListName = "_Bullet_Dot";
            }
            else
            {
                viewModel.ListName = "NoList";
            }
        }

        /// <summary>
        /// "_List_Normal" becomes "_Numbering_Number_Dot", while "_Numbering_UpRoman" becomes
        /// "NoList".
        /// </summary>
        private void NumberedListSplitButton_Click(object sender, RoutedEventArgs e)
        {
            ListViewModel viewModel = (sender as FrameworkElement).DataContext as ListViewModel;
            // Empty, "NoList", "Null" or any non-numbering list switches to "1." numbering. A
            // numbered list already present is removed.
            if (String.IsNullOrEmpty(viewModel.ListName) || viewModel.ListName == "NoList" || viewModel.ListName == "Null" || !viewModel.ListName.StartsWith("_Numbering"))
            {
                viewModel.ListName = "_Numbering_Number_Dot";
            }
            else
            {
                viewModel.ListName = "NoList";
            }
        }
        #endregion

        #region Line Spacing
        /// <summary>
        /// The spacing type is set to Multiple before the value, so the number from the header is
        /// stored as a multiple.
        /// </summary>
        private void LineSpacingItem_Click(object sender, RoutedEventArgs e)
        {
            if (richTextBoxAdv != null)
            {
                // The item's header, such as "1.5", is the multiple applied through the converter.
                richTextBoxAdv.Selection.ParagraphFormat.LineSpacingType = LineSpacingType.Multiple;
                // ConvertBack is called with true, as if the item had been checked, and its result
                // is cast to double.
                richTextBoxAdv.Selection.ParagraphFormat.LineSpacing = (double)new LineSpacingToggleConverter().ConvertBack(true, typeof(double), LineSpacingParameter((MenuItem)sender), System.Globalization.CultureInfo.CurrentCulture);
            }
            // The drop-down closes even when there is no editor. The walk starts at the item
            // itself, because a MenuItem is neither of the button types it stops at.
            this.CloseDropDown(sender);
        }

        /// <summary>
        /// The converter parameter of a line spacing item: its header as the converter writes
        /// numbers, so "1.0" gives "1" and "1.15" gives "1.15".
        /// </summary>
        private static string LineSpacingParameter(MenuItem item)
        {
            // Parsing and printing with the invariant culture gives the same parameter string on
            // every locale. A header that is not a number throws FormatException here, during
            // wiring or on click.
            return double.Parse(item.Header.ToString(), System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion

        #region Zoom
        private void ZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            if (richTextBoxAdv != null)
            {
                // Zoom grows by 10 and is capped at 500, so 495 becomes 500.
                if (richTextBoxAdv.ZoomFactor + 10 > 500)
                {
                    richTextBoxAdv.ZoomFactor = 500;
                }
                else
                {
                    richTextBoxAdv.ZoomFactor += 10;
                }
            }
        }

        private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            if (richTextBoxAdv != null)
            {
                // Zoom shrinks by 10 and never goes below 10, so 15 becomes 10.
                if (richTextBoxAdv.ZoomFactor - 10 < 10)
                {
                    richTextBoxAdv.ZoomFactor = 10;
                }
                else
                {
                    richTextBoxAdv.ZoomFactor -= 10;
                }
            }

        }

        /// <summary>
        /// Reset clears any page fit before it sets 100 percent. The fit buttons only set
        /// PageFitType and leave the zoom factor to the editor. Any sender other than the first
        /// three falls to the fit-page-width branch.
        /// </summary>
        private void ZoomButton_Click(object sender, RoutedEventArgs e)
        {
            if (richTextBoxAdv != null)
            {
                if (sender == this.resetZoomButton)
                {
                    richTextBoxAdv.PageFitType = PageFitType.None;
                    richTextBoxAdv.ZoomFactor = 100;
                }
                else if (sender == this.fitOnePageButton)
                {
                    richTextBoxAdv.PageFitType = PageFitType.FitFullPage;
                }
                else if (sender == this.fitMultiPagesButton)
                {
                    richTextBoxAdv.PageFitType = PageFitType.FitMultiplePages;
                }
                else
                {
                    richTextBoxAdv.PageFitType = PageFitType.FitPageWidth;
                }
            }
        }

        /// <summary>
        /// Any sender other than pageLayout, webLayout included, gives LayoutType.Block.
        /// </summary>
        private void LayoutButton_Click(object sender, RoutedEventArgs e)
        {
            if (richTextBoxAdv != null)
            {
                richTextBoxAdv.LayoutType = sender == this.pageLayout ? LayoutType.Pages : LayoutType.Block;
            }
        }

        #endregion

        #region Format Bindings
        /// <summary>
        /// Binds the font, character and paragraph buttons to the selection's formats, both ways,
        /// so each shows the selection's state and applies its value.
        /// </summary>
        private void InitFormatBindings()
        {
            // UpdateSourceTrigger.PropertyChanged pushes every change of the box's text to the
            // selection's font family, not only when focus leaves the box.
            this.fontFamilyComboBox.SetBinding(ComboBox.TextProperty, new Binding("Selection.CharacterFormat.FontFamily") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            this.bold.SetBinding(RibbonButton.IsSelectedProperty, new Binding("Selection.CharacterFormat.Bold") { Mode = BindingMode.TwoWay });
            this.italic.SetBinding(RibbonButton.IsSelectedProperty, new Binding("Selection.CharacterFormat.Italic") { Mode = BindingMode.TwoWay });
            // Underline and strikethrough each set both an On and an Off value, while the
            // alignment and direction buttons below set only On.
            this.underline.SetBinding(RibbonButton.IsSelectedProperty, new Binding("Selection.CharacterFormat.Underline") { Mode = BindingMode.TwoWay, Converter = new ToggleConverter() { On = SELREVEX.SH.Ogl.Rehber.Underline.Single, Off = SELREVEX.SH.Ogl.Rehber.Underline.None } });
            this.strikethrough.SetBinding(RibbonButton.IsSelectedProperty, new Binding("Selection.CharacterFormat.StrikeThrough") { Mode = BindingMode.TwoWay, Converter = new ToggleConverter() { On = StrikeThrough.SingleStrike, Off = StrikeThrough.None } });
            // Subscript and superscript both bind to BaselineAlignment, each with its own On value
            // and Baseline as Off.
            this.sub.SetBinding(RibbonButton.IsSelectedProperty, new Binding("Selection.CharacterFormat.BaselineAlignment") { Mode = BindingMode.TwoWay, Converter = new ToggleConverter() { On = BaselineAlignment.Subscript, Off = BaselineAlignment.Baseline } });
            this.super.SetBinding(RibbonButton.IsSelectedProperty, new Binding("Selection.CharacterFormat.BaselineAlignment") { Mode = BindingMode.TwoWay, Converter = new ToggleConverter() { On = BaselineAlignment.Superscript, Off = BaselineAlignment.Baseline } });
            this.left.SetBinding(RibbonButton.IsSelectedProperty, new Binding("Selection.ParagraphFormat.TextAlignment") { Mode = BindingMode.TwoWay, Converter = new ToggleConverter() { On = TextAlignment.Left } });
            this.center.SetBinding(RibbonButton.IsSelectedProperty, new Binding("Selection.ParagraphFormat.TextAlignment") { Mode = BindingMode.TwoWay, Converter = new ToggleConverter() { On = TextAlignment.Center } });
            this.right.SetBinding(RibbonButton.IsSelectedProperty, new Binding("Selection.ParagraphFormat.TextAlignment") { Mode = BindingMode.TwoWay, Converter = new ToggleConverter() { On = TextAlignment.Right } });
            this.justify.SetBinding(RibbonButton.IsSelectedProperty, new Binding("Selection.ParagraphFormat.TextAlignment") { Mode = BindingMode.TwoWay, Converter = new ToggleConverter() { On = TextAlignment.Justify } });
            // The direction buttons are bound one way only. DirectionButton_Click is what sets
            // Bidi.
            this.ltr.SetBinding(RibbonButton.IsSelectedProperty, new Binding("Selection.ParagraphFormat.Bidi") { Mode = BindingMode.OneWay, Converter = new ToggleConverter() { On = false } });
            this.rtl.SetBinding(RibbonButton.IsSelectedProperty, new Binding("Selection.ParagraphFormat.Bidi") { Mode = BindingMode.OneWay, Converter = new ToggleConverter() { On = true } });
            // Each highlight button is checked while the selection has its colour, named as the
            // button is.
            ToggleButton[] highlightButtons = { this.NoHighlightButton, this.YellowHighlightButton, this.BrightGreenHighlightButton, this.TurquoiseHighlightButton, this.PinkHighlightButton, this.BlueHighlightButton, this.redHighlightButton, this.DarkBlueHighlightButton, this.TealHighlightButton, this.GreenHighlightButton, this.VioletHighlightButton, this.DarkRedHighlightButton, this.DarkYellowHighlightButton, this.DarkGrayHighlightButton, this.LightGrayHighlightButton, this.BlackHighlightButton };
            // The two arrays pair by index, so their order must match: button i is bound with
            // colour i, and both hold sixteen entries.
            HighlightColor[] highlightColors = { HighlightColor.NoColor, HighlightColor.Yellow, HighlightColor.BrightGreen, HighlightColor.Turquoise, HighlightColor.Pink, HighlightColor.Blue, HighlightColor.Red, HighlightColor.DarkBlue, HighlightColor.Teal, HighlightColor.Green, HighlightColor.Violet, HighlightColor.DarkRed, HighlightColor.DarkYellow, HighlightColor.DarkGray, HighlightColor.LightGray, HighlightColor.Black };
            for (int i = 0; i < highlightButtons.Length; i++)
            {
                highlightButtons[i].SetBinding(ToggleButton.IsCheckedProperty, new Binding("Selection.CharacterFormat.HighlightColor") { Mode = BindingMode.TwoWay, Converter = new ToggleConverter() { On = highlightColors[i] } });
            }
        }

        /// <summary>
        /// Any sender other than rtl clears Bidi. ltr is the only other button wired to this
        /// handler.
        /// </summary>
        private void DirectionButton_Click(object sender, RoutedEventArgs e)
        {
            if (richTextBoxAdv != null)
            {
                richTextBoxAdv.Selection.ParagraphFormat.Bidi = sender == this.rtl;
            }
        }
        #endregion

        /// <summary>
        /// Removing a handler that is not attached does nothing, so this can run before the first
        /// WireUpEvents. Bindings and Command properties are left in place, and WireUpEvents
        /// replaces them.
        /// </summary>
        private void UnWireEvents()
        {
            this.IncreaseFontSizeButton.Click -= new RoutedEventHandler(IncreaseFontSizeButton_Click);
            this.DecreaseFontSizeButton.Click -= new RoutedEventHandler(DecreaseFontSizeButton_Click);
            this.fontColorSplitButton.Click -= new RoutedEventHandler(FontColorSplitButton_Click);
            this.fontColorPicker.ColorChanged -= new PropertyChangedCallback(FontColorPicker_ColorChanged);
            this.fontColorPicker.MoreColorWindowOpening -= new ColorPickerPalette.MoreColorWindowEventHandler(fontColorPicker_MoreColorWindowOpening);
            this.BtnBackColor.Click -= new RoutedEventHandler(BtnBackColor_Click);
            this.NoHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.YellowHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.BrightGreenHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.TurquoiseHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.PinkHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.BlueHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.redHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.DarkBlueHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.TealHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.GreenHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.VioletHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.DarkRedHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.DarkYellowHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.DarkGrayHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.LightGrayHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.BlackHighlightButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            // Only the click handlers come off the line-spacing items. Their IsChecked bindings
            // stay until the next SetBinding replaces them.
            foreach (MenuItem lineSpacing in this.LineSpacingMenuGroup.Items)
            {
                lineSpacing.Click -= new RoutedEventHandler(LineSpacingItem_Click);
            }
            this.restrictEditingButton.IsSelectedChanged -= new PropertyChangedCallback(RestrictEditingButton_IsSelectedChanged);
            this.TablePicker.Click -= new RoutedEventHandler(TablePicker_Click);
            this.InsertTableButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            this.ZoomInButton.Click -= new RoutedEventHandler(ZoomInButton_Click);
            this.ZoomOutButton.Click -= new RoutedEventHandler(ZoomOutButton_Click);
            this.resetZoomButton.Click -= new RoutedEventHandler(ZoomButton_Click);
            this.fitOnePageButton.Click -= new RoutedEventHandler(ZoomButton_Click);
            this.fitMultiPagesButton.Click -= new RoutedEventHandler(ZoomButton_Click);
            this.fitPageWidthButton.Click -= new RoutedEventHandler(ZoomButton_Click);
            this.pageLayout.Click -= new RoutedEventHandler(LayoutButton_Click);
            this.webLayout.Click -= new RoutedEventHandler(LayoutButton_Click);
            this.ltr.Click -= new RoutedEventHandler(DirectionButton_Click);
            this.rtl.Click -= new RoutedEventHandler(DirectionButton_Click);
        }

        /// <summary>
        /// Mirrors InitListOptions: every binding and Click handler it adds is removed, and the
        /// view models reachable through the button DataContexts are disposed. It runs before each
        /// InitListOptions, both on first load and on every editor DataContext change.
        /// </summary>
        private void DisposeListOptions()
        {
            BindingOperations.ClearAllBindings(this.NoBulletButton);
            this.NoBulletButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.ArrowBulletButton);
            this.ArrowBulletButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.DotBulletButton);
            this.DotBulletButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.flowerBulletButton);
            this.flowerBulletButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.CircleBulletButton);
            this.CircleBulletButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.SquareBulletButton);
            this.SquareBulletButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.TickBulletButton);
            this.TickBulletButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.NoNumberingButton);
            this.NoNumberingButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.NumberDotNumberingButton);
            this.NumberDotNumberingButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.NumberBraceNumberingButton);
            this.NumberBraceNumberingButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.LowLetterDotNumberingButton);
            this.LowLetterDotNumberingButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.LowLetterBraceNumberingButton);
            this.LowLetterBraceNumberingButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.UpLetterNumberingButton);
            this.UpLetterNumberingButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.UpRomanNumberingButton);
            this.UpRomanNumberingButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.LowRomanNumberingButton);
            this.LowRomanNumberingButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.NoListButton);
            this.NoListButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.BulletedListButton);
            this.BulletedListButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            BindingOperations.ClearAllBindings(this.NormalListButton);
            this.NormalListButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            // The view model is disposed before the bindings that reference it are cleared.
            if (this.MultilevelListButton.DataContext is ListViewModel)
            {
                (this.MultilevelListButton.DataContext as ListViewModel).Dispose();
            }
            BindingOperations.ClearAllBindings(this.MultilevelListButton);
            this.MultilevelListButton.Click -= new RoutedEventHandler(DropDownItem_Click);
            if (this.BulletedListSplitButton.DataContext is ListViewModel)
            {
                (this.BulletedListSplitButton.DataContext as ListViewModel).Dispose();
            }
            // The DataContext is cleared so the split-button handlers cannot reach a disposed view
            // model.
            this.BulletedListSplitButton.DataContext = null;
            this.BulletedListSplitButton.Click -= new RoutedEventHandler(BulletedListSplitButton_Click);
            if (this.NumberedListSplitButton.DataContext is ListViewModel)
            {
                (this.NumberedListSplitButton.DataContext as ListViewModel).Dispose();
            }
            this.NumberedListSplitButton.DataContext = null;
            this.NumberedListSplitButton.Click -= new RoutedEventHandler(NumberedListSplitButton_Click);
        }

        /// <summary>
        /// Only the nine bindings are cleared. The view model made by InitCellContentAlignment is
        /// not disposed here.
        /// </summary>
        private void DisposeCellContentAlignmentBindings()
        {
            BindingOperations.ClearAllBindings(this.CellContentAlignTopLeftButton);
            BindingOperations.ClearAllBindings(this.CellContentAlignTopCenterButton);
            BindingOperations.ClearAllBindings(this.CellContentAlignTopRightButton);
            BindingOperations.ClearAllBindings(this.CellContentAlignCenterLeftButton);
            BindingOperations.ClearAllBindings(this.CellContentAlignCenterButton);
            BindingOperations.ClearAllBindings(this.CellContentAlignCenterRightButton);
            BindingOperations.ClearAllBindings(this.CellContentAlignBottomLeftButton);
            BindingOperations.ClearAllBindings(this.CellContentAlignBottomCenterButton);
            BindingOperations.ClearAllBindings(this.CellContentAlignBottomRightButton);
        }

        /// <summary>
        /// Each pair is a label followed by its patterns. Every pattern here has a case in
        /// GetFormatType, and *.docx takes its default.
        /// </summary>
        private const string DocumentFilter = "Word Document (*.docx)|*.docx|"
                      + "Word 97 - 2003 Document (*.doc)|*.doc|"
                      + "Web Page, Filtered (*.htm,*.html)|*.htm;*.html|"
                      + "Rich Text Format (*.rtf)|*.rtf|"
                      + "Word XML Document (*.xml)|*.xml|"
                      + "Plain Text(*.txt)|*.txt|"
                      + "XAML File (*.xaml)|*.xaml";

        /// <summary>
        /// The save dialog starts with the document title, or with "Document" when there is none. A
        /// cancelled dialog saves nothing, and being async void the method reports its own errors.
        /// </summary>
        private async void WordExport(string extension)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                Filter = DocumentFilter,
                FileName = String.IsNullOrEmpty(richTextBoxAdv.DocumentTitle) ? "Document" : richTextBoxAdv.DocumentTitle
            };
            if (saveFileDialog.ShowDialog().Value)
            {
                // FileInfo.Extension includes the leading dot, such as ".rtf", which is the form
                // GetFormatType matches.
                FileInfo info = new FileInfo(saveFileDialog.FileName);
                string ext = info.Extension;
                if (!String.IsNullOrEmpty(ext))
                {
                    // Unknown extensions fall back to the Word2007 format. A file name without an
                    // extension is not saved at all.
                    FormatType type = GetFormatType(ext);
                    try
                    {
                        // The document is written to memory first, and the file opened (and
                        // emptied) only then, so a format that is refused leaves the file whole.
                        MemoryStream content = new MemoryStream();
                        // The save is awaited before the file is opened, so nothing is written
                        // unless the whole document has been produced.
                        await richTextBoxAdv.SaveAsync(content, type);
                        using (Stream fileStream = saveFileDialog.OpenFile())
                            content.WriteTo(fileStream);
                    }
                    catch (NotSupportedException exception)
                    {
                        // Only NotSupportedException is caught here, and it is shown under the
                        // "Save" caption.
                        MessageBox.Show(exception.Message, "Save");
                    }
                }
            }
        }

        /// <summary>
        /// Expects the extension with its leading dot, as Path.GetExtension and FileInfo.Extension
        /// give it. "rtf" without the dot falls to Word2007.
        /// </summary>
        private FormatType GetFormatType(string extension)
        {
            // Matching ignores case, so ".DOC" and ".doc" give the same format. ".docx" uses the
            // default branch.
            switch (extension.ToLower())
            {
                case ".doc":
                    return FormatType.Word2003;
                case ".rtf":
                    return FormatType.Rtf;
                case ".txt":
                    return FormatType.Txt;
                case ".htm":
                case ".html":
                    return FormatType.Html;
                case ".xml":
                    return FormatType.WordML;
                case ".xaml":
                    return FormatType.Xaml;
                default:
                    return FormatType.Word2007;
            }
        }

        /// <summary>
        /// Collects the Source name of every family that Fonts.SystemFontFamilies reports for this
        /// machine.
        /// </summary>
        private List<string> GetFontFamilySource()
        {
            List<string> fontFamilies = new List<string>();
            foreach (FontFamily item in Fonts.SystemFontFamilies)
            {
                fontFamilies.Add(item.Source);
            }
            // Sorted so the font combo box lists families alphabetically by source name.
            fontFamilies.Sort();
            return fontFamilies;
        }


        /// <summary>
        /// Starts a process for the URI's absolute string.
        /// </summary>
        private void LaunchUri(Uri uri)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri));
        }
        #region Dispose

        /// <summary>
        /// Teardown runs in a fixed order. Handlers and bindings come off first, the Table Tools
        /// group is hidden, and the four tabs are emptied. Then the fields are nulled, a running
        /// load is cancelled, and the ribbon itself is disposed.
        /// </summary>
        public void Dispose()
        {
            this.Loaded -= this.OnSfRichTextRibbonLoaded;
            this.DisposeListOptions();
            this.DisposeCellContentAlignmentBindings();
            this.richTextBoxAdv.DataContextChanged -= this.OnDataContextChanged;
            this.UnWireEvents();
            // The group is hidden while the handlers that would update its visibility are already
            // gone, so no table tab stays showing.
            if (this.tableTabGroup != null && this.tableTabGroup.IsGroupVisible)
            {
                this.tableTabGroup.IsGroupVisible = false;
            }
            // GetTemplateChild returns null when no template part has that name, and
            // UnlinkChildren then returns at once.
            UnlinkChildren(this.GetTemplateChild("HomeTab") as RibbonTab);
            UnlinkChildren(this.GetTemplateChild("InsertTab") as RibbonTab);
            UnlinkChildren(this.GetTemplateChild("ReviewTab") as RibbonTab);
            UnlinkChildren(this.GetTemplateChild("ViewTab") as RibbonTab);
            // Clearing DataContext stops the ribbon's path bindings from resolving against the
            // editor.
            this.DataContext = null;
            fontFamilyComboBox = null;
            fontSizeComboBox = null;
            fontColorPicker = null;
            restrictEditingButton = null;
            this.tableTabGroup = null;
            // Cancellation is requested only for a load that is still running and has a token
            // source.
            if (this.loadAsync != null && !this.loadAsync.IsCompleted && !this.loadAsync.IsFaulted && this.cancellationTokenSource != null)
            {
                this.cancellationTokenSource.Cancel();
            }
            // The task reference is dropped whether or not it was cancelled.
            this.loadAsync = null;
            if (richTextRibbon != null)
            {
                // The ribbon is disposed last, after its tabs have been emptied.
                richTextRibbon.Dispose();
                richTextRibbon = null;
            }
        }

        /// <summary>
        /// Recursively detaches and clears the children of panels, items controls and content
        /// controls so the ribbon tree drops its references to them.
        /// </summary>
        private void UnlinkChildren(UIElement element)
        {
            if (element == null) return;
            if (element is Panel)
            {
                // The loop header adds and removes one on each pass, so i stays 0. Each pass
                // unlinks and removes the first child until Children is empty, so three children
                // take three passes.
                for (int i = 0; i < (element as Panel).Children.Count; i++, i--)
                {
                    UIElement child = (element as Panel).Children[i];
                    this.UnlinkChildren(child);
                    (element as Panel).Children.Remove(child);
                }
                return;
            }
            else if (element is ItemsControl)
            {
                // Items that are not UIElements stay in place and are skipped, because i then
                // advances.
                for (int i = 0; i < (element as ItemsControl).Items.Count; i++)
                {
                    UIElement item = (element as ItemsControl).Items[i] as UIElement;
                    if (item != null)
                    {
                        this.UnlinkChildren(item);
                        // Each known ribbon type has its own set of values cleared, after its
                        // children have been unlinked. Any other element goes through
                        // ClearProperties.
                        if (item is RibbonBar)
                        {
                            BindingOperations.ClearAllBindings(item);
                            item.ClearValue(RibbonBar.HeaderProperty);
                            item.ClearValue(RibbonBar.IsLargeButtonPanelProperty);
                            item.ClearValue(RibbonBar.IsLauncherButtonVisibleProperty);
                            item.ClearValue(RibbonBar.LauncherCommandProperty);
                        }
                        else if (item is ButtonPanel)
                        {
                            BindingOperations.ClearAllBindings(item);
                            item.ClearValue(FrameworkElement.HeightProperty);
                            item.ClearValue(ButtonPanel.SeparatorVisibilityProperty);
                        }
                        else if (item is RibbonComboBox)
                        {
                            BindingOperations.ClearAllBindings(item);
                            item.ClearValue(ComboBox.IsEditableProperty);
                            item.ClearValue(Selector.SelectedValueProperty);
                            item.ClearValue(ComboBox.TextProperty);
                            item.ClearValue(ItemsControl.ItemsSourceProperty);
                        }
                        else if (item is RibbonTab)
                        {
                            BindingOperations.ClearAllBindings(item);
                            item.ClearValue(RibbonTab.CaptionProperty);
                        }
                        else
                        {
                            BindingOperations.ClearAllBindings(item);
                            this.ClearProperties(item);
                        }
                        (element as ItemsControl).Items.Remove(item);
                        // The item at index i has just been removed, so the index steps back to
                        // visit the item that moved into its place.
                        i--;
                    }
                }
                return;
            }
            else if (element is ContentControl)
            {
                // The content is unlinked first. Then the control's own bindings and values are
                // cleared and its Content is set to null.
                this.UnlinkChildren((element as ContentControl).Content as UIElement);
                BindingOperations.ClearAllBindings(element);
                this.ClearProperties(element);
                (element as ContentControl).Content = null;
                return;
            }
            else if (element is UserControl)
            {
                this.UnlinkChildren((element as UserControl).Content as UIElement);
                BindingOperations.ClearAllBindings(element);
                this.ClearProperties(element);
                (element as UserControl).Content = null;
            }
        }

        /// <summary>
        /// The type checks run in order and the first match wins, so an element gets at most one
        /// type-specific set before the shared layout values below.
        /// </summary>
        private void ClearProperties(UIElement element)
        {
            if (element == null) return;
            if (element is RibbonButton)
            {
                element.ClearValue(RibbonButton.SizeFormProperty);
                element.ClearValue(RibbonButton.LabelProperty);
                element.ClearValue(RibbonButton.IsToggleProperty);
                element.ClearValue(RibbonButton.LargeIconProperty);
                element.ClearValue(RibbonButton.SmallIconProperty);
                element.ClearValue(RibbonButton.IsSelectedProperty);
                element.ClearValue(ButtonBase.CommandProperty);
                element.ClearValue(FrameworkElement.ToolTipProperty);
            }
            else if (element is ToggleButton)
            {
                element.ClearValue(ToggleButton.IsCheckedProperty);
                element.ClearValue(ButtonBase.CommandProperty);
                element.ClearValue(FrameworkElement.ToolTipProperty);
            }
            else if (element is SELREVEX.Win.TL.Controls.SplitButton)
            {
                element.ClearValue(SELREVEX.Win.TL.Controls.SplitButton.SmallIconProperty);
                element.ClearValue(SELREVEX.Win.TL.Controls.SplitButton.LargeIconProperty);
                element.ClearValue(SELREVEX.Win.TL.Controls.SplitButton.SizeFormProperty);
                element.ClearValue(SELREVEX.Win.TL.Controls.SplitButton.CommandProperty);
                element.ClearValue(SELREVEX.Win.TL.Controls.SplitButton.ToolTipProperty);
            }
            else if (element is SELREVEX.Win.TL.Controls.DropDownButton)
            {
                element.ClearValue(SELREVEX.Win.TL.Controls.DropDownButton.SmallIconProperty);
                element.ClearValue(SELREVEX.Win.TL.Controls.DropDownButton.LargeIconProperty);
                element.ClearValue(SELREVEX.Win.TL.Controls.DropDownButton.SizeFormProperty);
                element.ClearValue(SELREVEX.Win.TL.Controls.DropDownButton.ToolTipProperty);
            }
            else if (element is Button)
            {
                element.ClearValue(Button.HorizontalAlignmentProperty);
                element.ClearValue(Button.HorizontalContentAlignmentProperty);
                element.ClearValue(Button.ContentProperty);
                element.ClearValue(Button.CommandProperty);
                element.ClearValue(Button.ToolTipProperty);
            }
            // These layout and appearance values are cleared for every element, whatever its type.
            element.ClearValue(FrameworkElement.MarginProperty);
            element.ClearValue(FrameworkElement.HeightProperty);
            element.ClearValue(FrameworkElement.WidthProperty);
            element.ClearValue(Control.BackgroundProperty);
            element.ClearValue(Control.BorderThicknessProperty);
            element.ClearValue(Control.PaddingProperty);
        }
        #endregion


        /// <summary>
        /// Holds the Tag of the last shade button, "1" to "4". The default "2" matches the
        /// LightGray shade.
        /// </summary>
        string backColor = "2";
        /// <summary>
        /// The shade comes from the clicked button's own Background, so the viewer's background
        /// looks like the button that was pressed.
        /// </summary>
        private void ColorBtn_Click(object sender, RoutedEventArgs e)
        {
            richTextBoxAdv.Viewer.Background = (sender as System.Windows.Controls.Button).Background;
            // Storing the Tag lets SetBackColor reapply the same shade later.
            backColor = (sender as System.Windows.Controls.Button).Tag.ToString();
        }

        /// <summary>
        /// Tags outside "1" to "4" leave the background unchanged.
        /// </summary>
        internal void SetBackColor()
        {
            if (backColor == "1")
            {
                richTextBoxAdv.Viewer.Background = Brushes.WhiteSmoke;
            }
            else if (backColor == "2")
            {
                richTextBoxAdv.Viewer.Background = Brushes.LightGray;
            }
            else if (backColor == "3")
            {
                richTextBoxAdv.Viewer.Background = Brushes.Silver;
            }
            else if (backColor == "4")
            {
                richTextBoxAdv.Viewer.Background = Brushes.DimGray;
            }
        }

        private void ApplicationMenu_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Returns focus to the editor when the application menu is pressed.
            this.richTextBoxAdv.Focus();
        }

        /// <summary>
        /// Sets the slider to 1, down from the 5 it is given at load.
        /// </summary>
        private void RunAdv_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rangeslider.Value = 1;
        }
    }
}
