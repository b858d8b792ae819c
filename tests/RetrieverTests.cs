using System;
using System.Runtime.InteropServices;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Acrobat;
using Plugins.AutoCAD;
using Plugins.AutoDeskInventor;
using Plugins.Visio.Retrievers;
using Xunit;

namespace Tests
{
    /// <summary>Running applications, as GetActiveObject finds them by ProgID.</summary>
    [ProgId("Visio.Application")]
    public class RunningVisio
    {
        public static int Reads;
        public object ActiveDocument => new Document();
        public class Document { public string FullName { get { Reads++; return @"C:\plans\Plan.vsdx"; } } }
    }

    [ProgId("Inventor.Application")]
    public class RunningInventor
    {
        public static int Reads;
        public object ActiveDocument => new Document();
        public class Document { public string FullFileName { get { Reads++; return @"C:\parts\gear.ipt"; } } }
    }

    public class RetrieverTests
    {
        private static ApplicationInfo App(string process, string title = "") => new ApplicationInfo { ProcessName = process, WindowTitle = title };

        [Fact]
        public void Visio_takes_its_process_in_any_case_and_reads_the_active_document()
        {
            var retriever = Host.Retriever<VisioRetriever>();
            RunningVisio.Reads = 0;

            // The document is read; releasing it as a COM object is what this machine cannot do.
            Assert.Throws<PlatformNotSupportedException>(() => retriever.GetDocument(App("VISIO", "Plan.vsdx - Visio")));
            Assert.Equal(1, RunningVisio.Reads);
            Assert.Null(retriever.GetDocument(App("notepad")));
            Assert.Equal(1, RunningVisio.Reads);
        }

        [Fact]
        public void Inventor_takes_its_process_in_any_case_and_reads_the_active_document()
        {
            var retriever = Host.Retriever<InventorRetriever>();
            RunningInventor.Reads = 0;

            Assert.Throws<PlatformNotSupportedException>(() => retriever.GetDocument(App("inventor")));
            Assert.Equal(1, RunningInventor.Reads);
            Assert.Null(retriever.GetDocument(App("Inventor2")));
            Assert.Equal(1, RunningInventor.Reads);
        }

        [Fact]
        public void AutoCAD_takes_only_its_exact_process_name_and_asks_for_its_application()
        {
            var retriever = Host.Retriever<AutoCADRetriever>();

            // Its process name is the hidden string as it stands; its application is not running here.
            Assert.Throws<COMException>(() => retriever.GetDocument(App("ޫ㞟ࢃ愱㧆岭穜䟛侂")));
            Assert.Null(retriever.GetDocument(App("ޫ㞟ࢃ愱㧆岭穜䟛侂 ")));
            Assert.Null(retriever.GetDocument(App("acad")));
        }

        [Fact]
        public void Acrobat_logs_a_failed_read_once_and_then_gives_up_for_every_title()
        {
            var retriever = Host.Retriever<AcrobatRetreiver>();

            DocumentInfo first = null, second = null;
            Assert.Contains("error", Host.ErrorLog(() => first = retriever.GetDocument(App("acrord32", "a.pdf - Adobe Reader"))));
            Assert.Equal("", Host.ErrorLog(() => second = retriever.GetDocument(App("AcroRd32", "b.pdf - Adobe Reader"))));
            Assert.Null(first);
            Assert.Null(second);
        }

        [Fact]
        public void Acrobat_leaves_other_processes_alone()
        {
            var retriever = Host.Retriever<AcrobatRetreiver>();

            Assert.Equal("", Host.ErrorLog(() => Assert.Null(retriever.GetDocument(App("Acrobat", "a.pdf")))));
            // Nothing was tried for the other process, so its own process is still read.
            Assert.Contains("error", Host.ErrorLog(() => retriever.GetDocument(App("AcroRd32", "a.pdf"))));
        }
    }
}
