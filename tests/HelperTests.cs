/*
 * Runs the print helper end to end as a separate process. RunHelper writes a fresh settings file,
 * runs the helper under Mono and returns the file as the helper left it. Print adds the print
 * request, clears the printer folder and waits for the one job, whose PostScript header comments
 * the tests check.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Win32PrintComponent.Tests
{
    // Each test does the host's part: it writes the settings, starts the helper under Mono and
    // reads the settings back. One class, so that print runs never overlap on the one printer.
    public class HelperTests
    {
        private const string PrinterFolder = "/tmp/badge-printer";
        private static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;

        private static JObject RunHelper(JObject settings, string cupsServer = null)
        {
            // A random folder for each run keeps runs from reading each other's settings.
            string dataHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string file = Path.Combine(dataHome, "Win32PrintComponent", "settings.json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, settings.ToString());

            var start = new ProcessStartInfo("mono", Path.Combine(Here, "Win32PrintComponent.exe")) { UseShellExecute = false };
            // Mono takes LocalApplicationData from XDG_DATA_HOME, so the helper's settings path
            // lands on the file written above.
            start.EnvironmentVariables["XDG_DATA_HOME"] = dataHome;
            if (cupsServer != null)
            {
                start.EnvironmentVariables["CUPS_SERVER"] = cupsServer;
            }
            using (Process helper = Process.Start(start))
            {
                // After 30 seconds the helper is killed, so a hung run fails its test instead of
                // stalling the suite.
                if (!helper.WaitForExit(30000))
                {
                    helper.Kill();
                    Assert.Fail("The helper did not exit.");
                }
            }
            // Read only after exit, since the helper writes its answers into this same file.
            return JObject.Parse(File.ReadAllText(file));
        }

        private static void EmptyPrinter()
        {
            foreach (string job in Directory.GetFiles(PrinterFolder))
            {
                File.Delete(job);
            }
        }

        // Prints through the printer stand-in and gives the job it received.
        private static string Print(JObject settings)
        {
            EmptyPrinter();
            settings["Win32Test"] = "PRINT";
            settings["FileToPrint"] = Path.Combine(Here, "badge.png");
            Assert.Null(RunHelper(settings)["ExceptionMessage"]);
            // The job can appear after the helper exits, so this polls up to 300 times at 100 ms,
            // about 30 seconds; Single then fails on zero or several jobs.
            for (int i = 0; i < 300 && Directory.GetFiles(PrinterFolder, "job-*").Length == 0; i++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllText(Directory.GetFiles(PrinterFolder, "job-*").Single());
        }

        [Fact]
        public void ConnectionTestIsAnswered()
        {
            JObject settings = RunHelper(new JObject { ["Win32Test"] = "TEST_WIN32_TEST" });

            Assert.Equal("Win32 Process Connected Success", (string)settings["Win32Test"]);
        }

        [Fact]
        public void ImagePrintsAtItsPhysicalSizeOnTheDefaultBadge()
        {
            string job = Print(new JObject());

            // 4x6 inches, landscape as the image is wider than tall; 2 x 1.333 inches at the top left.
            Assert.Contains("%%DocumentMedia: 152x102mm 432 288", job);
            // At 72 points per inch the page is 432 by 288; the box is 145 wide, about 2 inches,
            // and 288 minus 191 is 97 high, about 1.333 inches, reaching the page top.
            Assert.Contains("%%BoundingBox: 0 191 145 288", job);
        }

        [Theory]
        [InlineData("{\"Width\":54,\"Height\":86}", "243 152")]
        [InlineData("{oops", "432 288")]
        public void PaperFollowsTheBadgeDesign(string badgeDesignJson, string media)
        {
            string job = Print(new JObject { ["BadgeDesignJson"] = badgeDesignJson });

            // The pattern skips the media name; malformed design JSON must give the default 432 by
            // 288.
            Assert.Matches("%%DocumentMedia: \\S+ " + media + " ", job);
        }

        [Theory]
        [InlineData(null, null)]
        [InlineData("/no/such/badge.png", null)]
        [InlineData("badge.png", "/no/such/cups.sock")]
        public void FailureIsReportedAndNothingPrints(string fileToPrint, string cupsServer)
        {
            EmptyPrinter();
            // No file to print stands for a host that left out Win32Test.
            var settings = new JObject();
            if (fileToPrint != null)
            {
                settings["Win32Test"] = "PRINT";
                settings["FileToPrint"] = Path.Combine(Here, fileToPrint);
            }

            settings = RunHelper(settings, cupsServer);

            Assert.False(string.IsNullOrEmpty((string)settings["ExceptionMessage"]));
            // Nothing waits here, so only jobs present once the helper has exited are checked.
            Assert.Empty(Directory.GetFiles(PrinterFolder, "job-*"));
        }
    }
}
