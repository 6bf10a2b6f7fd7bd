using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// Event data for SfRichTextBoxAdv.DocumentChanged.
    /// </summary>
    public class DocumentChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Event data for SfRichTextBoxAdv.SelectionChanged.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The rich text editor control: a document, its selection, the view that shows it, the table
    /// dialogs and the commands, loading, saving and printing of the document.
    /// </summary>
    public class SfRichTextBoxAdv : Control
    {
        #region Fields
        private DocumentAdv document;
        private readonly SelectionAdv selection;
        private readonly LayoutViewer viewer;
        private readonly HtmlImportExportSettings htmlImportExportSettings = new HtmlImportExportSettings();
        private TableDialog tableDialog;
        private TableOptionsDialog tableOptionsDialog;
        private CellOptionsDialog cellOptionsDialog;
        private BordersAndShadingDialog bordersAndShadingDialog;
        private InsertTableDialog insertTableDialog;
        private DialogWindow dialogWindow;
        private PageFitType pageFitType;
        #endregion

        #region Commands
        /// <summary>
        /// Inserts an empty table at the selection. The parameter is int[] { rows, columns }.
        /// </summary>
        public static readonly RoutedCommand InsertTableCommand = new RoutedCommand("InsertTable", typeof(SfRichTextBoxAdv));

        /// <summary>
        /// Opens the table properties dialog when the selection is in a table.
        /// </summary>
        public static readonly RoutedCommand ShowTableDialogCommand = new RoutedCommand("ShowTableDialog", typeof(SfRichTextBoxAdv));

        /// <summary>
        /// Opens the dialog that asks for the columns and rows of a table to insert.
        /// </summary>
        public static readonly RoutedCommand ShowInsertTableDialogCommand = new RoutedCommand("ShowInsertTableDialog", typeof(SfRichTextBoxAdv));

        /// <summary>
        /// Declared for the encrypt-document dialog; no handler is registered for it.
        /// </summary>
        public static readonly RoutedCommand ShowEncryptDocumentDialogCommand = new RoutedCommand("ShowEncryptDocumentDialog", typeof(SfRichTextBoxAdv));
        #endregion

        #region Dependency properties
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(SfRichTextBoxAdv), new PropertyMetadata(false));

        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register("ZoomFactor", typeof(double), typeof(SfRichTextBoxAdv), new PropertyMetadata(100d, OnViewPropertyChanged));

        public static readonly DependencyProperty LayoutTypeProperty = DependencyProperty.Register("LayoutType", typeof(LayoutType), typeof(SfRichTextBoxAdv), new PropertyMetadata(LayoutType.Pages, OnViewPropertyChanged));

        private static void OnViewPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SfRichTextBoxAdv)d).viewer.UpdateView();
        }
        #endregion

        #region Constructors
        static SfRichTextBoxAdv()
        {
            CommandManager.RegisterClassCommandBinding(typeof(SfRichTextBoxAdv), new CommandBinding(InsertTableCommand, OnInsertTableExecuted, OnCanEdit));
            CommandManager.RegisterClassCommandBinding(typeof(SfRichTextBoxAdv), new CommandBinding(ShowTableDialogCommand, OnShowTableDialogExecuted, OnCanShowTableDialog));
            CommandManager.RegisterClassCommandBinding(typeof(SfRichTextBoxAdv), new CommandBinding(ShowInsertTableDialogCommand, OnShowInsertTableDialogExecuted, OnCanEdit));
        }

        /// <summary>
        /// A new control holds a document of one empty paragraph with the caret at its start.
        /// </summary>
        public SfRichTextBoxAdv()
        {
            this.selection = new SelectionAdv(this);
            this.viewer = new LayoutViewer(this);
            this.AddVisualChild(this.viewer);
            this.SetDocument(new DocumentAdv());
        }
        #endregion

        #region Visual tree
        protected override int VisualChildrenCount { get { return 1; } }

        protected override Visual GetVisualChild(int index)
        {
            return this.viewer;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            this.viewer.Measure(constraint);
            return this.viewer.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            this.viewer.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
        #endregion

        #region Events
        public delegate void DocumentChangedEventHandler(object sender, DocumentChangedEventArgs args);

        public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs args);

        public event DocumentChangedEventHandler DocumentChanged;

        public event SelectionChangedEventHandler SelectionChanged;
        #endregion

        #region Properties
        public SelectionAdv Selection { get { return this.selection; } }

        internal DocumentAdv Document { get { return this.document; } }

        /// <summary>
        /// The view that shows the document; its Background is the area around the page.
        /// </summary>
        public LayoutViewer Viewer { get { return this.viewer; } }

        public HtmlImportExportSettings HtmlImportExportSettings { get { return this.htmlImportExportSettings; } }

        /// <summary>
        /// The name of the opened document, without its folder and extension.
        /// </summary>
        public string DocumentTitle { get; set; }

        public bool IsReadOnly
        {
            get { return (bool)this.GetValue(IsReadOnlyProperty); }
            set { this.SetValue(IsReadOnlyProperty, value); }
        }

        public double ZoomFactor
        {
            get { return (double)this.GetValue(ZoomFactorProperty); }
            set { this.SetValue(ZoomFactorProperty, value); }
        }

        public LayoutType LayoutType
        {
            get { return (LayoutType)this.GetValue(LayoutTypeProperty); }
            set { this.SetValue(LayoutTypeProperty, value); }
        }

        /// <summary>
        /// Setting a fit type sets ZoomFactor to fit the page to the view, and keeps it fitted
        /// while the view's size changes.
        /// </summary>
        public PageFitType PageFitType
        {
            get { return this.pageFitType; }
            set
            {
                this.pageFitType = value;
                this.viewer.FitPage();
            }
        }

        internal bool IsReadOnlyMode { get { return this.IsReadOnly; } }

        internal bool IsDocumentLoaded { get { return this.document != null; } }

        /// <summary>
        /// Nothing is pasted into this control, so this stays false.
        /// </summary>
        internal bool IsPastingContent { get { return false; } }

        /// <summary>
        /// While false, document changes are not shown until layout is enabled and run again.
        /// </summary>
        internal bool IsLayoutEnabled { get; set; } = true;

        /// <summary>
        /// The window the editor's own dialogs are shown in, created on first use.
        /// </summary>
        internal DialogWindow DialogWindow
        {
            get { return this.dialogWindow ?? (this.dialogWindow = new DialogWindow(this)); }
        }

        internal TableDialog TableDialog
        {
            get { return this.tableDialog ?? (this.tableDialog = new TableDialog(this)); }
        }

        internal InsertTableDialog InsertTableDialog
        {
            get { return this.insertTableDialog ?? (this.insertTableDialog = new InsertTableDialog(this)); }
        }

        internal TableOptionsDialog TableOptionsDialog
        {
            get { return this.tableOptionsDialog ?? (this.tableOptionsDialog = new TableOptionsDialog(this)); }
        }

        internal CellOptionsDialog CellOptionsDialog
        {
            get { return this.cellOptionsDialog ?? (this.cellOptionsDialog = new CellOptionsDialog(this)); }
        }

        internal BordersAndShadingDialog BordersAndShadingDialog
        {
            get { return this.bordersAndShadingDialog ?? (this.bordersAndShadingDialog = new BordersAndShadingDialog(this)); }
        }
        #endregion

        #region Document and selection changes
        private void SetDocument(DocumentAdv newDocument)
        {
            if (this.document != null)
                this.document.Owner = null;
            this.document = newDocument;
            this.document.Owner = this;
            this.OnDocumentChanged();
            this.selection.Reset();
        }

        /// <summary>
        /// Redraws the view and raises DocumentChanged, unless layout is turned off.
        /// </summary>
        internal void OnDocumentChanged()
        {
            if (!this.IsLayoutEnabled)
                return;
            this.viewer.UpdateView();
            if (this.DocumentChanged != null)
                this.DocumentChanged(this, new DocumentChangedEventArgs());
        }

        internal void OnSelectionChanged()
        {
            this.viewer.UpdateSelection();
            if (this.SelectionChanged != null)
                this.SelectionChanged(this, new SelectionChangedEventArgs());
        }
        #endregion

        #region Command handlers
        private static void OnCanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !((SfRichTextBoxAdv)sender).IsReadOnly;
        }

        private static void OnInsertTableExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            int[] size = e.Parameter as int[];
            if (size != null && size.Length == 2)
                ((SfRichTextBoxAdv)sender).selection.InsertTable(size[0], size[1]);
        }

        private static void OnCanShowTableDialog(object sender, CanExecuteRoutedEventArgs e)
        {
            SfRichTextBoxAdv richTextBoxAdv = (SfRichTextBoxAdv)sender;
            e.CanExecute = !richTextBoxAdv.IsReadOnly && richTextBoxAdv.selection.EditingContext.Type == EditingContextType.Table;
        }

        private static void OnShowTableDialogExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SfRichTextBoxAdv richTextBoxAdv = (SfRichTextBoxAdv)sender;
            if (richTextBoxAdv.selection.EditingContext.Type == EditingContextType.Table)
                richTextBoxAdv.DialogWindow.ShowDialogWindow(richTextBoxAdv.TableDialog, SfRichTextBoxAdvResourceWrapper.TableDialogTitle);
        }

        private static void OnShowInsertTableDialogExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SfRichTextBoxAdv richTextBoxAdv = (SfRichTextBoxAdv)sender;
            richTextBoxAdv.DialogWindow.ShowDialogWindow(richTextBoxAdv.InsertTableDialog, SfRichTextBoxAdvResourceWrapper.InsertTableDialogTitle);
        }
        #endregion

        #region Load, save and print
        /// <summary>
        /// Reads a document of the given format. A cancelled load returns false and keeps the
        /// current document; a file that cannot be read throws, and the current document stays.
        /// </summary>
        public async Task<bool> LoadAsync(Stream stream, FormatType formatType, CancellationToken cancellationToken)
        {
            MemoryStream buffer = new MemoryStream();
            try
            {
                await stream.CopyToAsync(buffer, 81920, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            buffer.Position = 0;
            DocumentAdv loaded = DocumentFormats.Load(buffer, formatType, this.htmlImportExportSettings);
            if (cancellationToken.IsCancellationRequested)
                return false;
            this.SetDocument(loaded);
            return true;
        }

        /// <summary>
        /// Writes the document in the given format; the stream is left open. A format that cannot
        /// be written throws before anything is written.
        /// </summary>
        public async Task SaveAsync(Stream stream, FormatType formatType)
        {
            byte[] content = DocumentFormats.Save(this.document, formatType, this.htmlImportExportSettings);
            await stream.WriteAsync(content, 0, content.Length);
            await stream.FlushAsync();
        }

        /// <summary>
        /// Prints the document through the print dialog, on pages of the section's size.
        /// </summary>
        public void PrintDocument()
        {
            PrintDialog printDialog = new PrintDialog();
            if (printDialog.ShowDialog() == true)
            {
                FlowDocument flowDocument = FlowDocumentBuilder.Build(this.document, true);
                printDialog.PrintDocument(((IDocumentPaginatorSource)flowDocument).DocumentPaginator, string.IsNullOrEmpty(this.DocumentTitle) ? "Document" : this.DocumentTitle);
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Closes the dialogs and their windows and drops the event handlers.
        /// </summary>
        public void Dispose()
        {
            if (this.tableDialog != null)
                this.tableDialog.Dispose();
            if (this.tableOptionsDialog != null)
                this.tableOptionsDialog.Dispose();
            if (this.cellOptionsDialog != null)
                this.cellOptionsDialog.Dispose();
            if (this.bordersAndShadingDialog != null)
                this.bordersAndShadingDialog.Dispose();
            if (this.insertTableDialog != null)
                this.insertTableDialog.Dispose();
            this.tableDialog = null;
            this.tableOptionsDialog = null;
            this.cellOptionsDialog = null;
            this.bordersAndShadingDialog = null;
            this.insertTableDialog = null;
            if (this.dialogWindow != null)
                this.dialogWindow.CloseWindow();
            this.dialogWindow = null;
            this.htmlImportExportSettings.Dispose();
            this.DocumentChanged = null;
            this.SelectionChanged = null;
        }
        #endregion
    }
}
