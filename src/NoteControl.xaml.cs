using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace PdfReviewer
{
    /// <summary>
    /// Interaction logic for NoteControl.xaml
    /// </summary>
    public partial class NoteControl : UserControl
    {
        private Note m_note;

        public NoteControl()
        {
            InitializeComponent();
        }

        public Note Note
        {
            get { return m_note; }
            set
            {
                m_note = value;
                textBox.Text = m_note.Text;
            }
        }

        public string Text
        {
            get { return textBox.Text; }
        }

        // The anchor's Y as a fraction of the page's height
        public double AnchorPercentTop { get; set; }

        // Set by NotesPanel when it arranges the note
        public double ActualLeft { get; set; }
        public double ActualTop { get; set; }

        // Raised when an edit ends
        public event EventHandler TextChanged;

        public double GetDesiredTop(double height)
        {
            return this.AnchorPercentTop * height;
        }

        public void FocusMe()
        {
            textBox.Focus();
            textBox.CaretIndex = textBox.Text.Length;
        }

        private void textBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (textBox.Text != m_note.Text)
            {
                this.TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
