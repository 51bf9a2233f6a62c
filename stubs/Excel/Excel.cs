// Stand-in for Excel (Microsoft.Office.Interop.Excel): a host program, not rebuilt. One worksheet
// whose cells are kept in memory, with only the members that the add-in and its host call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Worksheet ActiveSheet { get; } = new Worksheet();
    }

    public class Worksheet
    {
        internal readonly Dictionary<(int Row, int Column), object> values = new Dictionary<(int Row, int Column), object>();

        public Range Cells
        {
            get { return new Range(this, 1, 1, int.MaxValue, int.MaxValue); }
        }

        public Range Range
        {
            get { return Cells; }
        }

        // The block from A1 to the last filled row and column.
        public Range UsedRange
        {
            get
            {
                return new Range(this, 1, 1, values.Keys.Select(k => k.Row).DefaultIfEmpty(1).Max(), values.Keys.Select(k => k.Column).DefaultIfEmpty(1).Max());
            }
        }
    }

    public class Range
    {
        readonly Worksheet sheet;
        readonly int top;
        readonly int left;
        readonly int bottom;
        readonly int right;

        internal Range(Worksheet sheet, int top, int left, int bottom, int right)
        {
            this.sheet = sheet;
            this.top = top;
            this.left = left;
            this.bottom = bottom;
            this.right = right;
        }

        // One cell, counted from this range's top left cell, both from 1.
        public Range this[int row, int column]
        {
            get { return new Range(sheet, top + row - 1, left + column - 1, top + row - 1, left + column - 1); }
        }

        // The block whose corners are the two cells.
        public Range this[Range cell1, Range cell2]
        {
            get
            {
                return new Range(sheet, Math.Min(cell1.top, cell2.top), Math.Min(cell1.left, cell2.left), Math.Max(cell1.bottom, cell2.bottom), Math.Max(cell1.right, cell2.right));
            }
        }

        // The range's values as a 2-D array, [0, 0] being the top left cell; a set writes such an
        // array into the cells from the top left one, and an empty (null) entry clears its cell.
        public object Value2
        {
            get
            {
                object[,] block = new object[bottom - top + 1, right - left + 1];
                for (int i = 0; i < block.GetLength(0); i++)
                {
                    for (int j = 0; j < block.GetLength(1); j++)
                    {
                        object value;
                        sheet.values.TryGetValue((top + i, left + j), out value);
                        block[i, j] = value;
                    }
                }
                return block;
            }
            set
            {
                object[,] block = (object[,])value;
                for (int i = 0; i < block.GetLength(0); i++)
                {
                    for (int j = 0; j < block.GetLength(1); j++)
                    {
                        if (block[i, j] == null)
                        {
                            sheet.values.Remove((top + i, left + j));
                        }
                        else
                        {
                            sheet.values[(top + i, left + j)] = block[i, j];
                        }
                    }
                }
            }
        }
    }
}
