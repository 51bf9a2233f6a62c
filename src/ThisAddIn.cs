using NVDrive;
using Excel = Microsoft.Office.Interop.Excel;

namespace NVGateExcel
{
    /// <summary>
    /// The class that Excel loads, on the Excel application it runs in.
    /// </summary>
    public class ThisAddIn
    {
        public ThisAddIn(Excel.Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
        }

        public Excel.Application Application { get; private set; }

        /// <summary>
        /// The add-in's command. The dialog is modal because its export closes it part-way
        /// through writing the results.
        /// </summary>
        public void GetResult()
        {
            using (GetResultForm form = new GetResultForm(new NVGateManager()))
            {
                form.ShowDialog();
            }
        }
    }

    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
