using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers;
using DocumentTracking = ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

namespace Plugins.Acrobat
{
    /// <summary>
    /// Cached by window title, so a new title is what prompts a new lookup.
    /// </summary>
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.WindowTitles)]
    public class AcrobatRetreiver : DocumentTracking.DocumentRetreiverBase
    {
        /// <summary>
        /// Once set, it is never cleared, so lookups stop for the rest of this instance's life.
        /// </summary>
        bool _retrievalFailed = false;
        string _windowTitle;
        DocumentInfo _retreivedDocumentInfo = null;

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return string.Equals(application.ProcessName, "AcroRd32", StringComparison.OrdinalIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            if (_retrievalFailed)
                return null;

            // Only a changed window title triggers a new COM query; an unchanged title returns the
            // cached result, including a cached null.
            if (_windowTitle != application.WindowTitle)
            {
                _retreivedDocumentInfo = GetDocumentInfo();
            }

            _windowTitle = application.WindowTitle;

            return _retreivedDocumentInfo;
        }

        DocumentInfo GetDocumentInfo()
        {
            object application = null;
            object documents = null;
            object document = null;
            object pdDocument = null;
            try
            {
                Type type = Type.GetTypeFromProgID("AcroExch.App");
				application = Activator.CreateInstance(type);
				document = InvokeMethod(application, "GetActiveDoc", BindingFlags.InvokeMethod);
				pdDocument = InvokeMethod(document, "GetPDDoc", BindingFlags.InvokeMethod);
				documents = InvokeMethod(pdDocument, "GetFilename", BindingFlags.InvokeMethod);
				object path = InvokeMethod(documents, "FBDOCURL", BindingFlags.GetField);

				if (path != null)
                {
                    string pathText = path.ToString();

					// Only paths beginning with "/c/" are converted; any other path returns null.
					// For example, "/c/docs/a.pdf" becomes "c:\docs\a.pdf".
					if (pathText.StartsWith("/c/"))
                    {
						pathText = pathText.Substring(1, 1) + @":\" + pathText.Substring(3);

					    pathText = pathText.Replace('/', '\\');

					    return new DocumentInfo()
                        {
                            DocumentGroupName = Path.GetFileName(pathText),
                            DocumentName = pathText,
                            DocumentType = "pdf"
                        };
                    }
                }
            }
            catch (Exception exception)
            {
                // Any COM or reflection failure, such as Acrobat not being registered, lands here
                // and disables further retrieval.
                Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteError(exception);
				_retrievalFailed = true;
            }
            finally
            {
                // Each COM object fetched in the try block is released here, whether the lookup
                // returned, fell through or threw.
                if (documents != null)
                    Marshal.ReleaseComObject(documents);

                if (pdDocument != null)
                    Marshal.ReleaseComObject(pdDocument);

                if (document != null)
                    Marshal.ReleaseComObject(document);

                if (application != null)
                    Marshal.ReleaseComObject(application);
            }

            return null;
        }

        static object InvokeMethod(object target, string method, BindingFlags type, params object[] arguments)
        {
            // Late-bound call through reflection; a null target throws, and the catch above
            // handles that.
            return target.GetType().InvokeMember(method, type, null, target, arguments);
        }
    }
}
