/*
 * Runs a WPF dispatcher loop on its own background STA thread, which the constructor starts. The
 * Dispatcher getter blocks until that thread has published its dispatcher. Both the child process
 * exit and Dispose end the loop by posting "frame.Continue = false" through the dispatcher, so the
 * change runs on the loop's thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using GarmeVan.Core.Contracts;
using Point = System.Windows.Point;

namespace GarmeVan.WebView
{
	public class WebViewDispatcherEnvironment : IDisposable
	{
		private IProcessStarter cefProcess;
		private Thread thread;
		private Dispatcher dispatcher;
		private DispatcherFrame frame;

		public readonly ManualResetEvent StartupEvent = new ManualResetEvent(false);

		public Dispatcher Dispatcher
		{
			get
			{
				// Waits until thread_DoWork has set dispatcher and frame.
				StartupEvent.WaitOne();
				return dispatcher;
			}
		}

		public WebViewDispatcherEnvironment(IProcessStarter cefProcess)
		{
			this.cefProcess = cefProcess;
			thread = new Thread(thread_DoWork);
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();

			cefProcess.ChildProcess.Exited += ChildProcess_Exited;
		}

		void ChildProcess_Exited(object sender, EventArgs e)
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => frame.Continue = false));
		}

		private void thread_DoWork()
		{
			dispatcher = Dispatcher.CurrentDispatcher;
			frame = new DispatcherFrame();
			StartupEvent.Set();

			// Blocks this thread in the message loop until frame.Continue turns false.
			Dispatcher.PushFrame(frame);
		}

		public void Dispose()
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => frame.Continue = false));
		}
	}
}
