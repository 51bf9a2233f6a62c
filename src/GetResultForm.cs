/*
 * A Windows Forms dialog lets the user pick saved results from an NVGate connection and write them
 * into the active Excel worksheet. Choosing a project fills the measurement list, and the
 * measurement selection plus the three type check boxes rebuild the candidate list in resListView.
 * Each candidate row holds a caption and a hidden key path that encodes project, measurement,
 * module, process, channel and reference. The add buttons copy rows into exportListView, skipping
 * captions already there, and drag and drop can reorder them. The Excel button re-fetches every
 * queued result by its key and writes a header block in rows 1 to 5 with data from row 6.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using NVDrive;
using Excel = Microsoft.Office.Interop.Excel;

namespace NVGateExcel
{
    public class GetResultForm : Form
    {
        /// <summary>
        /// Connection passed in by the caller and shared by every handler; it is connected in
        /// GetResultForm_Load, so the other handlers rely on that having succeeded.
        /// </summary>
        NVGateManager nvGate;

        private System.ComponentModel.IContainer components = null;
        private ListBox prjListBox;
        private ListBox mesListBox;
        private Label label1;
        private Label label2;
        /// <summary>
        /// Candidate results: column 0 is the caption and column 1, which is zero width, is the key
        /// path parsed by excelButton_Click.
        /// </summary>
        private ListView resListView;
        private Label label3;
        private CheckBox frfCheckBox;
        private CheckBox cohsCheckBox;
        private CheckBox aveSpcCheckBox;
        internal ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Button addButton;
        private Button allAddButton;
        /// <summary>
        /// Export queue, in the order the columns are written to the sheet; it has the same
        /// two-column layout as resListView.
        /// </summary>
        private ListView exportListView;
        private Button clearButton;
        private Button excelButton;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ContextMenuStrip listContextMenuStrip;
        private ToolStripMenuItem Delete;
        private CheckBox xAddCheckBox;
        private CheckBox compCheckBox;

        /// <summary>
        /// InitializeComponent runs first so the controls exist before any handler fires; the
        /// connection is opened later, in Load.
        /// </summary>
        public GetResultForm(NVGateManager nvGate)
        {
            InitializeComponent();
            this.nvGate = nvGate;
        }
        private void GetResultForm_Load(object sender, EventArgs e)
        {
            // Connects to the local host on port 3000. If that fails, the dialog closes, and the
            // return keeps the rest of Load from running.
            if( !nvGate.Connect("127.0.0.1", 3000) )
            {
                MessageBox.Show("NvGateと接続できません。");
                this.Close();
                return;
            }
            string prjList;
            if( !nvGate.GetPrjList(out prjList) )
            {
                MessageBox.Show("プロジェクトの取得に失敗しました。");
                return;
            }

            // Split keeps spaces next to the commas as part of each name, and an empty list yields
            // one empty entry.
            string[] prSplit = prjList.Split(new char[] { ',' });
            prjListBox.Items.AddRange(prSplit);
            // Column 0 is widened for the caption while column 1, the key, stays at its designer
            // width of 0.
            resListView.Columns[0].Width = 300;
            exportListView.Columns[0].Width = 300;

            // Assigning a sorter makes the ListView sort with it; the comparer keeps items in
            // their current positions.
            exportListView.ListViewItemSorter = new ListViewIndexComparer();
        }
        /// <summary>
        /// Orders two items by their current Index, so a sort leaves the existing order unchanged.
        /// </summary>
        private class ListViewIndexComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return ((ListViewItem)x).Index - ((ListViewItem)y).Index;
            }
        }
        private void button1_Click(object sender, EventArgs e)
        {
            exportListView.Items.Remove(exportListView.SelectedItems[0]);
        }

        /// <summary>
        /// The project name comes from prjListBox.Text, the selected item's text, and is read again
        /// each time captions are fetched.
        /// </summary>
        private void prjListBox_SelectedIndexChanged(object sender, EventArgs e)
        {

            mesListBox.Items.Clear();
            string mesList;
            if( !nvGate.GetMesList(prjListBox.Text, out mesList) )
            {
                MessageBox.Show("メジャーの取得に失敗しました。");
            }

            string[] mesSplit = mesList.Split(new char[] { ',' });
            // The returned order is reversed, then the last row is selected, which is the first
            // name in the returned list. Setting SelectedIndex raises
            // mesListBox_SelectedIndexChanged, which fills resListView.
            Array.Reverse(mesSplit);
            mesListBox.Items.AddRange(mesSplit);
            mesListBox.SelectedIndex = mesListBox.Items.Count-1;
        }

        private void mesListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rebuilt from scratch. With several measurements selected, their results are appended
            // in the order they were selected.
            resListView.Items.Clear();
            for (int i = 0; i < mesListBox.SelectedItems.Count; i++)
            {
                GetResultCaption(mesListBox.SelectedItems[i].ToString());
            }
        }


        /// <summary>
        /// Each type check box rebuilds the whole list, because GetResultCaption only adds rows and
        /// has no way to remove the rows of one type.
        /// </summary>
        private void frfCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            resListView.Items.Clear();

            
            for (int i = 0; i < mesListBox.SelectedItems.Count; i++)
            {
                GetResultCaption(mesListBox.SelectedItems[i].ToString());
            }
        }

        /// <summary>
        /// Appends one row per saved result of mesName whose process id matches a checked type: 31
        /// or 32 with frfCheckBox, 33 with cohsCheckBox, 2 with aveSpcCheckBox. A null list adds
        /// nothing.
        /// </summary>
        private void GetResultCaption(string mesName)
        {
            NvResultFormat[] list = nvGate.GetSaveList(mesName, prjListBox.Text);
            if (list != null)
            {
                for (int i = 0; i < list.Length; i++)
                {

                    if (frfCheckBox.Checked && (list[i].ProcessId == 31 || list[i].ProcessId == 32))
                    {
                        // The key is slash-joined. Project P, measurement M, module 5, process 31,
                        // channel 2 and reference 1 give "P/M/5/31/2/1/" followed by the input and
                        // reference names. Export parses the first six fields by position, so they
                        // must stay in this order.
                        string[] frf = new string[] { nvGate.GetSavedResultCap(prjListBox.Text, mesName, list[i].ModuleID, (int)list[i].ProcessId, (int)list[i].ChannelNumber, (int)list[i].ReferenceNumber),	prjListBox.Text + "/" + mesName + "/" + list[i].ModuleID.ToString() + "/" + list[i].ProcessId.ToString() + "/" + list[i].ChannelNumber.ToString() + "/" + list[i].ReferenceNumber.ToString() + "/" + list[i].InputName + "/" + list[i].ReferenceName};
                        ListViewItem lvt = new ListViewItem(frf);
                        resListView.Items.Add(lvt);
                    }
                    else if (cohsCheckBox.Checked && list[i].ProcessId == 33)
                    {
                        string[] cohs = new string[] { nvGate.GetSavedResultCap(prjListBox.Text, mesName, list[i].ModuleID, (int)list[i].ProcessId, (int)list[i].ChannelNumber, (int)list[i].ReferenceNumber), prjListBox.Text + "/" + mesName + "/" + list[i].ModuleID.ToString() + "/" + list[i].ProcessId.ToString() + "/" + list[i].ChannelNumber.ToString() + "/" + list[i].ReferenceNumber.ToString() + "/" + list[i].InputName + "/" + list[i].ReferenceName };
                        ListViewItem lvt = new ListViewItem(cohs);
                        resListView.Items.Add(lvt);

                    }
                    else if (aveSpcCheckBox.Checked && list[i].ProcessId == 2)
                    {
                        string[] ave = new string[] { nvGate.GetSavedResultCap(prjListBox.Text, mesName, list[i].ModuleID, (int)list[i].ProcessId, (int)list[i].ChannelNumber, (int)list[i].ReferenceNumber), prjListBox.Text + "/" + mesName + "/" + list[i].ModuleID.ToString() + "/" + list[i].ProcessId.ToString() + "/" + list[i].ChannelNumber.ToString() + "/" + list[i].ReferenceNumber.ToString() + "/" + list[i].InputName + "/" + list[i].ReferenceName};
                        // Only process 2 rows are de-duplicated, by caption. The list is not
                        // cleared between measurements in one rebuild, so a second measurement's
                        // average spectrum with the same caption is skipped.
                        bool notListed = true;
                        foreach (ListViewItem lvi in resListView.Items)
                        {
                            if (lvi.Text == ave[0])
                            {
                                notListed = false;
                            }
                        }

                        if ( notListed )
                        {
                            ListViewItem lvt = new ListViewItem(ave);
                            resListView.Items.Add(lvt);
                        }
                    }
                }
            }
        }

        private void cohsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            resListView.Items.Clear();

            for (int i = 0; i < mesListBox.SelectedItems.Count; i++)
            {
                GetResultCaption(mesListBox.SelectedItems[i].ToString());
            }
        }

        private void aveSpcCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            resListView.Items.Clear();

            for (int i = 0; i < mesListBox.SelectedItems.Count; i++)
            {
                GetResultCaption(mesListBox.SelectedItems[i].ToString());
            }
        }

        /// <summary>
        /// Copies every candidate row. CheckResListItem sees rows added earlier in the same loop,
        /// so only the first of several equal captions gets through.
        /// </summary>
        private void allAddButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < resListView.Items.Count; i++)
            {
                string[] lvstr = new string[] { resListView.Items[i].SubItems[0].Text, resListView.Items[i].SubItems[1].Text};
                if (CheckResListItem(resListView.Items[i]))
                {
                    exportListView.Items.Add( new ListViewItem(lvstr) );
                }
            }
        }

        /// <summary>
        /// Same as allAddButton_Click, but only for the selected rows, which are then deselected.
        /// </summary>
        private void addButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < resListView.SelectedItems.Count; i++)
            {
                string[] lvstr = new string[] { resListView.SelectedItems[i].SubItems[0].Text, resListView.SelectedItems[i].SubItems[1].Text };

                if (CheckResListItem(resListView.SelectedItems[i]))
                {
                    exportListView.Items.Add(new ListViewItem(lvstr));
                }
            }
            foreach (ListViewItem lvi in resListView.SelectedItems)
            {
                lvi.Selected = false;
            }
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            exportListView.Items.Clear();
        }
        /// <summary>
        /// Two sheet layouts, chosen by xAddCheckBox. Checked, each result gets its own X column.
        /// Unchecked, one X column from the first result is followed by the data columns only.
        /// Complex results use two value columns, either the raw pairs when compCheckBox is checked
        /// or magnitude and degrees. Real results use one.
        /// </summary>
        private void excelButton_Click(object sender, EventArgs e)
        {
            Excel.Worksheet worksheet;
            Excel.Range objRange;
            int col = 1;
            if( xAddCheckBox.Checked )
            {
                object[,] header;
                object[,] value;
                
                // col is the next free sheet column. It grows by 3 for complex and 2 for real
                // results. For example, a process 31 item followed by a process 33 item fills
                // columns 1 to 3, then 4 and 5.
                for(int i=0; i < exportListView.Items.Count; i++)
                {

                    float xStep;
                    

                    // Fields 0 to 5 of the key give project, measurement, module, process, channel
                    // and reference. The names after them are not used here.
                    String[] lvstr = exportListView.Items[i].SubItems[1].Text.Split(new char[] { '/' });
                    string LVcapname = exportListView.Items[i].Text;
                    NvResult LVres = nvGate.GetSavedResult(lvstr[0], lvstr[1], int.Parse(lvstr[2]), int.Parse(lvstr[3]), int.Parse(lvstr[4]), int.Parse(lvstr[5]));
                    // The switch compares the process id as text, so an id outside these four
                    // cases writes nothing and leaves col where it was.
                    switch (lvstr[3])
                    {
                        case "31":
                            // Rows 0 to 4 hold project, caption, type label, column titles and
                            // units, so they map onto sheet rows 1 to 5.
                            header = new object[5, 3];
                            header[0, 0] = lvstr[0];
                            header[1, 0] = LVcapname;
                            header[2, 0] = "伝達関数(H1)";
                            header[3, 0] = "X軸";
                            if( compCheckBox.Checked )
                            {
                                header[3, 1] = "実部";
                                header[3, 2] = "虚部";
                                header[4, 0] = LVres.XREG.UnitName;
                                header[4, 1] = LVres.HEAD.UnitName;
                                header[4, 2] = LVres.HEAD.UnitName;
                            }
                            else
                            {
                                header[3, 1] = "振幅";
                                header[3, 2] = "位相";
                                header[4, 0] = LVres.XREG.UnitName;
                                header[4, 1] = LVres.HEAD.UnitName;
                                header[4, 2] = "Deg";
                            }
                            
                            // The sheet is read again for each item, so the output goes to
                            // whichever sheet is active at that moment. Any existing cells in the
                            // range are overwritten.
                            worksheet = Globals.ThisAddIn.Application.ActiveSheet;
                            // The range has to be exactly 5 by 3 to match the header array
                            // assigned through Value2.
                            objRange = worksheet.Range[worksheet.Cells[1, col], worksheet.Cells[5, col + 2]];
                            objRange.Value2 = header;
                        
                            value = new object[LVres.HEAD.Size, 3];
                            // Spacing between points, assuming Size points spread evenly from
                            // Start to Stop. For example, Start 0, Stop 1000 and Size 401 give
                            // 1000 / 400 = 2.5 per row. The X value written is Start plus the
                            // spacing times j, so row 6 holds Start.
                            xStep = (LVres.XREG.Stop - LVres.XREG.Start) / (LVres.HEAD.Size - 1);

                            // When compCheckBox is checked this refers to CVEC.Data itself, the
                            // raw interleaved real and imaginary pairs. Otherwise the converted
                            // array replaces it.
                            float[] h1AmpPhase = LVres.CVEC.Data;
                            if (compCheckBox.Checked == false)
                            {
                                TransformAmpPhaseSpc(LVres.CVEC.Data, out h1AmpPhase);
                            }

                            // Point j reads elements 2j and 2j+1, so CVEC.Data needs at least
                            // twice HEAD.Size elements.
                            for (int j = 0; j < LVres.HEAD.Size; j++)
                            {
                                value[j, 0] = LVres.XREG.Start + xStep * j;
                                // The "E4" format stores text in the cell, not a number. For
                                // example, 1234.5f becomes "1.2345E+003". The X values stay
                                // numeric.
                                value[j, 1] = h1AmpPhase[2*j].ToString("E4");
                                value[j, 2] = h1AmpPhase[2*j+1].ToString("E4");
                            }
                            // Data starts at row 6, under the header. Size 401 fills rows 6 to
                            // 406.
                            objRange = worksheet.Range[worksheet.Cells[6, col], worksheet.Cells[6 + LVres.HEAD.Size-1, col + 2]];
                            objRange.Value2 = value;
                            col = col + 3;
                            break;
                        // Same steps as case 31, differing only in the type label.
                        case "32":
                            header = new object[5, 3];
                            header[0, 0] = lvstr[0];
                            header[1, 0] = LVcapname;
                            header[2, 0] = "伝達関数(H2)";
                            if( compCheckBox.Checked)
                            {
                                header[3, 0] = "X軸";
                                header[3, 1] = "実部";
                                header[3, 2] = "虚部";
                                header[4, 0] = LVres.XREG.UnitName;
                                header[4, 1] = LVres.HEAD.UnitName;
                                header[4, 2] = LVres.HEAD.UnitName;
                            }
                            else
                            {
                                header[3, 0] = "X軸";
                                header[3, 1] = "振幅";
                                header[3, 2] = "位相";
                                header[4, 0] = LVres.XREG.UnitName;
                                header[4, 1] = LVres.HEAD.UnitName;
                                header[4, 2] = "Deg";
                            }
                            worksheet = Globals.ThisAddIn.Application.ActiveSheet;
                            objRange = worksheet.Range[worksheet.Cells[1, col], worksheet.Cells[5, col + 2]];
                            objRange.Value2 = header;
                        
                            value = new object[LVres.HEAD.Size, 3];
                            xStep = (LVres.XREG.Stop - LVres.XREG.Start) / (LVres.HEAD.Size - 1);

                            float[] h2AmpPhase = LVres.CVEC.Data;
                            if (compCheckBox.Checked == false)
                            {
                                TransformAmpPhaseSpc(LVres.CVEC.Data, out h2AmpPhase);
                            }
                            for (int j = 0; j < LVres.HEAD.Size; j++)
                            {
                                value[j, 0] = LVres.XREG.Start + xStep * j;
                                value[j, 1] = h2AmpPhase[2 * j].ToString("E4");
                                value[j, 2] = h2AmpPhase[2 * j + 1].ToString("E4");
                            }
                            objRange = worksheet.Range[worksheet.Cells[6, col], worksheet.Cells[6 + LVres.HEAD.Size-1, col + 2]];
                            objRange.Value2 = value;
                            col = col + 3;
                            break;
                        // Real result: one value per point is taken from RVEC, giving an X column
                        // and a Y column, each of width 2.
                        case "33":
                            header = new object[5, 2];
                            header[0, 0] = lvstr[0];
                            header[1, 0] = LVcapname;
                            header[2, 0] = "コヒーレンス";
                            header[3, 0] = "X軸";
                            header[3, 1] = "Y軸";
                            header[4, 0] = LVres.XREG.UnitName;
                            header[4, 1] = LVres.HEAD.UnitName;
                            worksheet = Globals.ThisAddIn.Application.ActiveSheet;
                            objRange = worksheet.Range[worksheet.Cells[1, col], worksheet.Cells[5, col + 1]];
                            objRange.Value2 = header;
                        
                            value = new object[LVres.HEAD.Size, 2];
                            xStep = (LVres.XREG.Stop - LVres.XREG.Start) / (LVres.HEAD.Size - 1);
                            for (int j = 0; j < LVres.HEAD.Size; j++)
                            {
                                value[j, 0] = LVres.XREG.Start + xStep * j;
                                value[j, 1] = LVres.RVEC.Data[j].ToString("E4");
                            }
                            objRange = worksheet.Range[worksheet.Cells[6, col], worksheet.Cells[6 + LVres.HEAD.Size - 1, col + 1]];
                            objRange.Value2 = value;
                            col=col+2;
                            break;
                        // Same steps as case 33, with a different type label.
                        case "2":
                            header = new object[5, 2];
                            header[0, 0] = lvstr[0];
                            header[1, 0] = LVcapname;
                            header[2, 0] = "平均スペクトラム";
                            header[3, 0] = "X軸";
                            header[3, 1] = "Y軸";
                            header[4, 0] = LVres.XREG.UnitName;
                            header[4, 1] = LVres.HEAD.UnitName;
                            worksheet = Globals.ThisAddIn.Application.ActiveSheet;
                            objRange = worksheet.Range[worksheet.Cells[1, col], worksheet.Cells[5, col + 1]];
                            objRange.Value2 = header;
                        
                            value = new object[LVres.HEAD.Size, 2];
                            xStep = (LVres.XREG.Stop - LVres.XREG.Start) / (LVres.HEAD.Size - 1);
                            for (int j = 0; j < LVres.HEAD.Size; j++)
                            {
                                value[j, 0] = LVres.XREG.Start + xStep * j;
                                value[j, 1] = LVres.RVEC.Data[j].ToString("E4");
                            }
                            objRange = worksheet.Range[worksheet.Cells[6, col], worksheet.Cells[6 + LVres.HEAD.Size - 1, col + 1]];
                            objRange.Value2 = value;
                            col=col+2;
                            break;
                    }
                    this.Close();
                }
            }
            else
            {

                // The shared X axis is built from the first listed result only, and every result is
                // taken to share that result's X range and point count. With an empty export list
                // nothing is written, as in the per-result layout.
                if (exportListView.Items.Count == 0)
                {
                    return;
                }
                // The first queued item is fetched here only to build the X column; it is fetched
                // again in the loop below for its data.
                String[] lvstr2 = exportListView.Items[0].SubItems[1].Text.Split(new char[]{'/'});
                NvResult res = nvGate.GetSavedResult(lvstr2[0], lvstr2[1], int.Parse(lvstr2[2]), int.Parse(lvstr2[3]), int.Parse(lvstr2[4]), int.Parse(lvstr2[5]));

                float xStep = (res.XREG.Stop - res.XREG.Start) / (res.HEAD.Size - 1);

                object[,] header;
                object[,] value;

                // The X column gets only the title and unit, in rows 4 and 5. Rows 1 to 3 stay
                // empty because that column has no project, caption or type.
                header = new object[2, 1];
                value = new object[res.HEAD.Size, 1];

                header[0, 0] = "X軸";
                header[1, 0] = res.XREG.UnitName;
                worksheet = Globals.ThisAddIn.Application.ActiveSheet;
                objRange = worksheet.Range[worksheet.Cells[4, col], worksheet.Cells[5, col]];
                objRange.Value2 = header;
                for (int j = 0; j < res.HEAD.Size; j++)
                {
                    value[j, 0] = res.XREG.Start + xStep * j;
                }
                objRange = worksheet.Range[worksheet.Cells[6, col], worksheet.Cells[6 + res.HEAD.Size - 1, col]];
                objRange.Value2 = value;
                // Result columns start to the right of the shared X column in column 1. For
                // example, items 31 then 2 fill columns 2 to 3, then 4.
                col = 2;
                for (int i=0; i < exportListView.Items.Count; i++)
                {
                    String[] lvstr = exportListView.Items[i].SubItems[1].Text.Split(new char[] {'/'});
                    string LVcapname = exportListView.Items[i].Text;
                    NvResult LVres = nvGate.GetSavedResult(lvstr[0], lvstr[1], int.Parse(lvstr[2]), int.Parse(lvstr[3]), int.Parse(lvstr[4]), int.Parse(lvstr[5]));
                    switch (lvstr[3])
                    {
                        case "31":
                            header = new object[5, 2];
                            header[0, 0] = lvstr[0];
                            header[1, 0] = LVcapname;
                            header[2, 0] = "伝達関数(H1)";
                            if( compCheckBox.Checked )
                            {
                                header[3, 0] = "実部";
                                header[3, 1] = "虚部";
                                header[4, 0] = LVres.HEAD.UnitName;
                                header[4, 1] = LVres.HEAD.UnitName;
                            }
                            else
                            {
                                header[3, 0] = "振幅";
                                header[3, 1] = "位相";
                                header[4, 0] = LVres.HEAD.UnitName;
                                header[4, 1] = "Deg";
                            }

                            worksheet = Globals.ThisAddIn.Application.ActiveSheet;
                            objRange = worksheet.Range[worksheet.Cells[1, col], worksheet.Cells[5, col + 1]];
                            objRange.Value2 = header;
                        
                            value = new object[LVres.HEAD.Size, 2];

                            // As in the per-result layout, this is either the raw pairs or
                            // magnitude and phase, but no X column is written beside it.
                            float[] h1AmpPhase = LVres.CVEC.Data;
                            if (compCheckBox.Checked == false)
                            {
                                TransformAmpPhaseSpc(LVres.CVEC.Data, out h1AmpPhase);
                            }
                            
                            for (int j = 0; j < LVres.HEAD.Size; j++)
                            {
                                value[j, 0] = h1AmpPhase[2 * j].ToString("E4");
                                value[j, 1] = h1AmpPhase[2 * j + 1].ToString("E4");
                            }
                            // Rows line up with the shared X column only by row number, starting
                            // at row 6.
                            objRange = worksheet.Range[worksheet.Cells[6, col], worksheet.Cells[6 + LVres.HEAD.Size-1, col + 1]];
                            objRange.Value2 = value;
                            col = col + 2;
                            break;
                        case "32":
                            header = new object[5, 2];
                            header[0, 0] = lvstr[0];
                            header[1, 0] = LVcapname;
                            header[2, 0] = "伝達関数(H2)";
                            if( compCheckBox.Checked )
                            {
                                header[3, 0] = "実部";
                                header[3, 1] = "虚部";
                                header[4, 0] = LVres.HEAD.UnitName;
                                header[4, 1] = LVres.HEAD.UnitName;
                            }
                            else
                            {
                                header[3, 0] = "振幅";
                                header[3, 1] = "位相";
                                header[4, 0] = LVres.HEAD.UnitName;
                                header[4, 1] = "Deg";
                            }
                            
                            worksheet = Globals.ThisAddIn.Application.ActiveSheet;
                            objRange = worksheet.Range[worksheet.Cells[1, col], worksheet.Cells[5, col + 1]];
                            objRange.Value2 = header;
                        
                            value = new object[LVres.HEAD.Size, 2];
                            float[] h2AmpPhase = LVres.CVEC.Data;
                            if (compCheckBox.Checked == false)
                            {
                                TransformAmpPhaseSpc(LVres.CVEC.Data, out h2AmpPhase);
                            }

                            for (int j = 0; j < LVres.HEAD.Size; j++)
                            {
                                value[j, 0] = h2AmpPhase[2 * j].ToString("E4");
                                value[j, 1] = h2AmpPhase[2 * j + 1].ToString("E4");
                            }
                            objRange = worksheet.Range[worksheet.Cells[6, col], worksheet.Cells[6 + LVres.HEAD.Size-1, col + 1]];
                            objRange.Value2 = value;
                            col = col + 2;
                            break;
                        case "33":
                            // A real result takes a single column here: the title in row 4 and the
                            // unit in row 5.
                            header = new object[5, 1];
                            header[0, 0] = lvstr[0];
                            header[1, 0] = LVcapname;
                            header[2, 0] = "コヒーレンス";
                            header[3, 0] = "Y軸";
                            header[4, 0] = LVres.HEAD.UnitName;
                            worksheet = Globals.ThisAddIn.Application.ActiveSheet;
                            objRange = worksheet.Range[worksheet.Cells[1, col], worksheet.Cells[5, col]];
                            objRange.Value2 = header;
                            value = new object[LVres.HEAD.Size, 1];
                            for (int j = 0; j < LVres.HEAD.Size; j++)
                            {
                                value[j, 0] = LVres.RVEC.Data[j].ToString("E4");
                            }
                            objRange = worksheet.Range[worksheet.Cells[6, col], worksheet.Cells[6 + LVres.HEAD.Size-1, col]];
                            objRange.Value2 = value;
                            col++;
                            break;
                        case "2":
                            header = new object[5, 1];
                            header[0, 0] = lvstr[0];
                            header[1, 0] = LVcapname;
                            header[2, 0] = "平均スペクトラム";
                            header[3, 0] = "Y軸";
                            header[4, 0] = LVres.HEAD.UnitName;
                            worksheet = Globals.ThisAddIn.Application.ActiveSheet;
                            objRange = worksheet.Range[worksheet.Cells[1, col], worksheet.Cells[5, col]];
                            objRange.Value2 = header;
                        
                            value = new object[LVres.HEAD.Size, 1];
                            for (int j = 0; j < LVres.HEAD.Size; j++)
                            {
                                value[j, 0] = LVres.RVEC.Data[j].ToString("E4");
                            }
                            objRange = worksheet.Range[worksheet.Cells[6, col], worksheet.Cells[6 + LVres.HEAD.Size - 1, col]];
                            objRange.Value2 = value;
                            col++;
                            break;
                    }
                    this.Close();
                }
            }

        }




        private void exportListView_MouseClick(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Removes every selected row. foreach runs over a snapshot collection that Items.Remove
        /// updates, so several rows can be deleted at once.
        /// </summary>
        private void Delete_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem lvt in exportListView.SelectedItems)
            {
                exportListView.Items.Remove(lvt);
            }
        }

        private void exportListView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Only a single selected item can be dragged; with several selected the drag does not
            // start.
            if (exportListView.SelectedItems.Count > 1) return;
            // The ListViewItem itself is the drag data, which is what the DragEnter type check and
            // DragDrop's GetData look for.
            exportListView.DoDragDrop(e.Item, DragDropEffects.Move);
        }

        private void exportListView_DragEnter(object sender, DragEventArgs e)
        {
            // Only an item of this list can be dropped; other data, such as a file, is refused.
            e.Effect = e.Data.GetDataPresent(typeof(ListViewItem)) ? e.AllowedEffect : DragDropEffects.None;
        }

        private void exportListView_DragDrop(object sender, DragEventArgs e)
        {
            // This index is the insertion mark that exportListView_DragOver set. It is -1 when the
            // pointer was not near any item.
            int dropIndex = this.exportListView.InsertionMark.Index;
            // マウスがドラッグされている位置を取得
            if (dropIndex == -1)
                return;
            
            //つかんだアイテムが後ろにいくとき
            if (exportListView.InsertionMark.AppearsAfterItem)
            {
                dropIndex++;
            }

            ListViewItem itm = (ListViewItem)e.Data.GetData(typeof(ListViewItem));


            // Insert a copy at the target before removing the original. The same item cannot sit
            // in the list twice, and inserting first keeps dropIndex valid. If the original was
            // above it, its removal shifts the copy up into the slot just before the original
            // target.
            this.exportListView.Items.Insert(dropIndex, (ListViewItem)itm.Clone());
            this.exportListView.Items.Remove(itm);

        }

        private void exportListView_DragOver(object sender, DragEventArgs e)
        {
            // Drag events report screen coordinates, so the point is converted to client
            // coordinates before hit testing.
            Point targetPoint = exportListView.PointToClient(new Point(e.X, e.Y));
            //マウスがドラッグされている位置からインデックス番号を取得
            int targetIndex = exportListView.InsertionMark.NearestIndex(targetPoint);
            //マウスがドロップされている項目が見つかった時
            if (targetIndex > -1)
            {
                //特定の位置までドラッグしたら移動
                Rectangle itemBounds = exportListView.GetItemRect(targetIndex);
                // The rows are stacked vertically, so the mark goes after the item when the
                // pointer is below the vertical middle of that item's bounds, and before it
                // otherwise.
                if ((targetPoint.Y > itemBounds.Top + (itemBounds.Height / 2)))
                {
                    this.exportListView.InsertionMark.AppearsAfterItem = true;
                }
                else
                {
                    this.exportListView.InsertionMark.AppearsAfterItem = false;
                }
            }
            //ドロップ先のマークを表示させる
            this.exportListView.InsertionMark.Index = targetIndex;
        }

        private void exportListView_DragLeave(object sender, EventArgs e)
        {
            // Hides the insertion mark when the pointer leaves the list during a drag.
            this.exportListView.InsertionMark.Index = -1;
        }

        /// <summary>
        /// Converts interleaved (real, imaginary) pairs into (magnitude, phase in degrees), in the
        /// same slots. For example, (3, 4) becomes (5, about 53.13), and (0, -1) becomes (1, -90).
        /// Atan2 keeps the phase between -180 and 180. With an odd length the last slot stays 0.
        /// </summary>
        private void TransformAmpPhaseSpc(float[] data, out float[] ampPhase)
        {
            ampPhase = new float[data.Length];

            for (int i = 0; i < data.Length/2; i++)
            {
                ampPhase[2 * i] = (float)Math.Sqrt(data[2 * i] * data[2 * i] + data[2 * i + 1] * data[2 * i + 1]);
                ampPhase[2 * i + 1] = (float)(Math.Atan2(data[2 * i + 1], data[2 * i]) * 180 / Math.PI);
            }
        }

        /// <summary>
        /// Returns false when any queued item has the same caption, compared by exact text. Two
        /// results with different keys but equal captions therefore count as duplicates. An empty
        /// queue returns true.
        /// </summary>
        private bool CheckResListItem( ListViewItem lvt )
        {
            foreach (ListViewItem lvi in exportListView.Items)
            {
                if (lvt.Text == lvi.Text)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The components container holds the context menu strip created with it in
        /// InitializeComponent, so disposing the container releases that menu too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires the events. The ID columns are zero width, which hides the
        /// key paths. frfCheckBox starts checked, so at first only process 31 and 32 results are
        /// listed. xAddCheckBox and compCheckBox have no handlers and are only read when exporting.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GetResultForm));
            this.prjListBox = new System.Windows.Forms.ListBox();
            this.mesListBox = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.resListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.label3 = new System.Windows.Forms.Label();
            this.frfCheckBox = new System.Windows.Forms.CheckBox();
            this.cohsCheckBox = new System.Windows.Forms.CheckBox();
            this.aveSpcCheckBox = new System.Windows.Forms.CheckBox();
            this.exportListView = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.listContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.clearButton = new System.Windows.Forms.Button();
            this.excelButton = new System.Windows.Forms.Button();
            this.allAddButton = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.xAddCheckBox = new System.Windows.Forms.CheckBox();
            this.compCheckBox = new System.Windows.Forms.CheckBox();
            this.listContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // prjListBox
            // 
            this.prjListBox.FormattingEnabled = true;
            this.prjListBox.ItemHeight = 12;
            this.prjListBox.Location = new System.Drawing.Point(12, 26);
            this.prjListBox.Name = "prjListBox";
            this.prjListBox.Size = new System.Drawing.Size(329, 88);
            this.prjListBox.TabIndex = 0;
            this.prjListBox.SelectedIndexChanged += new System.EventHandler(this.prjListBox_SelectedIndexChanged);
            // 
            // mesListBox
            // 
            this.mesListBox.FormattingEnabled = true;
            this.mesListBox.ItemHeight = 12;
            this.mesListBox.Location = new System.Drawing.Point(13, 138);
            this.mesListBox.Name = "mesListBox";
            this.mesListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.mesListBox.Size = new System.Drawing.Size(328, 88);
            this.mesListBox.TabIndex = 1;
            this.mesListBox.SelectedIndexChanged += new System.EventHandler(this.mesListBox_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 12);
            this.label1.TabIndex = 3;
            this.label1.Text = "プロジェクト";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 121);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "メジャー";
            // 
            // resListView
            // 
            this.resListView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.resListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.resListView.Location = new System.Drawing.Point(13, 263);
            this.resListView.Name = "resListView";
            this.resListView.Size = new System.Drawing.Size(329, 193);
            this.resListView.TabIndex = 5;
            this.resListView.UseCompatibleStateImageBehavior = false;
            this.resListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "結果";
            this.columnHeader1.Width = 120;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "ID";
            this.columnHeader2.Width = 0;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 241);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 12);
            this.label3.TabIndex = 6;
            this.label3.Text = "結果";
            // 
            // frfCheckBox
            // 
            this.frfCheckBox.AutoSize = true;
            this.frfCheckBox.Checked = true;
            this.frfCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.frfCheckBox.Location = new System.Drawing.Point(16, 464);
            this.frfCheckBox.Name = "frfCheckBox";
            this.frfCheckBox.Size = new System.Drawing.Size(72, 16);
            this.frfCheckBox.TabIndex = 7;
            this.frfCheckBox.Text = "伝達関数";
            this.frfCheckBox.UseVisualStyleBackColor = true;
            this.frfCheckBox.CheckedChanged += new System.EventHandler(this.frfCheckBox_CheckedChanged);
            // 
            // cohsCheckBox
            // 
            this.cohsCheckBox.AutoSize = true;
            this.cohsCheckBox.Location = new System.Drawing.Point(94, 464);
            this.cohsCheckBox.Name = "cohsCheckBox";
            this.cohsCheckBox.Size = new System.Drawing.Size(77, 16);
            this.cohsCheckBox.TabIndex = 8;
            this.cohsCheckBox.Text = "コヒーレンス";
            this.cohsCheckBox.UseVisualStyleBackColor = true;
            this.cohsCheckBox.CheckedChanged += new System.EventHandler(this.cohsCheckBox_CheckedChanged);
            // 
            // aveSpcCheckBox
            // 
            this.aveSpcCheckBox.AutoSize = true;
            this.aveSpcCheckBox.Location = new System.Drawing.Point(177, 464);
            this.aveSpcCheckBox.Name = "aveSpcCheckBox";
            this.aveSpcCheckBox.Size = new System.Drawing.Size(70, 16);
            this.aveSpcCheckBox.TabIndex = 9;
            this.aveSpcCheckBox.Text = "平均SPC";
            this.aveSpcCheckBox.UseVisualStyleBackColor = true;
            this.aveSpcCheckBox.CheckedChanged += new System.EventHandler(this.aveSpcCheckBox_CheckedChanged);
            // 
            // exportListView
            // 
            this.exportListView.AllowDrop = true;
            this.exportListView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.exportListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
            this.exportListView.ContextMenuStrip = this.listContextMenuStrip;
            this.exportListView.Location = new System.Drawing.Point(366, 26);
            this.exportListView.Name = "exportListView";
            this.exportListView.Size = new System.Drawing.Size(315, 403);
            this.exportListView.TabIndex = 13;
            this.exportListView.UseCompatibleStateImageBehavior = false;
            this.exportListView.View = System.Windows.Forms.View.Details;
            this.exportListView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.exportListView_ItemDrag);
            this.exportListView.DragDrop += new System.Windows.Forms.DragEventHandler(this.exportListView_DragDrop);
            this.exportListView.DragEnter += new System.Windows.Forms.DragEventHandler(this.exportListView_DragEnter);
            this.exportListView.DragOver += new System.Windows.Forms.DragEventHandler(this.exportListView_DragOver);
            this.exportListView.DragLeave += new System.EventHandler(this.exportListView_DragLeave);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "結果";
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "ID";
            this.columnHeader4.Width = 0;
            // 
            // listContextMenuStrip
            // 
            this.listContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Delete});
            this.listContextMenuStrip.Name = "listContextMenuStrip";
            this.listContextMenuStrip.Size = new System.Drawing.Size(185, 26);
            // 
            // Delete
            // 
            this.Delete.Name = "Delete";
            this.Delete.Size = new System.Drawing.Size(184, 22);
            this.Delete.Text = "選択した項目を削除";
            this.Delete.Click += new System.EventHandler(this.Delete_Click);
            // 
            // clearButton
            // 
            this.clearButton.Location = new System.Drawing.Point(459, 435);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(86, 23);
            this.clearButton.TabIndex = 14;
            this.clearButton.Text = "クリア";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // excelButton
            // 
            this.excelButton.Location = new System.Drawing.Point(366, 435);
            this.excelButton.Name = "excelButton";
            this.excelButton.Size = new System.Drawing.Size(87, 23);
            this.excelButton.TabIndex = 15;
            this.excelButton.Text = "エクセルへ";
            this.excelButton.UseVisualStyleBackColor = true;
            this.excelButton.Click += new System.EventHandler(this.excelButton_Click);
            // 
            // allAddButton
            // 
            this.allAddButton.Image = global::NVGateExcel.Properties.Resources.allAdd;
            this.allAddButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.allAddButton.Location = new System.Drawing.Point(65, 234);
            this.allAddButton.Name = "allAddButton";
            this.allAddButton.Size = new System.Drawing.Size(84, 23);
            this.allAddButton.TabIndex = 12;
            this.allAddButton.Text = "全て追加";
            this.allAddButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.allAddButton.UseVisualStyleBackColor = true;
            this.allAddButton.Click += new System.EventHandler(this.allAddButton_Click);
            // 
            // addButton
            // 
            this.addButton.Image = global::NVGateExcel.Properties.Resources.add;
            this.addButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.addButton.Location = new System.Drawing.Point(163, 234);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(84, 24);
            this.addButton.TabIndex = 11;
            this.addButton.Text = "追加";
            this.addButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // xAddCheckBox
            // 
            this.xAddCheckBox.AutoSize = true;
            this.xAddCheckBox.Location = new System.Drawing.Point(366, 465);
            this.xAddCheckBox.Name = "xAddCheckBox";
            this.xAddCheckBox.Size = new System.Drawing.Size(130, 16);
            this.xAddCheckBox.TabIndex = 16;
            this.xAddCheckBox.Text = "データごとにX軸を出力";
            this.xAddCheckBox.UseVisualStyleBackColor = true;
            // 
            // compCheckBox
            // 
            this.compCheckBox.AutoSize = true;
            this.compCheckBox.Location = new System.Drawing.Point(515, 464);
            this.compCheckBox.Name = "compCheckBox";
            this.compCheckBox.Size = new System.Drawing.Size(78, 16);
            this.compCheckBox.TabIndex = 17;
            this.compCheckBox.Text = "実部/虚部";
            this.compCheckBox.UseVisualStyleBackColor = true;
            // 
            // GetResultForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(696, 491);
            this.Controls.Add(this.compCheckBox);
            this.Controls.Add(this.xAddCheckBox);
            this.Controls.Add(this.excelButton);
            this.Controls.Add(this.clearButton);
            this.Controls.Add(this.exportListView);
            this.Controls.Add(this.allAddButton);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.aveSpcCheckBox);
            this.Controls.Add(this.cohsCheckBox);
            this.Controls.Add(this.frfCheckBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.resListView);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mesListBox);
            this.Controls.Add(this.prjListBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GetResultForm";
            this.Text = "伝達関数を取得";
            this.Load += new System.EventHandler(this.GetResultForm_Load);
            this.listContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }


    }

}
