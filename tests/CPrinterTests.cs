/*
 * Runs CPrinter against a spool folder made for each test instance and judges each outcome by the
 * files that appear under it. The constructor creates the Laser folder and sets WINSPOOL_DIR
 * before any Print, and Dispose deletes the whole tree. Files found anywhere under the folder
 * count as spooled jobs, and their names and bytes are compared.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace DosPrintingNet.Tests
{
    /// <summary>
    /// Prints through CPrinter to the spooler stand-in (stubs/winspool.c), whose spool folder is a
    /// new temporary folder for each test, holding one printer, "Laser".
    /// </summary>
    public class CPrinterTests : IDisposable
    {
        private const string Text = "\u001b@Invoice 42\r\n\u001bE Total: 10.00\u001bF\r\n\f";
        /// <summary>
        /// A random name gives each instance its own folder, so job counts never include another
        /// test's files.
        /// </summary>
        private readonly string spool = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly CPrinter printer = new CPrinter();

        public CPrinterTests()
        {
            Directory.CreateDirectory(Path.Combine(spool, "Laser"));
            Environment.SetEnvironmentVariable("WINSPOOL_DIR", spool);
        }

        public void Dispose()
        {
            Directory.Delete(spool, true);
        }

        private string[] Jobs()
        {
            // Searching all subfolders also counts any job written for a printer other than Laser.
            return Directory.GetFiles(spool, "*", SearchOption.AllDirectories);
        }

        [Theory]
        [InlineData(Text)]
        [InlineData("Gr\u00fc\u00dfe 10.00\r\n")]
        public void Print_SpoolsOneJobHoldingTheTextUnderDocName(string text)
        {
            printer.DocName = "Invoice";
            printer.Print(text, "Laser");
            var job = Assert.Single(Jobs());
            // The file name is the four-digit job number, then a dash and DocName, so the first
            // job is "0001-Invoice".
            Assert.Equal(Path.Combine(spool, "Laser", "0001-Invoice"), job);
            Assert.Equal(Encoding.Default.GetBytes(text), File.ReadAllBytes(job));
        }

        [Theory]
        [InlineData(3, 3)]
        [InlineData(0, 1)]
        public void Print_SpoolsCopiesAsSeparateJobs_AndOneJobForCopiesOfOneOrLess(short copies, int jobs)
        {
            printer.Copies = copies;
            printer.Print(Text, "Laser");
            var spooled = Jobs();
            Assert.Equal(jobs, spooled.Length);
            // Text holds only ASCII characters, so its ASCII bytes match what Print wrote.
            Assert.All(spooled, job => Assert.Equal(Encoding.ASCII.GetBytes(Text), File.ReadAllBytes(job)));
        }

        [Fact]
        public void Print_ToAPrinterThatCannotBeOpened_ShowsTheMessageBoxAndSpoolsNothing()
        {
            string message = null;
            // Print does not return while the modal message box is open, so this WinForms timer
            // ticks inside that box's message loop every 100 ms, records its text and closes it.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Mono's message box form keeps its text in this field.
                    message = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
                    box.Close();
                }
            };
            timer.Start();
            printer.Print(Text, "NoSuchPrinter");
            timer.Stop();
            Assert.Equal("Could not connect to printer.", message);
            Assert.Empty(Jobs());
        }

        [Fact]
        public void Dispose_ResetsDocNameAndCopies_SoTheNextPrintIsOneJobWithoutTheOldDocName()
        {
            printer.DocName = "Old";
            printer.Copies = 2;
            printer.Dispose();
            printer.Print(Text, "Laser");
            var job = Assert.Single(Jobs());
            // After Dispose the old DocName must not appear in the job's file name.
            Assert.DoesNotContain("Old", Path.GetFileName(job));
        }
    }
}
