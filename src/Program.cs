/*
 * Fills the form fields of a PDF template from a tab-separated data file and saves the result
 * under a new name, using Spire.Pdf. Main reads the command line, loads the data into a
 * name-to-value dictionary, sets each matching field by its widget type, reports data names that
 * no field uses, then saves. Log writes each message both to pdffill.log and to the console,
 * sharing the quiet and first flags with Main.
 */
using Spire.Pdf;
using Spire.Pdf.Fields;
using Spire.Pdf.Widget;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace pdffill
{
    class Program
    {
        static string logFile = "pdffill.log";
        static bool quiet = false;
        static bool verbose = false;
        /// <summary>
        /// Cleared by the first Log call, so the log file is overwritten once per run and appended
        /// to afterwards.
        /// </summary>
        static bool first = true;

        const string helpstring =
@"
Usage: {0} [options] InputData.txt Template.pdf Output.pdf

    Options:
        -q, --quiet
            Don't print to the console.";

        static void printhelp()
        {
            // {0} in the help text becomes the running application's friendly name.
            Console.WriteLine(string.Format(helpstring, System.AppDomain.CurrentDomain.FriendlyName));
        }

        static void Main(string[] args)
        {
            string arguments = string.Join(" ", args);
            Log("args: " + arguments);
            string data = "data.txt";
            string template = "test.pdf";
            string output = "new.pdf";

            List<string> options = new List<string>();

            if (args.Length <= 2)
            {
                // Fewer than three arguments is an error, unless the only thing given is a lone -h
                // or --help, which just prints help.
                if (args.Length == 0 || (args[0] != "-h" && args[0] != "--help"))
                    Console.WriteLine("ERROR Invalid command line.");

                printhelp();
                return;
            }


            if (args.Length > 2)
            {
                // The last three arguments are always the data, template and output paths;
                // everything before them is treated as an option.
                string[] arg = { args[args.Length - 3], args[args.Length - 2], args[args.Length - 1] };

                for (int i = 0; i < args.Length - 3; i++)
                {
                    // The words import and txt, in any case, are dropped from the options without
                    // complaint.
                    if (args[i].ToLower() == "import" || args[i].ToLower() == "txt")
                        continue;

                    Log("Adding option: " + args[i]);
                    options.Add(args[i]);
                }

                foreach (string val in arg)
                {
                    if (val == "-h" || val == "--help")
                    {
                        printhelp();
                        return;
                    }
                }

                data = arg[0];
                template = arg[1];
                output = arg[2];

                Log("Input data: " + data + Environment.NewLine + "PDF template: " + template + Environment.NewLine + "Output PDF: " + output + Environment.NewLine);

                // These checks run before the options are applied, so their errors still reach the
                // console even with -q.
                if (!File.Exists(data))
                {
                    Log("ERROR: Data file " + data + " does not exist!");
                    return;
                }

                if (!File.Exists(template))
                {
                    Log("ERROR: Template file " + template + " does not exist!");
                    return;
                }

                // Unknown options are logged but do not stop the run; -v is accepted although the
                // help text lists only -q.
                foreach (string val in options)
                {
                    switch (val)
                    {
                        case "--quiet":
                        case "-q":
                            quiet = true;
                            break;
                        case "--help":
                        case "-h":
                            printhelp();
                            return;
                        case "--verbose":
                        case "-v":
                            verbose = true;
                            break;
                        default:
                            Log("ERROR: Invalid option: " + val);
                            break;
                    }
                }
            }

            StreamReader reader = new StreamReader(data);
            Dictionary<string, string> dic = new Dictionary<string, string>();

            // expect first line to be headers ex: Field name   Output
            reader.ReadLine();
            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine();

                if (line.Length == 0)
                    continue;

                // For example, "Name\tAlice" stores Name=Alice, while "a\tb\tc" splits into three
                // parts and is skipped with a warning. A repeated name keeps its last value.
                string[] parts = line.Split('\t');

                if (parts.Length != 2)
                    Log("WARNING: Line didn't split nicely!" + Environment.NewLine + ">" + line + "<");
                else
                    dic[parts[0]] = parts[1];

            }
            reader.Close();

            PdfDocument doc = new PdfDocument();

            /* Load template file */
            doc.LoadFromFile(template);
            List<string> fields_list = new List<string>();

            PdfFormWidget formWidget = doc.Form as PdfFormWidget;
            // A template without a form has no fields: every data name is reported below and the
            // PDF is still saved.
            for (int i = 0; formWidget != null && i < formWidget.FieldsWidget.List.Count; i++)
            {
                PdfField field = (formWidget.FieldsWidget.List[i] as PdfField);
                fields_list.Add(field.Name);
                // Field names are matched case-sensitively against the data names.
                if (dic.ContainsKey(field.Name))
                {
                    bool readonlyFlag = field.ReadOnly;
                    if (readonlyFlag) field.ReadOnly = false;

                    Type type = field.GetType();
                    // Exact type comparison: a widget of any other class, including a subclass,
                    // falls through to the error branch.
                    if (type == typeof(PdfTextBoxFieldWidget))
                    {
                        PdfTextBoxFieldWidget txt = field as PdfTextBoxFieldWidget;
                        txt.Text = dic[field.Name];
                    }
                    else if (type == typeof(PdfRadioButtonListFieldWidget))
                    {
                        PdfRadioButtonListFieldWidget rd = field as PdfRadioButtonListFieldWidget;
                        rd.SelectedValue = dic[field.Name];
                    }
                    else if (type == typeof(PdfCheckBoxWidgetFieldWidget))
                    {
                        PdfCheckBoxWidgetFieldWidget cb = field as PdfCheckBoxWidgetFieldWidget;
                        // Matching is case-insensitive: 1, yes, true and on check the box; any
                        // other text, including an empty value, clears it.
                        string val = dic[field.Name].ToLower();
                        switch (val)
                        {
                            case "1":
                            case "yes":
                            case "true":
                            case "on":
                                cb.Checked = true;
                                break;
                            default:
                                cb.Checked = false;
                                break;
                        }
                    }
                    else { Log("ERROR: Field type for '" + field.Name + "' not accounted for: " + type.ToString()); }
                    if (readonlyFlag) field.ReadOnly = true;
                    // Logged even when the field type was not handled above.
                    Log(field.Name + ": " + dic[field.Name]);
                }
                else
                {
                    // Fields without data stay as they are in the template.
                    if (verbose)
                        Log("NOTICE: field '" + field.Name + "' does not have data.");
                }
            }

            foreach (string key in dic.Keys)
            {
                // Each data name that matched no field gets a warning; the file is still saved.
                if (!fields_list.Contains(key))
                    Log("WARNING: Field '" + key + "' does not exist!");
            }
            doc.SaveToFile(output);
        }

        static void Log(string msg)
        {
            if (logFile.Length > 0)
            {
                // The second argument is the append flag: false on the first call truncates the
                // log, true afterwards appends.
                StreamWriter sw = new StreamWriter(logFile, !first);
                sw.WriteLine(msg);
                sw.Close();
            }
            // Messages logged before the options are parsed always print, since quiet is still
            // false then.
            if (!quiet)
                Console.WriteLine(msg);
            if (first) first = !first;
        }
    }
}
