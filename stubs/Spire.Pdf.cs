// Stand-in for the Spire.PDF library, which no registry here serves. It holds only the members
// that pdffill calls and hands the PDF work to the NuGet package iTextSharp.LGPLv2.Core.
using iTextSharp.text.pdf;
using Spire.Pdf.Fields;
using Spire.Pdf.Widget;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Spire.Pdf
{
    public class PdfDocument
    {
        MemoryStream buffer;
        PdfStamper stamper;

        public PdfFormWidget Form { get; private set; }

        public void LoadFromFile(string filename)
        {
            buffer = new MemoryStream();
            stamper = new PdfStamper(new PdfReader(filename), buffer);
            Form = new PdfFormWidget(stamper.AcroFields);
        }

        public void SaveToFile(string filename)
        {
            stamper.Close();
            File.WriteAllBytes(filename, buffer.ToArray());
        }
    }
}

namespace Spire.Pdf.Fields
{
    public class PdfField
    {
        protected readonly AcroFields fields;

        public PdfField(AcroFields fields, string name)
        {
            this.fields = fields;
            Name = name;
        }

        public string Name { get; }

        public bool ReadOnly
        {
            get
            {
                PdfNumber flags = fields.GetFieldItem(Name).GetMerged(0).GetAsNumber(PdfName.Ff);
                return flags != null && (flags.IntValue & PdfFormField.FF_READ_ONLY) != 0;
            }
            set
            {
                fields.SetFieldProperty(Name, value ? "setfflags" : "clrfflags", PdfFormField.FF_READ_ONLY, null);
            }
        }
    }
}

namespace Spire.Pdf.Widget
{
    public class PdfFormWidget
    {
        public PdfFormWidget(AcroFields fields)
        {
            // Each AcroForm field in order, as the widget type that fits its kind.
            foreach (string name in fields.Fields.Keys)
            {
                switch (fields.GetFieldType(name))
                {
                    case AcroFields.FIELD_TYPE_TEXT:
                        FieldsWidget.List.Add(new PdfTextBoxFieldWidget(fields, name));
                        break;
                    case AcroFields.FIELD_TYPE_RADIOBUTTON:
                        FieldsWidget.List.Add(new PdfRadioButtonListFieldWidget(fields, name));
                        break;
                    case AcroFields.FIELD_TYPE_CHECKBOX:
                        FieldsWidget.List.Add(new PdfCheckBoxWidgetFieldWidget(fields, name));
                        break;
                    default:
                        FieldsWidget.List.Add(new PdfField(fields, name));
                        break;
                }
            }
        }

        public PdfFormFieldWidgetCollection FieldsWidget { get; } = new PdfFormFieldWidgetCollection();
    }

    public class PdfFormFieldWidgetCollection
    {
        public List<PdfField> List { get; } = new List<PdfField>();
    }

    public class PdfTextBoxFieldWidget : PdfField
    {
        public PdfTextBoxFieldWidget(AcroFields fields, string name) : base(fields, name) { }

        /// <summary>
        /// Text can only be set in this stub, while Spire.PDF's text box widget also lets Text be
        /// read back.
        /// </summary>
        public string Text
        {
            set { fields.SetField(Name, value); }
        }
    }

    public class PdfRadioButtonListFieldWidget : PdfField
    {
        public PdfRadioButtonListFieldWidget(AcroFields fields, string name) : base(fields, name) { }

        // An option is chosen by its export name.
        public string SelectedValue
        {
            // SelectedValue is set-only here, while Spire.PDF's radio button list also returns the
            // selected value.
            set { fields.SetField(Name, value); }
        }
    }

    public class PdfCheckBoxWidgetFieldWidget : PdfField
    {
        public PdfCheckBoxWidgetFieldWidget(AcroFields fields, string name) : base(fields, name) { }

        // Checked takes the box's own "on" appearance state, whatever the template names it.
        public bool Checked
        {
            // Checked is set-only here, while Spire.PDF's check box widget also reads its state
            // back.
            set { fields.SetField(Name, value ? fields.GetAppearanceStates(Name).First(s => s != "Off") : "Off"); }
        }
    }
}
