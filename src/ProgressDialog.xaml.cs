/*
 * Runs a task on its own thread behind a modal window that shows the task's reported progress as a
 * bar and a percentage. Loading the window starts the task; when it ends, any exception is stored,
 * closing is allowed and the window closes on the UI thread. Earlier close attempts are cancelled
 * with a beep, and the caller gets the stored exception rethrown after the dialog returns.
 */
namespace PdfReviewer
{
	/// <summary>
	/// Interaction logic for ProgressDialog.xaml
	/// </summary>
	public partial class ProgressDialog : System.Windows.Window
	{
		public ProgressDialog()
		{
			this.InitializeComponent();
		}

		public ProgressNotifyingTask Task { get; set; }
		public object TaskArgument { get; set; }

		public string Text
		{
			set { this.progressTextBlock.Text = value; }
			get { return this.progressTextBlock.Text; }
		}

		/// <summary>
		/// Called from the worker thread, so the bar update is marshalled to the UI thread.
		/// </summary>
		void TaskProgressUpdated(double portionCompleted)
		{
			this.Dispatcher.Invoke(new System.Action(
				delegate
				{
					this.progressBar.Value = portionCompleted;
				}));
		}

		private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// Thread must not be a background thread -- if all such threads end, process appears to be killed
			this.m_exception = null;
			this.m_canClose = false;
			System.Threading.Thread thread = new System.Threading.Thread(this.ExecuteTaskThreadMain);
			thread.Start();
		}

		private void ExecuteTaskThreadMain()
		{
			try
			{
				this.Task(this.TaskArgument, this.TaskProgressUpdated);
			}
			catch (System.Exception exception)
			{
				this.m_exception = exception;
			}
			finally
			{
				// Set before Close so Window_Closing lets this close through.
				this.m_canClose = true;
				this.Dispatcher.Invoke(new System.Action(() => Close()));
			}

		} // ExecuteTaskThreadMain

		private void progressBar_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			// Treats the value as a fraction and truncates it, e.g. 0.456 shows "45%".
			this.percentageTextBlock.Text = ((int) (e.NewValue * 100)).ToString() + @"%";
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!this.m_canClose)
			{
				e.Cancel = true;
				System.Media.SystemSounds.Beep.Play();
			}
		}

		public void ShowDialogWithExceptionsEnabled()
		{
			this.ShowDialog();

			if (this.m_exception != null)
			{
				throw this.m_exception;
			}
		}

		System.Exception m_exception;
		bool m_canClose;
	}
}
