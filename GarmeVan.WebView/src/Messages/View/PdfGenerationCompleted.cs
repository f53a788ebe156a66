/*
 * Ties generated PDF files to print jobs. RegisterPrintJob stores the printer, name and settings
 * under a job id. When the PDF-done message arrives with that id, the entry is removed and the
 * file is printed. pendingPrintJobs is guarded by its own lock in both paths.
 */
using System.Collections.Generic;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts.Printing;

namespace GarmeVan.WebView.Messages.View {
	class PdfGenerationCompleted : BaseHandler {
		ChromiumWebView webView;
		Dictionary<int, PrintJob> pendingPrintJobs = new Dictionary<int, PrintJob>();

		public PdfGenerationCompleted(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
		}

		public override void Perform(string messageId, JArray args) {
			string pdfFilePath = (string)args[0];
			int pdfPrintJobId = (int)args[1];

			PrintJob printJob;
			lock(pendingPrintJobs) {
				// An unknown or already handled id leaves printJob null, so nothing is printed but
				// the message is still answered.
				if(pendingPrintJobs.TryGetValue(pdfPrintJobId, out printJob)) {
					pendingPrintJobs.Remove(pdfPrintJobId);
				}
			}

			if(printJob != null) {
				printJob.Printer.PrintPdf(pdfFilePath, printJob.Name, printJob.Settings);
			}

			SendResponse(messageId);
		}

		public void RegisterPrintJob(int pdfPrintJobId, string jobName, IPrinter printer, PrintSettings settings) {
			PrintJob printJob = new PrintJob {
				Name = jobName,
				Printer = printer,
				Settings = settings
			};
			lock(pendingPrintJobs) {
				// Dictionary.Add throws on a duplicate key, so each id may be registered only once
				// until its PDF completes.
				pendingPrintJobs.Add(pdfPrintJobId, printJob);
			}
		}

		private class PrintJob {
			public string Name;
			public IPrinter Printer;
			public PrintSettings Settings;
		}
	}
}
