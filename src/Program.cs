/*
 * Prints one image file named in the app's local settings, on a page sized to a badge. A settings
 * handshake value can end the run early, with a success marker written back in its place. Main
 * loads the image into a static field that the PrintPage handler reads, so loading must happen
 * before Print. It sets the paper from the badge design, converting millimeters to hundredths of
 * an inch, then blocks on an event that EndPrint sets. Failures are written to local settings as
 * text instead of escaping Main.
 */
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Threading;
using Windows.Storage;
using Win32PrintComponent.Models;

namespace Win32PrintComponent
{
    class Program
    {
        private static string defaultPrinter = "";
        private static Image imageToPrint;

        static void Main(string[] args)
        {
            try
            {
                // A caller tests the connection by storing this exact value; the process answers
                // by overwriting it and exits without printing.
                if (ApplicationData.Current.LocalSettings.Values["Win32Test"].ToString() == "TEST_WIN32_TEST")
                {
                    ApplicationData.Current.LocalSettings.Values["Win32Test"] = "Win32 Process Connected Success";
                    return;
                }

                // The event starts unsignaled, so the WaitOne below blocks until EndPrint sets it
                // and the process does not exit mid-job.
                AutoResetEvent resetEvent = new AutoResetEvent(false);

                // Get image to print
                string fileToPrint = ApplicationData.Current.LocalSettings.Values.ContainsKey("FileToPrint") ? ApplicationData.Current.LocalSettings.Values["FileToPrint"] as string : string.Empty;
                // A missing key yields an empty path, which fails to load and lands in the catch
                // block.
                imageToPrint = Image.FromFile(fileToPrint);

                // Print the file
                PrintDocument pd = new PrintDocument();
                pd.PrintPage += PrintImage;
                pd.EndPrint += (sender, e) => resetEvent.Set();

                // The orientation follows the image's pixel shape; for example, 800x600 gives
                // landscape.
                pd.DefaultPageSettings.Landscape = imageToPrint.Width > imageToPrint.Height;
                pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                pd.PrinterSettings.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

                // The paper is the badge's size, from the host's design or the default.
                BadgeDesign badgeDesign = GetBadgeDesignDataForPaperSize();
                // Worked example: 101.6 mm becomes 101.6 / 25.4 * 100 = 400, and 152.4 mm becomes
                // 600, so the default paper is 400 by 600 hundredths of an inch.
                pd.DefaultPageSettings.PaperSize = new PaperSize("Badge", MillimetersToHundredthsOfInches((double)badgeDesign.Width), MillimetersToHundredthsOfInches((double)badgeDesign.Height));

                // When the settings do not name a usable printer, the exception below is recorded
                // by the catch block like any other failure.
                if (pd.PrinterSettings.IsValid)
                {
                    pd.Print();
                }
                else
                {
                    throw new InvalidPrinterException(pd.PrinterSettings);
                }

                // Only a started print gets here, and its EndPrint sets the event.
                resetEvent.WaitOne();
            }
            catch (Exception ex)
            {
                // The host can read these keys afterward, since the exception never leaves the
                // process. Only the message and the inner exception's text are kept.
                ApplicationData.Current.LocalSettings.Values["ExceptionMessage"] = ex.Message;
                if (ex.InnerException != null)
                {
                    ApplicationData.Current.LocalSettings.Values["ExceptionInnerException"] = ex.InnerException.ToString();
                }
            }
        }

        /// <summary>
        /// Draws the image at its physical size derived from its DPI. For example, 1200 pixels at
        /// 300 dpi gives 4 inches, or 400 units in the printer Graphics' default unit of hundredths
        /// of an inch.
        /// </summary>
        private static void PrintImage(object sender, PrintPageEventArgs e)
        {
            float imageDpiX = imageToPrint.HorizontalResolution;
            float imageDpiY = imageToPrint.VerticalResolution;
            float imageWidthInches = imageToPrint.Width / imageDpiX;
            float imageHeightInches = imageToPrint.Height / imageDpiY;

            float printWidthInHundredthOfInch = imageWidthInches * 100;
            float printHeightInHundredthOfInch = imageHeightInches * 100;

            // Debugging info using Console.WriteLine
            Console.WriteLine("Some debugging:");
            Console.WriteLine("---------------");
            Console.WriteLine("Debug: imageDpiX = " + imageDpiX);
            Console.WriteLine("Debug: imageDpiY = " + imageDpiY);
            Console.WriteLine("");
            Console.WriteLine("Debug: imageWidth = " + imageToPrint.Width);
            Console.WriteLine("Debug: imageHeight = " + imageToPrint.Height);
            Console.WriteLine("");
            Console.WriteLine("Debug: imageWidth inch = " + imageWidthInches);
            Console.WriteLine("Debug: imageHeight inch = " + imageHeightInches);
            Console.WriteLine("");
            Console.WriteLine("Debug: imageWidth mm = " + (imageWidthInches * 2.54 * 10));
            Console.WriteLine("Debug: imageHeight mm = " + (imageHeightInches * 2.54 * 10));
            Console.WriteLine("");
            Console.WriteLine("Debug: printWidth Unit = " + printWidthInHundredthOfInch);
            Console.WriteLine("Debug: printHeight Unit = " + printHeightInHundredthOfInch);

            // The image is drawn from the page's top-left corner, with no scaling to the chosen
            // paper size.
            e.Graphics.DrawImage(imageToPrint, 0, 0, printWidthInHundredthOfInch, printHeightInHundredthOfInch);
            // The whole job is this single page.
            e.HasMorePages = false;
        }

        private static int MillimetersToHundredthsOfInches(double millimeters)
        {
            // The cast truncates toward zero. For example, 100 mm gives 393.7, which becomes 393.
            return (int)(millimeters / 25.4 * 100);
        }

        /// <summary>
        /// Reads the design from the "BadgeDesignJson" setting and falls back to a 4 by 6 inch
        /// default when that setting is empty.
        /// </summary>
        private static BadgeDesign GetBadgeDesignDataForPaperSize()
        {
            try
            {
                var json = ApplicationData.Current.LocalSettings.Values["BadgeDesignJson"] as string;
                if (string.IsNullOrEmpty(json))
                {
                    return new BadgeDesign
                    {
                        Width = 101.6m, // Default width in mm (e.g., 4 inches)
                        Height = 152.4m, // Default height in mm (e.g., 6 inches)
                        IsTwoSided = true,
                        FanFold = true
                    };
                }
                else 
                { 
                    return JsonConvert.DeserializeObject<BadgeDesign>(json);
                }
            }
            catch
            {
                // Any failure, including malformed JSON, yields the same default as an empty
                // setting, so printing still gets a paper size.
                return new BadgeDesign
                {
                    Width = 101.6m, // Default width in mm (e.g., 4 inches)
                    Height = 152.4m, // Default height in mm (e.g., 6 inches)
                    IsTwoSided = true,
                    FanFold = true
                };
            }
        }
    }
}
