/*
 * Runs the built pdffill as a separate dotnet process for each scenario and judges it from
 * outside: by what it prints, by the pdffill.log it leaves in its working folder and by the fields
 * of the PDF it writes, read back with iTextSharp. NewFolder prepares a fresh temporary folder per
 * test. Run launches the program there. Log and Fields read the results afterwards, so no test
 * depends on another's files.
 */
using iTextSharp.text.pdf;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace pdffill.Tests
{
    // Each test starts the built pdffill as a user does, in a folder of its own, and reads back
    // what it printed, what it logged and what the output PDF holds.
    public class JobTests
    {
        /// <summary>
        /// The header row is always written first, so data holds only field lines; an empty string
        /// leaves a data file with the header alone.
        /// </summary>
        static string NewFolder(string data)
        {
            string dir = Directory.CreateTempSubdirectory("pdffill").FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "form.pdf"), Path.Combine(dir, "form.pdf"));
            File.WriteAllText(Path.Combine(dir, "data.txt"), "Field name\tOutput\n" + data);
            return dir;
        }

        static string Run(string dir, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
            // Relative paths among the arguments resolve against dir, since it is the working
            // directory of the process.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "pdffill.dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            Process process = Process.Start(start);
            // The output is read to its end before waiting for exit, because a child blocked on a
            // full output pipe would never exit.
            string console = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return console;
        }

        static string Log(string dir)
        {
            return File.ReadAllText(Path.Combine(dir, "pdffill.log"));
        }

        static AcroFields Fields(string dir, string pdf = "out.pdf")
        {
            return new PdfReader(Path.Combine(dir, pdf)).AcroFields;
        }

        [Fact]
        public void FillsEveryKindOfFieldAndKeepsReadOnly()
        {
            string dir = NewFolder("");
            // The data file is the one shipped beside the tests, not the header-only one in the
            // folder, while template and output are relative to the folder.
            string console = Run(dir, Path.Combine(AppContext.BaseDirectory, "data.txt"), "form.pdf", "out.pdf");

            AcroFields fields = Fields(dir);
            Assert.Equal("Ada Lovelace", fields.GetField("Name"));
            Assert.Equal("1815", fields.GetField("Id"));
            // FF_READ_ONLY is bit value 1, so the masked flags equal 1 only while the field is
            // still read-only after filling.
            Assert.Equal(1, fields.GetFieldItem("Id").GetMerged(0).GetAsNumber(PdfName.Ff).IntValue & PdfFormField.FF_READ_ONLY);
            Assert.Equal("Green", fields.GetField("Color"));
            // The box stores its on-state name, while the console and log show the data value as
            // given, Yes.
            Assert.Equal("On", fields.GetField("Agree"));
            foreach (string line in new[] { "Name: Ada Lovelace", "Id: 1815", "Color: Green", "Agree: Yes" })
            {
                Assert.Contains(line, console);
                Assert.Contains(line, Log(dir));
            }
            // Without a verbose option no NOTICE reaches the console.
            Assert.DoesNotContain("NOTICE", console);
        }

        [Fact]
        public void CheckBoxValuesCheckOrClearInAnyCase()
        {
            string dir = NewFolder("");
            string template = "form.pdf";
            // Each run fills the previous output, so every value must change the box's state.
            foreach ((string value, string state) in new[] { ("YES", "On"), ("no", "Off"), ("on", "On"), ("", "Off"), ("1", "On") })
            {
                File.WriteAllText(Path.Combine(dir, "data.txt"), "Field name\tOutput\nAgree\t" + value + "\n");
                // Names follow state and value, so YES gives OnYES.pdf and the empty value gives
                // Off.pdf.
                string output = state + value + ".pdf";
                Run(dir, "data.txt", template, output);
                Assert.Equal(state, Fields(dir, output).GetField("Agree"));
                template = output;
            }
        }

        [Fact]
        public void DataFileLinesAreSkippedRepeatedOrReported()
        {
            string dir = NewFolder("\nNo tab here\nName\ttwo\ttabs\nName\tFirst\nName\tLast\nGhost\tboo\nSize\tM\n\n");
            string console = Run(dir, "data.txt", "form.pdf", "out.pdf");

            // Splitting on the warning gives one more piece than it has matches. Only the tabless
            // line and the two-tab line count, so blank lines raise no warning.
            Assert.Equal(2, console.Split("WARNING: Line didn't split nicely!").Length - 1);
            Assert.Contains(">No tab here<", console);
            Assert.Contains(">Name\ttwo\ttabs<", console);
            Assert.Contains("WARNING: Field 'Ghost' does not exist!", console);
            // Size exists in the form but is neither text, radio nor check box, so it stays a
            // plain PdfField and its type name is printed.
            Assert.Contains("ERROR: Field type for 'Size' not accounted for: Spire.Pdf.Fields.PdfField", console);
            // Of two lines for the same field, the later one wins.
            Assert.Equal("Last", Fields(dir).GetField("Name"));
        }

        [Fact]
        public void CommandLineHelpTokensAndUnknownOptions()
        {
            string dir = NewFolder("Name\tAda\n");

            string none = Run(dir);
            Assert.Contains("ERROR Invalid command line.", none);
            Assert.Contains("Usage: pdffill [options] InputData.txt Template.pdf Output.pdf", none);

            string help = Run(dir, "-h");
            Assert.DoesNotContain("ERROR", help);
            Assert.Contains("Usage: pdffill", help);

            // A help token among the file arguments still prints usage and writes no output.
            Assert.Contains("Usage: pdffill", Run(dir, "data.txt", "-h", "out.pdf"));
            Assert.False(File.Exists(Path.Combine(dir, "out.pdf")));

            // IMPORT and Txt pass without complaint, while the unknown -x is reported and the fill
            // still goes ahead.
            string tokens = Run(dir, "IMPORT", "Txt", "-x", "data.txt", "form.pdf", "out.pdf");
            Assert.Contains("ERROR: Invalid option: -x", tokens);
            Assert.DoesNotContain("Invalid option: IMPORT", tokens);
            Assert.DoesNotContain("Invalid option: Txt", tokens);
            Assert.Equal("Ada", Fields(dir).GetField("Name"));
        }

        [Fact]
        public void MissingInputIsReportedEvenWhenQuietAndWritesNothing()
        {
            string dir = NewFolder("Name\tAda\n");

            // The -q option does not hide this error.
            Assert.Contains("ERROR: Data file none.txt does not exist!", Run(dir, "-q", "none.txt", "form.pdf", "out.pdf"));
            Assert.Contains("ERROR: Template file none.pdf does not exist!", Run(dir, "data.txt", "none.pdf", "out.pdf"));
            Assert.False(File.Exists(Path.Combine(dir, "out.pdf")));
        }

        [Fact]
        public void QuietSilencesConsoleAndVerboseNamesFieldsWithoutData()
        {
            string dir = NewFolder("Name\tAda\n");
            string console = Run(dir, "-q", "--verbose", "data.txt", "form.pdf", "out.pdf");

            // With -q, the output-file line still reaches the console, while field lines go only
            // to the log.
            Assert.Contains("Output PDF: out.pdf", console);
            Assert.DoesNotContain("Name: Ada", console);
            Assert.Contains("Name: Ada", Log(dir));
            // With --verbose, each form field left without data is named in the log; Name had
            // data, so it gets no notice.
            Assert.Contains("NOTICE: field 'Agree' does not have data.", Log(dir));
            Assert.DoesNotContain("NOTICE: field 'Name'", Log(dir));
        }

        [Fact]
        public void EachRunReplacesTheLog()
        {
            string dir = NewFolder("Name\tAda\n");
            Run(dir, "data.txt", "form.pdf", "out.pdf");
            Assert.Contains("Name: Ada", Log(dir));

            Run(dir);
            // A run with no arguments leaves a log holding only the empty args line, which shows
            // the earlier content was replaced.
            Assert.Equal("args: " + Environment.NewLine, Log(dir));
        }
    }
}
