/*
 * Drives a WPF dialog that edits the borders and shading of a table or a single table cell in the
 * rich text editor. Its bound properties hold the dialog state, and every setter goes through
 * NotifyPropertyChanged, which raises PropertyChanged and also keeps the None, Box, All and Custom
 * presets in step with the eight side ticks. When the dialog is shown, WireUpEventsAndBindings and
 * the ApplyTo handler load the current table or cell format into that state through the Clone
 * methods. The Apply button turns the state back into Borders and Shading objects, writes them to
 * the table properties dialog or to the selection, and then hides the dialog. ColorBrushConverter
 * links Color properties to bindings that expect a brush.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// A dialog that provides options to customize and apply border styles to a selection in the <see cref="SfRichTextBoxAdv"/>.
    /// </summary>
    public sealed class BordersAndShadingDialog : Dialog, INotifyPropertyChanged
    {
        #region Fields

        #region Internal Fields

        /// <summary>
        /// When true, Apply writes its results into the table properties dialog's pending
        /// CellFormat or TableFormat and does not change the document directly.
        /// UnwireEventsAndBindings sets it back to false.
        /// </summary>
        internal bool IsOpenedOnTableProperties = false;

        /// <summary>
        /// Set by any ShadingFill change and cleared by CloneShading after a format is loaded, so
        /// it stays true only for a fill the user picked. It is passed to
        /// Selection.OnTableBordersAndShading when the dialog applies to the table.
        /// </summary>
        internal bool IsShadingModified = false;

        #endregion

        #region Private Fields

        /// <summary>
        /// Index 0 is Cell and index 1 is Table. ApplyTo stores this index, and the code compares
        /// it with 0 to choose cell handling and treats any other value as the table.
        /// </summary>
        private List<string> applyToCollection = new List<string>() { SfRichTextBoxAdvResourceWrapper.Cell, SfRichTextBoxAdvResourceWrapper.Table };

        /// <summary>
        /// Display names of the line styles. LineStyle holds an index into this list, so the order
        /// must match the integers returned by GetLineStyle(LineStyle): index 0 is "None", 1 is
        /// "Single" and 25 is "Thick". GetLineStyle(string) matches on these exact strings.
        /// </summary>
        private List<string> lineStyleCollection = new List<string> {
            "None",
            "Single",
            "Dot",
            "DashSmallGap",
            "DashLargeGap",
            "DashDot",
            "DashDotDot",
            "Double",
            "Triple",
            "ThinThickSmallGap",
            "ThickThinSmallGap",
            "ThinThickThinSmallGap",
            "ThinThickMediumGap",
            "ThickThinMediumGap",
            "ThinThickThinMediumGap",
            "ThinThickLargeGap",
            "ThickThinLargeGap",
            "ThinThickThinLargeGap",
            "SingleWavy",
            "DoubleWavy",
            "DashDotStroked ",
            "Emboss3D",
            "Engrave3D",
            "Outset",
            "Inset",
            "Thick" };

        /// <summary>
        /// One bit for each side setter that has been called: Top 0x01, Bottom 0x02, Left 0x04,
        /// Right 0x08, Vertical 0x10, Horizontal 0x20, DiagonalUp 0x40, DiagonalDown 0x80. This
        /// class contains no code that clears a bit once it is set.
        /// </summary>
        private byte flags;
        /// <summary>
        /// Guards the preset cascades in NotifyPropertyChanged. While it is true, the property
        /// writes a cascade makes still raise PropertyChanged but do not start further cascades.
        /// </summary>
        private bool skipUpdating;

        /// <summary>
        /// Backing fields. CloneBorders writes the eight side fields directly, so loading a format
        /// neither sets bits in flags nor switches the dialog to Custom.
        /// </summary>
        private int applyTo;
        private bool noBorder;
        private bool boxBorder;
        private bool allBorder;
        private bool customBorder;
        private double lineWidth;
        private int lineStyle;
        private Color borderColor;
        private bool topBorder;
        private bool bottomBorder;
        private bool leftBorder;
        private bool rightBorder;
        private bool diagonalUpBorder;
        private bool diagonalDownBorder;
        private bool horizontalBorder;
        private bool verticalBorder;
        private Color shadingFill;

        #endregion

        #endregion

        #region Properties

        #region Internal Properties

        /// <summary>
        /// Shows which side properties have been assigned since the dialog was created, as the bit
        /// mask kept in flags. It is passed unchanged to Selection.OnTableBordersAndShading.
        /// </summary>
        internal byte BorderResetFlags
        {
            get
            {
                return flags;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the list of available options in the "Apply to" combobox.
        /// </summary>
        public List<string> ApplyToCollection
        {
            get
            {
                return applyToCollection;
            }
        }

        /// <summary>
        /// Gets the list of available line styles.
        /// </summary>
        public List<string> LineStyleCollection
        {
            get
            {
                return lineStyleCollection;
            }
        }

        /// <summary>
        /// Gets or sets the index specifying where the chosen options will be applied.
        /// </summary>
        public int ApplyTo
        {
            get
            {
                return applyTo;
            }
            // Every assignment notifies, even when the value is unchanged. The "ApplyTo" case in
            // NotifyPropertyChanged then reloads the dialog from the cell or the table, so setting
            // this property re-reads the document.
            set
            {
                applyTo = value;
                NotifyPropertyChanged("ApplyTo");
            }
        }

        /// <summary>
        /// Gets or sets the line width.
        /// </summary>
        public double LineWidth
        {
            get
            {
                return lineWidth;
            }
            set
            {
                lineWidth = value;
                NotifyPropertyChanged("LineWidth");
            }
        }

        /// <summary>
        /// Gets or sets the index of the chosen line style.
        /// </summary>
        public int LineStyle
        {
            get
            {
                return lineStyle;
            }
            // An index into LineStyleCollection. GetBorder and the preset cascades index the list
            // with it, so a value outside 0 to 25 makes the list indexer throw.
            set
            {
                lineStyle = value;
                NotifyPropertyChanged("LineStyle");
            }
        }

        /// <summary>
        /// Gets or sets the border color.
        /// </summary>
        public Color BorderColor
        {
            get
            {
                return borderColor;
            }
            set
            {
                borderColor = value;
                NotifyPropertyChanged("BorderColor");
            }
        }

        /// <summary>
        /// Gets or sets the shading color.
        /// </summary>
        public Color ShadingFill
        {
            get
            {
                return shadingFill;
            }
            // Through NotifyPropertyChanged this also sets IsShadingModified, unless a cascade is
            // in progress.
            set
            {
                shadingFill = value;
                NotifyPropertyChanged("ShadingFill");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the top border will be applied.
        /// </summary>
        public bool TopBorder
        {
            get
            {
                return topBorder;
            }
            // Sets the field and then marks the top bit in flags. The mask first clears bit 0x01
            // and then sets it, so the bit ends as 1 whether the new value is true or false. For
            // example, flags 0x00 becomes 0x01 after TopBorder = false.
            set
            {
                topBorder = value;
                flags &= 0xFE;
                flags |= 0x01;
                NotifyPropertyChanged("TopBorder");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the bottom border will be applied.
        /// </summary>
        public bool BottomBorder
        {
            get
            {
                return bottomBorder;
            }
            // Marks bit 0x02 of flags whatever the value, as the other side setters do.
            set
            {
                bottomBorder = value;
                flags &= 0xFD;
                flags |= 0x02;
                NotifyPropertyChanged("BottomBorder");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the left border will be applied.
        /// </summary>
        public bool LeftBorder
        {
            get
            {
                return leftBorder;
            }
            // Marks bit 0x04 of flags whatever the value.
            set
            {
                leftBorder = value;
                flags &= 0xFB;
                flags |= 0x04;
                NotifyPropertyChanged("LeftBorder");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the right border will be applied.
        /// </summary>
        public bool RightBorder
        {
            get
            {
                return rightBorder;
            }
            // Marks bit 0x08 of flags whatever the value.
            set
            {
                rightBorder = value;
                flags &= 0xF7;
                flags |= 0x08;
                NotifyPropertyChanged("RightBorder");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the vertical inner border will be applied.
        /// </summary>
        public bool VerticalBorder
        {
            get
            {
                return verticalBorder;
            }
            // Marks bit 0x10 of flags whatever the value. The vertical bit comes before the
            // horizontal bit.
            set
            {
                verticalBorder = value;
                flags &= 0xEF;
                flags |= 0x10;
                NotifyPropertyChanged("VerticalBorder");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the horizontal inner border will be applied.
        /// </summary>
        public bool HorizontalBorder
        {
            get
            {
                return horizontalBorder;
            }
            // Marks bit 0x20 of flags whatever the value.
            set
            {
                horizontalBorder = value;
                flags &= 0xDF;
                flags |= 0x20;
                NotifyPropertyChanged("HorizontalBorder");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the diagonal up border will be applied.
        /// </summary>
        public bool DiagonalUpBorder
        {
            get
            {
                return diagonalUpBorder;
            }
            // Marks bit 0x40 of flags whatever the value.
            set
            {
                diagonalUpBorder = value;
                flags &= 0xBF;
                flags |= 0x40;
                NotifyPropertyChanged("DiagonalUpBorder");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the diagonal down border will be applied.
        /// </summary>
        public bool DiagonalDownBorder
        {
            get
            {
                return diagonalDownBorder;
            }
            // Marks bit 0x80, the top bit of flags, whatever the value.
            set
            {
                diagonalDownBorder = value;
                flags &= 0x7F;
                flags |= 0x80;
                NotifyPropertyChanged("DiagonalDownBorder");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether no borders will be applied.
        /// </summary>
        public bool NoBorder
        {
            get
            {
                return noBorder;
            }
            // Outside a cascade, any assignment, even false, runs the "NoBorder" case. That case
            // forces NoBorder back to true and clears the other presets and every side.
            set
            {
                noBorder = value;
                NotifyPropertyChanged("NoBorder");
            }

        }

        /// <summary>
        /// Gets or sets a value indicating whether all borders will be applied.
        /// </summary>
        public bool AllBorder
        {
            get
            {
                return allBorder;
            }
            // Outside a cascade, any assignment runs the "AllBorder" preset. It forces AllBorder
            // to true and ticks the four outer sides and both inner lines.
            set
            {
                allBorder = value;
                NotifyPropertyChanged("AllBorder");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether border box will be applied.
        /// </summary>
        public bool BoxBorder
        {
            get
            {
                return boxBorder;
            }
            // Outside a cascade, any assignment runs the "BoxBorder" preset. It forces BoxBorder
            // to true and ticks only the four outer sides.
            set
            {
                boxBorder = value;
                NotifyPropertyChanged("BoxBorder");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether custom borders will be applied.
        /// </summary>
        public bool CustomBorder
        {
            get
            {
                return customBorder;
            }
            // Outside a cascade, any assignment forces CustomBorder to true and clears the other
            // three presets. The side ticks are left as they are.
            set
            {
                customBorder = value;
                NotifyPropertyChanged("CustomBorder");
            }
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Passes a null owner to the internal constructor. With a null RichTextBoxAdv, Apply only
        /// hides the dialog and ApplyTo loads nothing.
        /// </summary>
        public BordersAndShadingDialog() : this(null) { }

        internal BordersAndShadingDialog(SfRichTextBoxAdv owner) : base(owner)
        {
            // Sets the instance key to this type to match the metadata override in the static
            // constructor, so the theme style for this dialog is used instead of the base Dialog
            // style.
            this.DefaultStyleKey = typeof(BordersAndShadingDialog);
        }

        static BordersAndShadingDialog()
        {
            // Changes the default value of DefaultStyleKey for the whole type, so WPF looks up the
            // themed style keyed by BordersAndShadingDialog.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BordersAndShadingDialog), new FrameworkPropertyMetadata(typeof(BordersAndShadingDialog)));
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised by NotifyPropertyChanged for every property write, including the writes made
        /// inside preset cascades, so bound controls follow each cascaded change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Override methods

        /// <summary>
        /// Hooks the two template buttons if they are present, then loads the initial state. The
        /// loading runs here because the ApplyTo case uses GetTemplateChild, which finds the option
        /// parts only after the template has been applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Button applyBordersAndShadingButton = GetTemplateChild("PART_ApplyBordersAndShadingButton") as Button;
            if (applyBordersAndShadingButton != null)
            {
                applyBordersAndShadingButton.Click += ApplyBordersAndShadingButton_Click;
            }
            Button cancelButton = GetTemplateChild("PART_CancelButton") as Button;
            if (cancelButton != null)
            {
                cancelButton.Click += CancelButton_Click;
            }
            this.WireUpEventsAndBindings();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Builds the result from the current state and writes it to one of three targets: the
        /// table properties dialog, the selected cell, or the selected table. The dialog is hidden
        /// afterwards, even when there is no owner.
        /// </summary>
        private void ApplyBordersAndShadingButton_Click(object sender, RoutedEventArgs e)
        {
            if (RichTextBoxAdv != null)
            {
                // This stays null when NoBorder and every side are off.
                Borders borders = null;
                // NoBorder is included in this test because it must still produce explicit empty
                // borders that replace the existing ones.
                if (NoBorder || TopBorder || BottomBorder || LeftBorder || RightBorder || HorizontalBorder || VerticalBorder || DiagonalDownBorder || DiagonalUpBorder)
                {
                    borders = new Borders();
                    if (NoBorder)
                    {
                        // Writes the backing fields without notifying. GetBorder then reads index
                        // 0, which is "None", and width 0, so each NoBorder side is an explicit
                        // None border.
                        lineStyle = 0;
                        lineWidth = 0;
                    }
                    // With NoBorder, all six straight sides receive a None border. The diagonals
                    // are written only when they are ticked.
                    if (NoBorder || TopBorder)
                    {
                        borders.Top = GetBorder();
                    }
                    if (NoBorder || BottomBorder)
                    {
                        borders.Bottom = GetBorder();
                    }
                    if (NoBorder || LeftBorder)
                    {
                        borders.Left = GetBorder();

                    }
                    if (NoBorder || RightBorder)
                    {
                        borders.Right = GetBorder();
                    }
                    if (NoBorder || HorizontalBorder)
                    {
                        borders.Horizontal = GetBorder();
                    }
                    if (NoBorder || VerticalBorder)
                    {
                        borders.Vertical = GetBorder();
                    }
                    if (DiagonalDownBorder)
                    {
                        borders.DiagonalDown = GetBorder();
                    }
                    if (DiagonalUpBorder)
                    {
                        borders.DiagonalUp = GetBorder();
                    }
                }
                // Only the background comes from the dialog. Each branch below copies the
                // foreground colour and texture from the target's existing shading, so applying
                // keeps them.
                Shading shading = new Shading();
                shading.BackgroundColor = ShadingFill;
                if (IsOpenedOnTableProperties)
                {
                    // Cell target in table properties mode. The result goes to the dialog's
                    // pending CellFormat, and IsCellBordersAndShadingUpdated tells that dialog to
                    // use it.
                    if (ApplyTo == 0)
                    {
                        this.RichTextBoxAdv.TableDialog.IsCellBordersAndShadingUpdated = true;
                        // No side ticked gives an empty set, which removes the cells' own borders.
                        this.RichTextBoxAdv.TableDialog.CellFormat.Borders = borders ?? new Borders();
                        if(this.RichTextBoxAdv.TableDialog.SelectedCell.CellFormat.Shading != null)
                        {
                            shading.ForegroundColor = this.RichTextBoxAdv.TableDialog.SelectedCell.CellFormat.Shading.ForegroundColor;
                            shading.Texture = this.RichTextBoxAdv.TableDialog.SelectedCell.CellFormat.Shading.Texture;
                        }
                        this.RichTextBoxAdv.TableDialog.CellFormat.Shading = shading;
                    }
                    else
                    {
                        // Table target in table properties mode. Here borders may stay null when
                        // nothing is ticked, unlike the cell branch above.
                        this.RichTextBoxAdv.TableDialog.IsTableBordersAndShadingUpdated = true;
                        this.RichTextBoxAdv.TableDialog.TableFormat.Borders = borders;
                        if(this.RichTextBoxAdv.Selection.TableFormat.Table.TableFormat.Shading != null)
                        {
                            shading.ForegroundColor = this.RichTextBoxAdv.Selection.TableFormat.Table.TableFormat.Shading.ForegroundColor;
                            shading.Texture = this.RichTextBoxAdv.Selection.TableFormat.Table.TableFormat.Shading.Texture;
                        }
                        this.RichTextBoxAdv.TableDialog.TableFormat.Shading = shading;
                    }

                }
                else if (ApplyTo == 0)
                {
                    // Takes the cell from the selection's Start, or from End when the selection is
                    // not forward. The shading and borders are assigned straight onto that cell's
                    // CellFormat.
                    TextPosition textPosition = this.RichTextBoxAdv.Selection.Start;
                    if (!this.RichTextBoxAdv.Selection.IsForward)
                    {
                        textPosition = this.RichTextBoxAdv.Selection.End;
                    }
                    textPosition.Paragraph.AssociatedCell.CellFormat.Borders = borders;
                    if(textPosition.Paragraph.AssociatedCell.CellFormat.Shading != null)
                    {
                        shading.ForegroundColor = textPosition.Paragraph.AssociatedCell.CellFormat.Shading.ForegroundColor;
                        shading.Texture = textPosition.Paragraph.AssociatedCell.CellFormat.Shading.Texture;
                    }

                    textPosition.Paragraph.AssociatedCell.CellFormat.Shading = shading;
                }
                else
                {
                    // Table target. The existing table shading only provides the foreground and
                    // texture. Borders and shading are handed to the selection together with
                    // !CustomBorder, which is true for the None, Box and All presets, and the
                    // IsShadingModified and flags values.
                    TableAdv table = this.RichTextBoxAdv.Selection.TableFormat.Table;
                    if(table.TableFormat.Shading != null)
                    {
                        shading.ForegroundColor = table.TableFormat.Shading.ForegroundColor;
                        shading.Texture = table.TableFormat.Shading.Texture;
                    }
                    this.RichTextBoxAdv.Selection.OnTableBordersAndShading(borders, shading, !CustomBorder, IsShadingModified, BorderResetFlags);
                }
            }
            Hide();
        }

        /// <summary>
        /// Closes the dialog without writing anything. Changes made to the dialog state stay in its
        /// properties.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Raises PropertyChanged first, so every write reaches bindings, and then runs side
        /// effects unless a cascade is already in progress. Each cascade sets skipUpdating, assigns
        /// properties through their setters so bindings refresh, and clears the flag at the end.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            if (skipUpdating)
                return;
            switch (propertyName)
            {
                case "ShadingFill":
                    {
                        // Marks the fill as a user edit. CloneShading clears this again after it
                        // loads a stored fill.
                        this.IsShadingModified = true;
                        break;
                    }
                case "AllBorder":
                    {
                        skipUpdating = true;
                        // A preset drawn with the "None" style would show nothing, so it switches
                        // to index 1 ("Single") in black. Any other chosen style is kept.
                        if (this.LineStyleCollection[this.LineStyle] == "None")
                        {
                            this.LineStyle = 1;
                            this.BorderColor = Colors.Black;
                        }
                        // The diagonal ticks are cleared as well. Each of these setter calls marks
                        // its bit in flags, so after this cascade all eight bits are set.
                        AllBorder = true;
                        BoxBorder = false;
                        CustomBorder = false;
                        NoBorder = false;
                        TopBorder = true;
                        BottomBorder = true;
                        LeftBorder = true;
                        RightBorder = true;
                        HorizontalBorder = true;
                        VerticalBorder = true;
                        DiagonalDownBorder = false;
                        DiagonalUpBorder = false;
                        skipUpdating = false;
                        break;
                    }
                // The clearing writes set all eight flag bits too. Apply then sends None borders
                // for the six straight sides.
                case "NoBorder":
                    {
                        skipUpdating = true;
                        AllBorder = false;
                        BoxBorder = false;
                        CustomBorder = false;
                        NoBorder = true;
                        TopBorder = false;
                        BottomBorder = false;
                        LeftBorder = false;
                        RightBorder = false;
                        HorizontalBorder = false;
                        VerticalBorder = false;
                        DiagonalDownBorder = false;
                        DiagonalUpBorder = false;
                        skipUpdating = false;
                        break;
                    }
                // Same as the AllBorder preset except that the inner horizontal and vertical lines
                // are cleared, leaving only the outer box.
                case "BoxBorder":
                    {
                        skipUpdating = true;
                        if (this.LineStyleCollection[this.LineStyle] == "None")
                        {
                            this.LineStyle = 1;
                            this.BorderColor = Colors.Black;
                        }
                        AllBorder = false;
                        BoxBorder = true;
                        CustomBorder = false;
                        NoBorder = false;
                        TopBorder = true;
                        BottomBorder = true;
                        LeftBorder = true;
                        RightBorder = true;
                        HorizontalBorder = false;
                        VerticalBorder = false;
                        DiagonalDownBorder = false;
                        DiagonalUpBorder = false;
                        skipUpdating = false;
                        break;
                    }
                // Switching to Custom only clears the other presets. The side ticks chosen so far
                // are kept.
                case "CustomBorder":
                    {
                        skipUpdating = true;
                        AllBorder = false;
                        BoxBorder = false;
                        CustomBorder = true;
                        NoBorder = false;
                        skipUpdating = false;
                        break;
                    }
                // Outside a cascade, a direct change to any side makes the selection custom, which
                // in turn clears All, Box and None through the "CustomBorder" case.
                case "TopBorder":
                case "BottomBorder":
                case "LeftBorder":
                case "RightBorder":
                case "HorizontalBorder":
                case "VerticalBorder":
                case "DiagonalDownBorder":
                case "DiagonalUpBorder":
                    {
                        CustomBorder = true;
                        break;
                    }
                case "ApplyTo":
                    {
                        // A single cell has no inner lines, so the horizontal and vertical options
                        // are collapsed when ApplyTo is 0 (Cell) and shown for the table. Before
                        // the template is applied these parts are null and the step is skipped.
                        System.Windows.Controls.Border horizontalBorderOption = GetTemplateChild("Part_HorizontalBorderOption") as System.Windows.Controls.Border;
                        if (horizontalBorderOption != null)
                        {
                            horizontalBorderOption.Visibility = ApplyTo == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                        }
                        System.Windows.Controls.Border verticalBorderOption = GetTemplateChild("Part_VerticalBorderOption") as System.Windows.Controls.Border;
                        if (verticalBorderOption != null)
                        {
                            verticalBorderOption.Visibility = ApplyTo == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                        }
                        if (this.RichTextBoxAdv != null)
                        {
                            if (ApplyTo == 0)
                            {
                                // Reloads the dialog from the target that the new ApplyTo value
                                // names: the cell selected in the table properties dialog, or the
                                // cell at the selection's Start, or End when the selection is not
                                // forward.
                                if (IsOpenedOnTableProperties)
                                {
                                    CloneCellFormat(this.RichTextBoxAdv.TableDialog.SelectedCell.CellFormat);

                                }
                                else
                                {
                                    TextPosition textPosition = this.RichTextBoxAdv.Selection.Start;
                                    if (!this.RichTextBoxAdv.Selection.IsForward)
                                    {
                                        textPosition = this.RichTextBoxAdv.Selection.End;
                                    }
                                    CloneCellFormat(textPosition.Paragraph.AssociatedCell.CellFormat);
                                }
                            }
                            else
                            {
                                // For the table, the state is loaded only when the selection lies
                                // in a table. Otherwise the current dialog state is kept.
                                if (this.RichTextBoxAdv.Selection != null)
                                {
                                    if (this.RichTextBoxAdv.Selection.TableFormat.Table != null)
                                    {
                                        CloneTableFormat(this.RichTextBoxAdv.Selection.TableFormat.Table.TableFormat);
                                    }
                                }
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Loads the table's borders, line style, colour and shading into the dialog. Nothing is
        /// loaded, not even the shading, when the table has no Borders object.
        /// </summary>
        private void CloneTableFormat(TableFormat tableFormat)
        {
            if (tableFormat != null)
            {
                if (tableFormat.Borders != null)
                {
                    CloneBorders(tableFormat.Borders);                    
                    // This runs after CloneBorders, so it replaces any "Single" and black that a
                    // preset cascade set there. The style and colour are taken from the top
                    // border, and a table without one falls back to Single in black.
                    if (tableFormat.Borders == null || tableFormat.Borders.Top == null)
                    {
                        this.LineStyle = 1;
                        this.BorderColor = Colors.Black;
                    }
                    else
                    {
                        // Converts the enum to its LineStyleCollection index. For example,
                        // LineStyle.Double gives 7, and LineStyleCollection[7] is "Double".
                        this.LineStyle = GetLineStyle(tableFormat.Borders.Top.LineStyle);
                        this.BorderColor = tableFormat.Borders.Top.Color;
                    }                   
                    CloneShading(tableFormat.Shading);
                }
            }
        }

        /// <summary>
        /// Loads a cell's borders and shading. Unlike CloneTableFormat, it leaves LineStyle and
        /// BorderColor unchanged and loads the shading even when Borders is null.
        /// </summary>
        private void CloneCellFormat(CellFormat cellFormat)
        {
            if (cellFormat != null)
            {                
                CloneBorders(cellFormat.Borders);
                CloneShading(cellFormat.Shading);
            }
        }

        /// <summary>
        /// Turns a stored Borders object into the eight side ticks and one preset. The fields are
        /// cleared first and then set for each side that has a local Border whose style is not None
        /// or that is marked HasNoneStyle. An explicit None marker therefore counts as present,
        /// which lets the checks below recognise NoBorder.
        /// </summary>
        private void CloneBorders(Borders borders)
        {
            if (borders != null)
            {
                topBorder = bottomBorder = leftBorder = rightBorder = horizontalBorder = verticalBorder = diagonalDownBorder = diagonalUpBorder = false;

                // ReadLocalValue reports only a value set on this Borders object itself, so a side
                // without its own Border stays unticked.
                if (borders.ReadLocalValue(Borders.TopProperty) is Border)
                {
                    if (borders.Top.HasNoneStyle || borders.Top.LineStyle != SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.None)
                    {
                        topBorder = true;
                    }
                }
                if (borders.ReadLocalValue(Borders.BottomProperty) is Border)
                {
                    if (borders.Bottom.HasNoneStyle || borders.Bottom.LineStyle != SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.None)
                    {
                        bottomBorder = true;
                    }
                }
                if (borders.ReadLocalValue(Borders.LeftProperty) is Border)
                {
                    if (borders.Left.HasNoneStyle || borders.Left.LineStyle != SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.None)
                    {
                        leftBorder = true;
                    }
                }
                if (borders.ReadLocalValue(Borders.RightProperty) is Border)
                {
                    if (borders.Right.HasNoneStyle || borders.Right.LineStyle != SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.None)
                    {
                        rightBorder = true;
                    }
                }
                if (borders.ReadLocalValue(Borders.HorizontalProperty) is Border)
                {
                    if (borders.Horizontal.HasNoneStyle || borders.Horizontal.LineStyle != SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.None)
                    {
                        horizontalBorder = true;
                    }
                }
                if (borders.ReadLocalValue(Borders.VerticalProperty) is Border)
                {
                    if (borders.Vertical.HasNoneStyle || borders.Vertical.LineStyle != SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.None)
                    {
                        verticalBorder = true;
                    }
                }
                if (borders.ReadLocalValue(Borders.DiagonalDownProperty) is Border)
                {
                    if (borders.DiagonalDown.HasNoneStyle || borders.DiagonalDown.LineStyle != SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.None)
                    {
                        diagonalDownBorder = true;
                    }
                }
                if (borders.ReadLocalValue(Borders.DiagonalUpProperty) is Border)
                {
                    if (borders.DiagonalUp.HasNoneStyle || borders.DiagonalUp.LineStyle != SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.None)
                    {
                        diagonalUpBorder = true;
                    }
                }

                // Table rules. Four outer sides plus both inner lines with no diagonal give All,
                // four outer sides otherwise give Box, and fewer give Custom. If every straight
                // side is an explicit None marker, NoBorder is chosen and the method returns.
                if (borders.OwnerBase is TableFormat)
                {
                    if (TopBorder && BottomBorder && LeftBorder && RightBorder)
                    {
                        if (TopBorder && BottomBorder && LeftBorder && RightBorder && HorizontalBorder && VerticalBorder && !DiagonalUpBorder && !DiagonalDownBorder)
                        {
                            if (borders.Top.HasNoneStyle && borders.Bottom.HasNoneStyle && borders.Left.HasNoneStyle && borders.Right.HasNoneStyle && borders.Horizontal.HasNoneStyle && borders.Vertical.HasNoneStyle)
                            {
                                // The preset setters cascade through their setters, so this call
                                // also assigns all eight sides and sets every flag bit.
                                NoBorder = true;
                                return;
                            }
                            AllBorder = true;                                
                        }
                        else 
                        {
                            if (TopBorder && BottomBorder && LeftBorder && RightBorder)
                            {
                                if (borders.Top.HasNoneStyle && borders.Bottom.HasNoneStyle && borders.Left.HasNoneStyle && borders.Right.HasNoneStyle && borders.Horizontal.HasNoneStyle && borders.Vertical.HasNoneStyle)
                                {
                                    NoBorder = true;
                                    return;
                                }
                                // The Box cascade clears the inner and diagonal ticks read above.
                                // For example, a table with four outer sides and a diagonal loads
                                // as Box with the diagonal unticked.
                                BoxBorder = true;                                
                            }
                            else
                            {
                                CustomBorder = true;                                
                            }
                        }
                    }
                    else
                    {
                        CustomBorder = true;                        
                    }
                }
                else
                {
                    // For a cell, Box is chosen only when the four outer sides are set and neither
                    // diagonal is. Any other combination is Custom, which keeps the diagonals.
                    if (TopBorder && BottomBorder && LeftBorder && RightBorder && !DiagonalDownBorder && !DiagonalUpBorder)
                    {
                        // This always assigns true, because the enclosing condition already
                        // requires all four outer sides. The assignment runs the Box cascade.
                        BoxBorder = TopBorder && BottomBorder && LeftBorder && RightBorder;
                    }
                    else
                    {
                        CustomBorder = true;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the background colour and then clears IsShadingModified. The clearing must come
        /// after the ShadingFill write, because that write sets the flag. With a null shading, the
        /// previous fill is kept.
        /// </summary>
        private void CloneShading(Shading shading)
        {
            if (shading != null)
            {
                this.ShadingFill = shading.BackgroundColor;
            }
            this.IsShadingModified = false;
        }

        /// <summary>
        /// Builds a new Border from the current colour, style index and width on each call, so
        /// every side gets its own instance.
        /// </summary>
        private Border GetBorder()
        {
            Border border = new Border();
            border.Color = this.BorderColor;
            border.LineStyle = GetLineStyle(this.LineStyleCollection[this.LineStyle]);
            border.LineWidth = this.LineWidth;
            return border;
        }

        /// <summary>
        /// Maps a LineStyleCollection entry to the enum. The case labels must match the list
        /// entries character for character, the DashDotStroked entry included. Any unmatched
        /// string, "None" among them, maps to LineStyle.None.
        /// </summary>
        private LineStyle GetLineStyle(string lineStyle)
        {
            switch (lineStyle)
            {
                case "Single":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Single;
                case "Dot":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Dot;
                case "DashSmallGap":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.DashSmallGap;
                case "DashLargeGap":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.DashLargeGap;
                case "DashDot":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.DashDot;
                case "DashDotDot":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.DashDotDot;
                case "Double":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Double;
                case "Triple":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Triple;
                case "ThinThickSmallGap":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThinThickSmallGap;
                case "ThickThinSmallGap":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThickThinSmallGap;
                case "ThinThickThinSmallGap":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThinThickThinSmallGap;
                case "ThinThickMediumGap":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThinThickMediumGap;
                case "ThickThinMediumGap":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThickThinMediumGap;
                case "ThinThickThinMediumGap":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThinThickThinMediumGap;
                case "ThinThickLargeGap":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThinThickLargeGap;
                case "ThickThinLargeGap":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThickThinLargeGap;
                case "ThinThickThinLargeGap":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThinThickThinLargeGap;
                case "SingleWavy":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.SingleWavy;
                case "DoubleWavy":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.DoubleWavy;
                case "DashDotStroked ":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.DashDotStroked;
                case "Emboss3D":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Emboss3D;
                case "Engrave3D":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Engrave3D;
                case "Outset":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Outset;
                case "Inset":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Inset;
                case "Thick":
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Thick;
                default:
                    return SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.None;
            }
        }

        /// <summary>
        /// Inverse of the string mapping. It returns the LineStyleCollection index for each enum
        /// value, and 0 ("None") for None or any value not listed.
        /// </summary>
        private int GetLineStyle(LineStyle lineStyle)
        {
            switch (lineStyle)
            {
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Single:
                    return 1;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Dot:
                    return 2;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.DashSmallGap:
                    return 3;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.DashLargeGap:
                    return 4;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.DashDot:
                    return 5;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.DashDotDot:
                    return 6;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Double:
                    return 7;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Triple:
                    return 8;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThinThickSmallGap:
                    return 9;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThickThinSmallGap:
                    return 10;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThinThickThinSmallGap:
                    return 11;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThinThickMediumGap:
                    return 12;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThickThinMediumGap:
                    return 13;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThinThickThinMediumGap:
                    return 14;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThinThickLargeGap:
                    return 15;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThickThinLargeGap:
                    return 16;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.ThinThickThinLargeGap:
                    return 17;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.SingleWavy:
                    return 18;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.DoubleWavy:
                    return 19;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.DashDotStroked:
                    return 20;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Emboss3D:
                    return 21;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Engrave3D:
                    return 22;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Outset:
                    return 23;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Inset:
                    return 24;
                case SELREVEX.Win.Controls.RichTextBoxAdv.LineStyle.Thick:
                    return 25;
                default:
                    return 0;
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Sets the Table target each time the dialog is wired up, which loads the selected table
        /// through the ApplyTo case. When the editing context is a table, the table format is then
        /// loaded again.
        /// </summary>
        internal override void WireUpEventsAndBindings()
        {
            ApplyTo = 1;
            if (RichTextBoxAdv != null)
            {
                if (this.RichTextBoxAdv.Selection.EditingContext.Type == EditingContextType.Table)
                {
                    CloneTableFormat(this.RichTextBoxAdv.Selection.TableFormat.Table.TableFormat);
                }
            }
        }

        /// <summary>
        /// Resets table properties mode, so the next showing applies to the selection unless the
        /// flag is set again before then.
        /// </summary>
        internal override void UnwireEventsAndBindings()
        {
            this.IsOpenedOnTableProperties = false;
        }

        /// <summary>
        /// Detaches the Click handlers from the buttons currently found in the template, then runs
        /// the base cleanup.
        /// </summary>
        internal override void Dispose()
        {
            Button applyBordersAndShadingButton = GetTemplateChild("PART_ApplyBordersAndShadingButton") as Button;
            if (applyBordersAndShadingButton != null)
            {
                applyBordersAndShadingButton.Click -= ApplyBordersAndShadingButton_Click;
            }
            Button cancelButton = GetTemplateChild("PART_CancelButton") as Button;
            if (cancelButton != null)
            {
                cancelButton.Click -= CancelButton_Click;
            }
            base.Dispose();
        }

        #endregion
    }

    /// <summary>
    /// Value converter between a Color and a SolidColorBrush, used to bind Color properties to
    /// properties that expect a brush.
    /// </summary>
    public class ColorBrushConverter : IValueConverter
    {
        #region Constructor

        public ColorBrushConverter()
        {
            
        }

        #endregion


        /// <summary>
        /// A Color becomes a new solid brush. Any other input, null included, becomes a fully
        /// transparent brush (alpha 0).
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            if (value is Color)
            {
                return new SolidColorBrush((Color)value);
            }
            return new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
        }

        /// <summary>
        /// Returns the colour of a SolidColorBrush, and a fully transparent colour for any other
        /// input, so a binding always receives a Color.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            if (value is SolidColorBrush)
            {
                return ((value as SolidColorBrush).Color);
            }
            return Color.FromArgb(0, 0, 0, 0);
        }
    }
}
