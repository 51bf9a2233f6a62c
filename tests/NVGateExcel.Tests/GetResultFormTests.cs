using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Analyzer;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace NVGateExcel.Tests
{
    // Each test opens the dialog through the add-in's command, on the Excel stand-in, with the
    // analyzer stand-in serving a folder written here.
    public class GetResultFormTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, and it runs
        /// one class's tests one at a time, so only one server holds port 3000 at once.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        AnalyzerServer analyzer;
        /// <summary>
        /// Not readonly: the export test replaces it so that its second export starts on an empty
        /// sheet.
        /// </summary>
        Excel.Application excel = new Excel.Application();
        /// <summary>
        /// The number of forms other than the dialog that the timer closed, summed over every Run
        /// of the current test.
        /// </summary>
        int messageBoxes;

        public GetResultFormTests()
        {
            // H1 is module 1, process 31, channel 2 and reference 1; its points "3 4" and "0 1"
            // are complex, re then im, while Coh and Spc hold one value a point.
            Save("P1", "M1", "1.txt", "H1", "1", "31", "2", "1", "Acc", "Force", "Hz", "0", "10", "g/N", "3 4", "0 1");
            Save("P1", "M1", "2.txt", "H2", "1", "32", "2", "1", "Acc", "Force", "Hz", "0", "10", "g/N", "1 2", "3 4");
            Save("P1", "M1", "3.txt", "Coh", "1", "33", "2", "1", "Acc", "Force", "Hz", "0", "10", "-", "1", "0.5");
            Save("P1", "M1", "4.txt", "Spc", "1", "2", "1", "0", "Force", "", "Hz", "0", "10", "N", "2", "1");
            Save("P1", "M2", "1.txt", "H1 M2", "1", "31", "2", "1", "Acc", "Force", "Hz", "0", "10", "g/N", "1 0", "1 0");
            // Spc is in both measurements, so the filter test can check that selecting both lists
            // it once.
            Save("P1", "M2", "4.txt", "Spc", "1", "2", "1", "0", "Force", "", "Hz", "0", "10", "N", "4", "3");
            // P2 holds only an empty measurement, so the project list has a second entry that has
            // no results.
            Directory.CreateDirectory(Path.Combine(folder, "P2", "M3"));
            StartAnalyzer(folder);
        }

        public void Dispose()
        {
            analyzer.Stop();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void OpeningListsTheProjectsAndShowsWhyItCannot()
        {
            Run(form => Assert.Equal(new[] { "P1", "P2" }, List(form, "prjListBox").Items.Cast<string>()));
            Assert.Equal(0, messageBoxes);

            analyzer.Stop();
            // The folder does not exist, so Directory.GetDirectories throws
            // DirectoryNotFoundException, an IOException, and the server replies ERR; the dialog
            // still opens, with an empty list, after one message box.
            StartAnalyzer(Path.Combine(folder, "missing"));
            bool stayedOpen = false;
            Run(form => stayedOpen = List(form, "prjListBox").Items.Count == 0);
            Assert.True(stayedOpen);
            Assert.Equal(1, messageBoxes);

            analyzer.Stop();
            // No listener means the connection is refused: there is one more box, and the dialog
            // must not open.
            Run(form => Assert.Fail("The dialog opened without an analyzer."));
            Assert.Equal(2, messageBoxes);
        }

        [Fact]
        public void PickingAProjectListsItsMeasurementsReversedAndTheFirstOnesResults()
        {
            Run(form =>
            {
                List(form, "prjListBox").SelectedIndex = 0;
                Assert.Equal(new[] { "M2", "M1" }, List(form, "mesListBox").Items.Cast<string>());
                Assert.Equal(new[] { "M1" }, List(form, "mesListBox").SelectedItems.Cast<string>());
                // Coh and Spc are left out while their check boxes are unchecked.
                Assert.Equal(new[] { "H1", "H2" }, Captions(form, "resListView"));
            });
        }

        [Fact]
        public void TheCheckBoxesFilterTheResultsAndAnAveragedSpectrumIsListedOnce()
        {
            Run(form =>
            {
                List(form, "prjListBox").SelectedIndex = 0;
                Control<CheckBox>(form, "cohsCheckBox").Checked = true;
                Assert.Equal(new[] { "H1", "H2", "Coh" }, Captions(form, "resListView"));
                Control<CheckBox>(form, "frfCheckBox").Checked = false;
                Assert.Equal(new[] { "Coh" }, Captions(form, "resListView"));
                // With FRFs off, selecting M2 as well adds its Spc, which is listed once even
                // though both measurements hold one, and H1 M2 stays out.
                Control<CheckBox>(form, "aveSpcCheckBox").Checked = true;
                List(form, "mesListBox").SetSelected(0, true);
                Assert.Equal(new[] { "Spc", "Coh" }, Captions(form, "resListView"));
            });
        }

        [Fact]
        public void AddingTakesTheSelectedOrAllResultsAndRefusesACaptionAlreadyListed()
        {
            Run(form =>
            {
                List(form, "prjListBox").SelectedIndex = 0;
                ListView results = Control<ListView>(form, "resListView");
                // Item 1 is H2. Adding all afterwards brings only H1, because H2's caption is
                // already listed.
                results.Items[1].Selected = true;
                Control<Button>(form, "addButton").PerformClick();
                Assert.Equal(new[] { "H2" }, Captions(form, "exportListView"));
                Assert.Empty(results.SelectedItems);
                Control<Button>(form, "allAddButton").PerformClick();
                Assert.Equal(new[] { "H2", "H1" }, Captions(form, "exportListView"));
            });
        }

        [Fact]
        public void TheExportListDeletesClearsAndReordersByDragAndDrop()
        {
            Run(form =>
            {
                List(form, "prjListBox").SelectedIndex = 0;
                Control<CheckBox>(form, "cohsCheckBox").Checked = true;
                Control<Button>(form, "allAddButton").PerformClick();
                ListView export = Control<ListView>(form, "exportListView");

                // The list is H1, H2, Coh here. Mark 0 before puts Coh first; mark 1 after then
                // puts Coh, now item 0, behind H1; mark -1 means no mark, so the order stays.
                Drop(export, export.Items[2], 0, false);
                Assert.Equal(new[] { "Coh", "H1", "H2" }, Captions(form, "exportListView"));
                Drop(export, export.Items[0], 1, true);
                Assert.Equal(new[] { "H1", "Coh", "H2" }, Captions(form, "exportListView"));
                Drop(export, export.Items[0], -1, true);
                Assert.Equal(new[] { "H1", "Coh", "H2" }, Captions(form, "exportListView"));

                // Items 0 and 2 are H1 and H2; Delete removes both selected items and leaves Coh.
                export.Items[0].Selected = true;
                export.Items[2].Selected = true;
                export.ContextMenuStrip.Items["Delete"].PerformClick();
                Assert.Equal(new[] { "Coh" }, Captions(form, "exportListView"));
                Control<Button>(form, "clearButton").PerformClick();
                Assert.Empty(export.Items);
            });
        }

        [Fact]
        public void ExportWritesABlockPerResultInBothLayouts()
        {
            Run(form => Control<Button>(form, "excelButton").PerformClick());
            // Nothing is written, and the empty sheet's UsedRange is the single null cell A1,
            // which Sheet prints as one empty row.
            Assert.Equal("\n", Sheet());

            // For H1 and Coh, each result gets its own X column, and H1 gets amplitude and phase:
            // 3+4i gives 5 and atan2(4, 3) = 53.13 degrees, and 0+1i gives 1 and 90. The file's
            // start 0 and stop 10 appear as the two X values.
            Run(form => Export(form, true, false, 0, 2));
            Assert.Equal(
                "P1\t\t\tP1\t\n" +
                "H1\t\t\tCoh\t\n" +
                "伝達関数(H1)\t\t\tコヒーレンス\t\n" +
                "X軸\t振幅\t位相\tX軸\tY軸\n" +
                "Hz\tg/N\tDeg\tHz\t-\n" +
                "0\t5.0000E+000\t5.3130E+001\t0\t1.0000E+000\n" +
                "10\t1.0000E+000\t9.0000E+001\t10\t5.0000E-001\n", Sheet());

            excel = new Excel.Application();
            // For H2 and Spc, one X column in A is shared; H2's re and im pairs "1 2" and "3 4" go
            // in as they are, and Spc, which is not complex, gets one Y column.
            Run(form => Export(form, false, true, 1, 3));
            Assert.Equal(
                "\tP1\t\tP1\n" +
                "\tH2\t\tSpc\n" +
                "\t伝達関数(H2)\t\t平均スペクトラム\n" +
                "X軸\t実部\t虚部\tY軸\n" +
                "Hz\tg/N\tg/N\tN\n" +
                "0\t1.0000E+000\t2.0000E+000\t2.0000E+000\n" +
                "10\t3.0000E+000\t4.0000E+000\t1.0000E+000\n", Sheet());
        }

        // Exports two of M1's results (H1, H2, Coh, Spc) with the layout's two check boxes.
        static void Export(GetResultForm form, bool xPerResult, bool realImaginary, int first, int second)
        {
            // M1 comes up selected, so with both boxes checked the list reads H1, H2, Coh, Spc,
            // and first and second index into that order.
            List(form, "prjListBox").SelectedIndex = 0;
            Control<CheckBox>(form, "cohsCheckBox").Checked = true;
            Control<CheckBox>(form, "aveSpcCheckBox").Checked = true;
            ListView results = Control<ListView>(form, "resListView");
            results.Items[first].Selected = true;
            results.Items[second].Selected = true;
            Control<Button>(form, "addButton").PerformClick();
            Control<CheckBox>(form, "xAddCheckBox").Checked = xPerResult;
            Control<CheckBox>(form, "compCheckBox").Checked = realImaginary;
            Control<Button>(form, "excelButton").PerformClick();
        }

        // Drops the item as the list does at the end of a drag, with the insertion mark where
        // DragOver left it.
        static void Drop(ListView list, ListViewItem item, int markIndex, bool afterItem)
        {
            list.InsertionMark.Index = markIndex;
            list.InsertionMark.AppearsAfterItem = afterItem;
            // OnDragDrop is protected, so it is called by reflection; it raises the list's
            // DragDrop event with the item in a DataObject and Move both allowed and chosen.
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list,
                new object[] { new DragEventArgs(new DataObject(item), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move) });
        }

        // Runs the add-in's command and drives the dialog once it shows. A message box is closed as
        // a user would, and the dialog too if it is still open after the drive.
        void Run(Action<GetResultForm> drive)
        {
            Exception failure = null;
            bool driven = false;
            // A WinForms timer ticks on this thread's message loop, which ShowDialog and any
            // message box keep pumping, so ticks keep firing while GetResult blocks below.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    Form[] boxes = Application.OpenForms.Cast<Form>().Where(f => !(f is GetResultForm)).ToArray();
                    foreach (Form box in boxes)
                    {
                        box.Close();
                    }
                    messageBoxes += boxes.Length;
                    // Under Mono the dialog is visible while its Load runs, so a tick that met a
                    // message box may still be inside Load.
                    GetResultForm form = Application.OpenForms.OfType<GetResultForm>().FirstOrDefault(f => f.Visible);
                    if (form != null && !driven && boxes.Length == 0)
                    {
                        // After the first drive, later ticks, which run until GetResult returns,
                        // never drive again.
                        driven = true;
                        try
                        {
                            drive(form);
                        }
                        catch (Exception exception)
                        {
                            // The exception is kept rather than thrown out of the Tick handler, so
                            // the dialog still closes, GetResult returns, and the test sees it
                            // below.
                            failure = exception;
                        }
                        form.Close();
                    }
                };
                timer.Start();
                new ThisAddIn(excel).GetResult();
            }
            if (failure != null)
            {
                // Rethrown with its original stack trace. If the dialog never opened, drive never
                // ran and failure is still null.
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        void StartAnalyzer(string savedResults)
        {
            // The field holds only the latest server, the one that Dispose stops.
            analyzer = new AnalyzerServer(savedResults, 3000);
            analyzer.Start();
        }

        void Save(string project, string measurement, string file, params string[] lines)
        {
            Directory.CreateDirectory(Path.Combine(folder, project, measurement));
            File.WriteAllLines(Path.Combine(folder, project, measurement, file), lines);
        }

        string Sheet()
        {
            // The range runs from A1 to the last filled row and column; an unfilled cell is null,
            // which string.Join writes as an empty field, hence the runs of tabs in the expected
            // sheets.
            object[,] cells = (object[,])excel.ActiveSheet.UsedRange.Value2;
            return string.Concat(Enumerable.Range(0, cells.GetLength(0))
                .Select(i => string.Join("\t", Enumerable.Range(0, cells.GetLength(1)).Select(j => cells[i, j])) + "\n"));
        }

        static T Control<T>(Form form, string name) where T : Control
        {
            // Controls[name] searches only the form's direct children by Name; if no such control
            // exists, the result is null.
            return (T)form.Controls[name];
        }

        static ListBox List(Form form, string name)
        {
            return Control<ListBox>(form, name);
        }

        static string[] Captions(Form form, string name)
        {
            return Control<ListView>(form, name).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }
    }
}
