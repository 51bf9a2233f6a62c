// Stand-in for Excel as the add-in's host program: it loads the add-in on the Excel stand-in,
// runs its command, and when the dialog closes prints the active sheet's filled cells, a row a
// line, tab-separated.
using System;
using System.Linq;
using NVGateExcel;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Excel.Application application = new Excel.Application();
            new ThisAddIn(application).GetResult();

            object[,] cells = (object[,])application.ActiveSheet.UsedRange.Value2;
            for (int i = 0; i < cells.GetLength(0); i++)
            {
                Console.WriteLine(string.Join("\t", Enumerable.Range(0, cells.GetLength(1)).Select(j => cells[i, j])));
            }
        }
    }
}
