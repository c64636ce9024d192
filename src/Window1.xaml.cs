/*
 * Main window of the PDF reviewer. It loads a PDF into a DocumentContext (document, review notes,
 * page images, extracted text), shows each page as a PageView in a scrolling stack panel, turns
 * finished selections into notes, and saves the review embedded in a PDF. Loading runs
 * LoadPdfDocumentThreadMain under a ProgressDialog, which leaves its result in
 * m_loadedDocumentContext for the UI thread to assign once the dialog returns. Any review
 * modification marks the context dirty, rebuilds note layouts, re-sorts notes by anchor and
 * refreshes the pages. Opening, dropping a file and closing the window all go through
 * ExecuteAskToSaveCommand first, and stop if it reports cancel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.Win32;

namespace PdfReviewer
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// Subtracted from both stack panel widths before they are compared in
        /// pagesStackPanel_SizeChanged; widths below it are ignored there.
        /// </summary>
        const int s_viewportWidthFixedPortion = 280;
        /// <summary>
        /// Captured before any document loads, so titles become "file - base title" and message box
        /// captions keep the base title.
        /// </summary>
        string m_originalTitle;

        private DocumentContext m_documentContext;
        public Note SelectedNote { get; set; }

        private SelectionTool m_selectionTool;

        /// <summary>
        /// Hand-off slot: the loading task writes the new context here, and LoadPdfDocument reads
        /// it after the dialog closes.
        /// </summary>
        private DocumentContext m_loadedDocumentContext;

        public Window1()
        {
            InitializeComponent();

            m_originalTitle = this.Title;
            // Starting with an empty context means the setter and handlers always have a Review to
            // use. Document.FilePath stays null, which ExecuteSaveDocumentCommand treats as
            // "nothing to save".
            var documentContext = new DocumentContext();
            documentContext.Document = new Document();
            documentContext.Review = new Review();
            this.DocumentContext = documentContext;

            SetSelectionTool(new PdfReviewer.TextSelectionTool());
            pagesScrollViewer.Focus();
        }

        public DocumentContext DocumentContext
        {
            get { return m_documentContext; }
            set
            {
                // Unsubscribes from the previous review so its later changes no longer reach this
                // window.
                if (m_documentContext != null)
                {
                    m_documentContext.Review.Modified -= this.OnReviewModified;
                }
                m_documentContext = value;
                m_documentContext.Review.Modified += this.OnReviewModified;

                pagesScrollViewer.ScrollToHome();
                pagesStackPanel.Children.Clear();
                // One PageView per rendered page image, each sharing this context and the current
                // selection tool.
                for (int pageIndex = 0; pageIndex < this.DocumentContext.Document.PageImagePaths.Count; pageIndex++)
                {
                    string pageImagePath = this.DocumentContext.Document.PageImagePaths[pageIndex];
                    var pageView = new PageView()
                    {
                        PageIndex = pageIndex,
                        Margin = new Thickness(15),
                        ParentWindow = this,
                        DocumentContext = this.DocumentContext,
                        SelectionTool = m_selectionTool,
                    };
                    pagesStackPanel.Children.Add(pageView);
                }
                // RefreshPages rebuilds note layouts before each view redraws, so the new views
                // draw the notes of the new review.
                RefreshPages();
            }
        }

        private void SetSelectionTool(SelectionTool tool)
        {
            if (m_selectionTool != null)
            {
                m_selectionTool.SelectionFinished -= this.OnSelectionFinished;
            }
            m_selectionTool = tool;
            m_selectionTool.SelectionFinished += this.OnSelectionFinished;

            // In the constructor the page views are built while m_selectionTool is still null;
            // this refresh is what pushes the tool into every view.
            RefreshPages();
        }

        void OnReviewModified(object sender, EventArgs e)
        {
            this.DocumentContext.IsReviewDirty = true;

            // Layouts are rebuilt before sorting because CompareNotes looks each note up in
            // NoteSelectionLayouts.
            RecomputeNoteSelectionLayouts();
            this.DocumentContext.Review.Notes.Sort(this.CompareNotes);

            RefreshPages();
        }

        int CompareNotes(Note note1, Note note2)
        {
            var noteSelection1 = this.DocumentContext.NoteSelectionLayouts[note1];
            var noteSelection2 = this.DocumentContext.NoteSelectionLayouts[note2];
            // Notes end up ordered by where their selections are anchored in the document, as
            // defined by CompareAnchorTo.
            return noteSelection1.CompareAnchorTo(noteSelection2);
        }

        private void RefreshPages()
        {
            RecomputeNoteSelectionLayouts();

            foreach (UIElement child in pagesStackPanel.Children)
            {
                var pageView = (PageView)child;
                pageView.SelectionTool = m_selectionTool;
                pageView.Refresh();
            }
        }

        private void RecomputeNoteSelectionLayouts()
        {
            // Cleared and rebuilt from the current notes, so layouts of removed notes do not
            // linger.
            this.DocumentContext.NoteSelectionLayouts.Clear();
            foreach (Note note in this.DocumentContext.Review.Notes)
            {
                this.DocumentContext.NoteSelectionLayouts[note] = NoteSelectionLayout.Create(note.Selection, this.DocumentContext.Document);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool cancel;
            ExecuteAskToSaveCommand(out cancel);
            if (cancel)
            {
                // Cancelling the close keeps the window open whenever the user chose Cancel or the
                // save did not complete.
                e.Cancel = true;
            }
        }

        private void ExecuteAskToSaveCommand(out bool cancel)
        {
            this.Focus();

            if (this.DocumentContext.IsReviewDirty)
            {
                var result = MessageBox.Show(
                    this,
                    "Would you like to save changes to " + System.IO.Path.GetFileName(this.DocumentContext.Document.FilePath) + "?",
                    m_originalTitle,
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question,
                    MessageBoxResult.Yes);
                // Yes saves, Cancel aborts the caller's action, and No lets it go ahead with the
                // unsaved changes discarded.
                if (result == MessageBoxResult.Yes)
                {
                    ExecuteSaveDocumentCommand();
                    cancel = this.DocumentContext.IsReviewDirty; // the save was cancelled or failed
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    cancel = true;
                }
                else
                {
                    cancel = false;
                }
            }
            else
            {
                cancel = false;
            }
        }

        private void openButton_Click(object sender, RoutedEventArgs e)
        {
            ExecuteOpenDocumentCommand();
        }

        private void ExecuteOpenDocumentCommand()
        {
            bool cancel;
            // Unsaved changes are dealt with before the file dialog opens; cancelling there aborts
            // the open.
            ExecuteAskToSaveCommand(out cancel);
            if (cancel)
            {
                return;
            }

            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.DefaultExt = ".pdf";
            dialog.Filter = "PDF Documents (*.pdf)|*.pdf";

            if (dialog.ShowDialog() == true)
            {
                string filePath = dialog.FileName;
                // The file name is checked again because the dialog does not restrict what the
                // user types.
                string extension = Path.GetExtension(filePath).ToLowerInvariant();

                if (extension == ".pdf")
                {
                    LoadPdfDocument(filePath);
                }
                else
                {
                    MessageBox.Show("This file format is not supported.", m_originalTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void LoadPdfDocument(string pdfPath)
        {
            var progressDialog = new ProgressDialog();
            try
            {
                m_loadedDocumentContext = null;
                progressDialog.Text = "Loading PDF Document...\n\nThis may take a minute, but the next time you open this document, it will load instantly.";
                // The task receives the path and the dialog in one object array. The catches below
                // show that exceptions thrown by the task surface from
                // ShowDialogWithExceptionsEnabled.
                progressDialog.Task = this.LoadPdfDocumentThreadMain;
                progressDialog.TaskArgument = new object[] { pdfPath, progressDialog };
                progressDialog.Owner = this;
                progressDialog.ShowDialogWithExceptionsEnabled();
                // Reached only when loading did not throw; assigning the context rebuilds all page
                // views.
                this.DocumentContext = m_loadedDocumentContext;
                this.Title = Path.GetFileName(pdfPath) + " - " + m_originalTitle;
            }
            catch (VersionException)
            {
                // The progress dialog is closed before the error box appears. Exceptions other
                // than these two propagate to the caller.
                progressDialog.Close();
                MessageBox.Show(
                    "The specified file could not be loaded because it was created by a newer version of "
                        + m_originalTitle + ". Please upgrade to the latest version to open this file.",
                    m_originalTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
            catch (IOException)
            {
                progressDialog.Close();
                MessageBox.Show(
                    "The specified file could not be loaded. This could be because another program is using the file. Close all applications that are using this file and try again.",
                    m_originalTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        private void LoadPdfDocumentThreadMain(object arguments, ProgressDelegate progressDelegate)
        {
            // ---- first here is some boilerplate code to copy the arguments into local storage

            var argumentsArray = (object[])arguments;
            var pdfPath = (string)argumentsArray[0];
            var progressDialog = (ProgressDialog)argumentsArray[1];

            // The weights sum to 1: page rendering covers 0 to 0.7 and text extraction 0.7 to 1.
            // For example, 5 of 10 pages rendered reports 0.35, and extraction at 0.5 reports
            // 0.85.
            double imageLoadingProgressWeight = 0.7;
            double ocrProgressWeight = 0.3;

            // ---- now we perform the actual work
            
            var editor = new PdfEditor();
            editor.Load(pdfPath);

            string documentStoragePath;
            Review review;
            byte[] pdfFileHash;

            var info = editor.GetEmbeddedInfo();
            // No embedded info means a plain PDF: it is copied into storage, given an empty review
            // and hashed from the stored copy. Otherwise it is a file this window saved before.
            // Files from a newer format version are rejected. The stored original is reused when
            // its hash is known, or recreated from the embedded bytes, and the review comes from
            // the embedded info.
            if (info == null)
            {
                documentStoragePath = StorageManager.StorePdf(pdfPath);
                review = new Review();
                pdfFileHash = StorageManager.ComputeHash(documentStoragePath);
            }
            else
            {
                if (info.Version > PdfEmbeddedInfo.CurrentVersion)
                {
                    throw new VersionException();
                }
                var existingLocation = StorageManager.GetStoredPdfWithHash(info.OriginalFileHash);
                if (existingLocation == null)
                {
                    documentStoragePath = StorageManager.StorePdf(info.OriginalFileData);
                }
                else
                {
                    documentStoragePath = existingLocation;
                }
                pdfFileHash = info.OriginalFileHash;
                review = info.Review;
            }

            // Pages and text always come from the stored original, not from the opened file, so
            // annotations written by earlier saves are never rendered as page content.
            var editorForAnnotated = new PdfEditor();
            editorForAnnotated.Load(documentStoragePath);

            var pageImagePaths = StorageManager.GetPdfImageFiles(
                documentStoragePath, pagesLoaded =>
                {
                    // Scaled by the page count of the opened file, loaded into the first editor.
                    progressDelegate(imageLoadingProgressWeight * pagesLoaded / editor.PageCount);
                }).ToList();

            var ocrDocument = StorageManager.PerformTextExtraction(
                documentStoragePath,
                editorForAnnotated.GetPagesBounds(),
                delegate(double progress)
                    {
                        progressDelegate(imageLoadingProgressWeight + (progress * ocrProgressWeight));
                    });

            var documentContext = new DocumentContext();
            documentContext.Review = review;
            documentContext.Document = new Document();
            documentContext.Document.FilePath = pdfPath;
            documentContext.Document.StoredPdfPath = documentStoragePath;
            documentContext.Document.OriginalFileHash = pdfFileHash;
            documentContext.Document.PageImagePaths = pageImagePaths;
            // True only for files carrying embedded info flagged as annotated; such files are
            // later saved in place without a prompt.
            documentContext.Document.IsAnnotated = info != null && info.Annotated;
            documentContext.Document.OcrDocument = ocrDocument;

            m_loadedDocumentContext = documentContext;

            // Forces the final report to 100% regardless of rounding in the two phases.
            progressDelegate(1);
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            ExecuteSaveDocumentCommand();
        }

        private void ExecuteSaveDocumentCommand()
        {
            this.Focus();

            // A null FilePath means the empty context from the constructor.
            if (this.DocumentContext.Document.FilePath == null)
            {
                MessageBox.Show(
                    this,
                    "The document is empty and cannot be saved.",
                    m_originalTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK);
                return;
            }

            string extension = Path.GetExtension(this.DocumentContext.Document.FilePath).ToLowerInvariant();
            if (extension == ".pdf")
            {
                string path = null;
                // Annotated files are overwritten in place. Otherwise the user picks a target that
                // defaults to the same folder with a -Reviewed suffix, e.g. report.pdf becomes
                // report-Reviewed.pdf. Cancelling leaves path null, so nothing is saved and
                // IsReviewDirty stays true, which ExecuteAskToSaveCommand reads as a cancelled
                // save.
                if (this.DocumentContext.Document.IsAnnotated)
                {
                    path = this.DocumentContext.Document.FilePath;
                }
                else
                {
                    var dialog = new Microsoft.Win32.SaveFileDialog();
                    dialog.InitialDirectory = Path.GetDirectoryName(this.DocumentContext.Document.FilePath);
                    dialog.FileName = Path.GetFileNameWithoutExtension(this.DocumentContext.Document.FilePath) + "-Reviewed.pdf";
                    dialog.DefaultExt = ".pdf";
                    dialog.Filter = "PDF Documents (*.pdf)|*.pdf";
                    if (dialog.ShowDialog() == true)
                    {
                        path = dialog.FileName;
                    }
                }
                if(path != null)
                {
                    SaveToPdfDocument(path);
                }
            }
            else
            {
                MessageBox.Show("This file format is not supported.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        void SaveToPdfDocument(string path)
        {
            try
            {
                // The original bytes and hash are embedded so that a later load can recover the
                // unannotated PDF and the review from the saved file alone.
                var info = new PdfEmbeddedInfo();
                info.Version = PdfEmbeddedInfo.CurrentVersion;
                info.Annotated = true;
                info.OriginalFileHash = this.DocumentContext.Document.OriginalFileHash;
                info.Review = this.DocumentContext.Review;
                info.OriginalFileData = File.ReadAllBytes(this.DocumentContext.Document.StoredPdfPath);
                // The editor opens the stored original, so each save annotates an unmarked copy
                // rather than stacking on earlier annotations.
                var editor = new PdfEditor(this.DocumentContext.Document.StoredPdfPath);
                editor.Annotate(info, this.DocumentContext.Document);
                editor.Save(path);

                // State is updated only after Save returns. On IOException the path, annotated
                // flag and dirty flag are left unchanged.
                this.DocumentContext.Document.FilePath = path;
                this.DocumentContext.Document.IsAnnotated = true;
                this.DocumentContext.IsReviewDirty = false;
            }
            catch (IOException)
            {
                MessageBox.Show(
                    "The file could not be saved to the location specified. This could be because another program is using the file (such as Adobe Reader). Close all applications that are using this file and try again.",
                    m_originalTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        private void deleteNoteButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedNote == null)
                return;

            foreach (UIElement child in pagesStackPanel.Children)
            {
                if (this.SelectedNote != null)
                {
                    this.DocumentContext.Review.Notes.Remove(this.SelectedNote);
                    this.SelectedNote = null;
                    break;
                }
            }

            // Raising Modified runs OnReviewModified, which marks the review dirty, rebuilds
            // layouts and redraws the pages without the removed note.
            this.DocumentContext.Review.OnModified();
        }
        
        private void Window_OpenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            ExecuteOpenDocumentCommand();
        }

        private void Window_SaveCommand(object sender, ExecutedRoutedEventArgs e)
        {
            ExecuteSaveDocumentCommand();
        }

        private void pagesScrollViewer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Home and End are handled only when the scroll viewer itself has focus; every key is
            // passed to the selection tool either way.
            if (pagesScrollViewer.IsFocused)
            {
                if (e.Key == Key.Home && Keyboard.Modifiers == ModifierKeys.None)
                {
                    pagesScrollViewer.ScrollToHome();
                }
                else if (e.Key == Key.End && Keyboard.Modifiers == ModifierKeys.None)
                {
                    pagesScrollViewer.ScrollToEnd();
                }
            }

            m_selectionTool.OnKeyDown(e.Key);
        }

        private void pagesScrollViewer_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void pagesScrollViewer_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            m_selectionTool.OnKeyUp(e.Key);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {

        }
        
        private void textSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            SetSelectionTool(new PdfReviewer.TextSelectionTool());
            RefreshPages();
        }

        private void rectangleSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            SetSelectionTool(new PdfReviewer.RectangleSelectionTool());
            RefreshPages();
        }

        void CreateNote(Selection selection)
        {
            var note = new Note() {
                Text = "",
                Selection = selection,
            };

            // A selection for which no layout can be built is discarded without creating a note.
            var layout = NoteSelectionLayout.Create(note.Selection, this.DocumentContext.Document);
            if (layout != null)
            {
                this.DocumentContext.Review.Notes.Add(note);
                // The new note, with empty text, becomes the selected note. OnModified then marks
                // the review dirty, sorts the notes and refreshes the pages.
                this.SelectedNote = note;
                this.DocumentContext.Review.OnModified();
            }
        }

        void OnSelectionFinished(object sender, SelectionEventArgs e)
        {
            // Pages are refreshed before the note is created; CreateNote refreshes again through
            // OnModified when it adds a note.
            RefreshPages();
            CreateNote(e.Selection);
        }

        private void Window_PreviewDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                this.Activate();
                var files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                if (files.Length == 0)
                {
                    return;
                }
                else if (files.Length == 1)
                {
                    e.Handled = true;
                    // Deferring through the dispatcher lets the drop handler return before the
                    // save prompt and the modal loading dialog open.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            bool cancel;
                            ExecuteAskToSaveCommand(out cancel);
                            if (!cancel)
                            {
                                this.LoadPdfDocument(files[0]);
                            }
                        }));
                    return;
                }
                // Reached only when more than one file was dropped.
                MessageBox.Show(
                    "You may drag and drop only one file into this application at a time.",
                    m_originalTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation,
                    MessageBoxResult.OK);
            }
        }

        private void zoomToWidthButton_Click(object sender, RoutedEventArgs e)
        {
            // Fit-to-width: a NaN width lets the panel stretch to the viewport, so horizontal
            // scrolling is disabled. Unchecking freezes the current rendered width, with a minimum
            // of 20.
            if (zoomToWidthButton.IsChecked == true)
            {
                pagesStackPanel.Width = double.NaN;
                pagesStackPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                pagesScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
            else
            {
                this.pagesStackPanel.Width = Math.Max(20, this.pagesStackPanel.ActualWidth);
                this.pagesStackPanel.HorizontalAlignment = HorizontalAlignment.Center;
                pagesScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            }
        }

        private void zoomInButton_Click(object sender, RoutedEventArgs e)
        {
            var currentWidth = this.pagesStackPanel.ActualWidth;
            var amount = 1.1;
            // Each click scales the rendered width by 1.1, e.g. 800 becomes 880, with a floor of
            // 20. Leaving fit-to-width also unchecks its button.
            var newWidth = currentWidth * amount;
            newWidth = Math.Max(20, newWidth);
            this.pagesStackPanel.Width = newWidth;
            this.pagesStackPanel.HorizontalAlignment = HorizontalAlignment.Center;
            pagesScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            zoomToWidthButton.IsChecked = false;
        }

        private void zoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            var currentWidth = this.pagesStackPanel.ActualWidth;
            var amount = 1.1;
            // The inverse of zoom in: 800 becomes about 727.3, never below 20.
            var newWidth = currentWidth / amount;
            newWidth = Math.Max(20, newWidth);
            this.pagesStackPanel.Width = newWidth;
            this.pagesStackPanel.HorizontalAlignment = HorizontalAlignment.Center;
            pagesScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            zoomToWidthButton.IsChecked = false;
        }

        private void pagesScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void pagesStackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                // Zero heights are skipped so the height ratio below never divides by zero.
                if (e.PreviousSize.Height == 0 || e.NewSize.Height == 0)
                {
                    return;
                }
                if (e.PreviousSize.Width < s_viewportWidthFixedPortion || e.NewSize.Width < s_viewportWidthFixedPortion)
                {
                    return;
                }
                // Only the width beyond the fixed portion is scaled: going from 1280 to 1380 gives
                // (1380 - 280) / (1280 - 280) = 1.1.
                var widthScale = (e.NewSize.Width - s_viewportWidthFixedPortion) / (e.PreviousSize.Width - s_viewportWidthFixedPortion);
                var heightScale = e.NewSize.Height / e.PreviousSize.Height;
            }
        }

        /// <summary>
        /// Re-entrancy guard: ScrollToVerticalOffset raises ScrollChanged again, and that nested
        /// event must not be re-anchored.
        /// </summary>
        bool m_updatedScrollingOffset;

        private void pagesScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (m_updatedScrollingOffset)
                return;
            if (double.IsNaN(e.VerticalOffset) || double.IsNaN(e.ViewportHeight))
                return;
            if (e.ViewportWidth == 0 || e.ViewportHeight == 0)
                return;
            // Skips the first layout, where the whole viewport or extent has just appeared from
            // zero, and pure scrolls with no size change.
            if (e.ViewportHeight == e.ViewportHeightChange)
                return;
            if (e.ExtentHeight == e.ExtentHeightChange)
                return;
            if (e.ViewportHeightChange == 0 && e.ExtentHeightChange == 0)
                return;
            // Skips events whose extent no longer matches the scroll viewer's current extent.
            if (e.ExtentHeight != pagesScrollViewer.ExtentHeight)
                return;

            // Keeps the content at the viewport centre at the same relative position. For example,
            // previous extent 2000, viewport 500 and offset 750 give anchor (750 + 250) / 2000 =
            // 0.5. A new extent of 2200 then gives offset 2200 * 0.5 - 250 = 850.
            var previousViewportHeight = e.ViewportHeight - e.ViewportHeightChange;
            var previousExtentHeight = e.ExtentHeight - e.ExtentHeightChange;

            //
            // vertical scroll bar
            //

            var anchorPoint = (pagesScrollViewer.VerticalOffset + (previousViewportHeight / 2)) / previousExtentHeight;
            var newScrollOffset = (e.ExtentHeight * anchorPoint) - (e.ViewportHeight / 2);

            try
            {
                m_updatedScrollingOffset = true;
                pagesScrollViewer.ScrollToVerticalOffset(newScrollOffset);
            }
            finally
            {
                // The flag is reset in finally so that an exception cannot leave re-anchoring
                // switched off.
                m_updatedScrollingOffset = false;
            }
        }
    }


}
