using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using System.IO;

namespace TalvoNix.JobServices
{
    [Serializable]
    public class BlockSelectionInfo
    {
        private int mRows;
        private int mColumns;

        public BlockSelectionInfo(int rows, int columns)
        {
            this.mRows = rows;
            this.mColumns = columns;
        }

        #region Block copy with new parser

        /// <summary>
        /// Gets the rows from the clipboard
        /// But checks that all the rows have the same number of columns
        /// as a defence against bad excel copying.
        /// </summary>
        /// <param name="block">As directly from the clipboard</param>
        /// <returns>null or a list of rows where each row is an array.</returns>
        public static List<string[]> GetRealRows(string block)
        {
            // Stays null for null or empty input, so callers get null rather than an empty list.
            List<string[]> result = null;

            try
            {
                if (block != null && block.Length > 0)
                {
                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(block)))
                    {
                        using (TextFieldParser2 parser = new TextFieldParser2(ms))
                        {
                            // Tab-separated, as spreadsheets place copied cells on the clipboard;
                            // quoted fields may hold tabs and line breaks.
                            parser.Delimiters = new string[] { "\t" };
                            parser.HasFieldsEnclosedInQuotes = true;
                            result = new List<string[]>();
                            string[] fields;
                            while ((fields = parser.ReadFields()) != null)
                            {
                                result.Add(fields);
                            }
                        }
                    }
                    // See if it has consistent number of columns
                    // This is due to a bug in Excel QA 2008 wher it puts in spaces for empty columns.
                    int columns = 0;
                    // All rows must match the first row's field count; one uneven row rejects the
                    // whole block with null. For example 3, 3, 2 fields returns null.
                    foreach (string[] row in result)
                    {
                        if (columns == 0)
                        {
                            columns = row.Length;
                        }
                        else if (columns != row.Length)
                        {
                            return null;
                        }
                        // Normalize line breaks inside cells
                        for (int i = 0; i < row.Length; i++)
                        {
                            if (row[i].Contains("\n") || row[i].Contains("\r"))
                            {
                                // Order matters: "\r\n" is folded first so it is not turned into
                                // two breaks; every break then becomes Environment.NewLine.
                                row[i] = row[i].Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", Environment.NewLine);
                            }
                        }
                    }
                }
            }
            catch
            {
                // cannot parse the string => it cannot be the clipboard magic
                result = null;
            }
            // Input that parsed to no rows is treated like unparsable input.
            if (result != null && result.Count == 0)
            {
                //no items so cannot be the clipboard magic so return null
                result = null;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// For a rejected or empty block Rows and Columns stay 0.
        /// </summary>
        public BlockSelectionInfo(string block)
        {
            List<string[]> rows = GetRealRows(block);
            if (rows != null)
            {
                this.mRows = rows.Count;
                // Safe to index row 0: GetRealRows never returns an empty list, and all rows share
                // this width.
                this.mColumns = rows[0].Length;
            }
            
        }

        /// <summary>
        /// return number of rows in the block
        /// </summary>
        public int Rows
        {
            get { return this.mRows; }
        }

        /// <summary>
        /// return number of columns in the block
        /// </summary>
        public int Columns
        {
            get { return this.mColumns; }
        }
    }
}
