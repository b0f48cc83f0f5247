/*
 * Reads, edits and writes delimited text such as comma or tab separated files, with or without a
 * quote character around each value. A FileFormat holds the qualifier, separator and line ending
 * used both to split incoming text and to build outgoing text. Each row is a LineEntry whose
 * values sit in a dictionary keyed by column name. A DelimitedFile keeps those rows together with
 * an ordered header list, and that list alone decides which values are written and in what order.
 * Column edits therefore change the header and, where needed, each row's dictionary. FileUtil
 * converts a file by loading it under one format and saving it under another.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

namespace Valnovia.TextFileUtils
{
    /// <summary>
    /// Each member is turned into concrete strings by the FileFormat constructor that takes this
    /// enum; all four use a carriage return plus line feed, and the WITHOUTQUOTES variants set an
    /// empty qualifier.
    /// </summary>
    public enum PredefinedFormats
    {
        CSV,
        TAB,
        CSVWITHOUTQUOTES,
        TABWITHOUTQUOTES
    }
    /// <summary>
    /// The three strings are used in both directions: parsing splits on
    /// qualifier+separator+qualifier, and writing wraps every value in the qualifier, joins values
    /// with the separator and appends EndLineString.
    /// </summary>
    public class FileFormat
    {
        private String _StringQualifier;
        private String _FieldSeparator;
        private String _EndLineString;

        public String StringQualifier
        {
            get { return _StringQualifier; }
            set { _StringQualifier = value; }
        }
        public String FieldSeparator
        {
            get { return _FieldSeparator; }
            set { _FieldSeparator = value; }
        }
        public String EndLineString
        {
            get { return _EndLineString; }
            set { _EndLineString = value; }
        }

        public FileFormat(String StringQualifier, String FieldSeparator, String EndLineString)
        {
            this._StringQualifier = StringQualifier;
            this._FieldSeparator = FieldSeparator;
            this._EndLineString = EndLineString;
        }

        /// <summary>
        /// A value outside the four named members reaches the default branch, which leaves all
        /// three properties null.
        /// </summary>
        public FileFormat(PredefinedFormats format)
        {
            switch (format)
            {
                case PredefinedFormats.CSV:
                    _EndLineString = "\r\n";
                    _FieldSeparator = ",";
                    _StringQualifier = "\"";
                    break;
                case PredefinedFormats.TAB:
                    _EndLineString = "\r\n";
                    _FieldSeparator = "\t";
                    _StringQualifier = "\"";
                    break;
                case PredefinedFormats.CSVWITHOUTQUOTES:
                    _EndLineString = "\r\n";
                    _FieldSeparator = ",";
                    _StringQualifier = "";
                    break;
                case PredefinedFormats.TABWITHOUTQUOTES:
                    _EndLineString = "\r\n";
                    _FieldSeparator = "\t";
                    _StringQualifier = "";
                    break;
                default:
                    break;
            }
        }
    }
    /// <summary>
    /// One row: values are stored by column name, so the row itself carries no column order.
    /// </summary>
    public class LineEntry
    {
        private Dictionary<String, String> _FieldValues = new Dictionary<String, String>();
        /// <summary>
        /// This default CSV format is overwritten by every constructor below.
        /// </summary>
        private FileFormat _Format = new FileFormat(PredefinedFormats.CSV);
        public FileFormat Format
        {
            get { return _Format; }
            set { _Format = value; }
        }
        /// <summary>
        /// Returns the live dictionary, not a copy; DelimitedFile adds, removes and renames keys in
        /// it directly.
        /// </summary>
        public Dictionary<string, string> FieldValues
        {
            get { return _FieldValues; }
        }

        /// <summary>
        /// The given dictionary is stored as is, so later changes the caller makes to it show up in
        /// this row.
        /// </summary>
        public LineEntry(FileFormat format, Dictionary<String, String> FieldValues)
        {
            _Format = format;
            _FieldValues = FieldValues;
        }
        /// <summary>
        /// The arrays are paired by position, with name i getting value i; a repeated header name
        /// makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public LineEntry(FileFormat format, string[] HeaderFields, String[] FieldValues)
        {
            _Format = format;
            if (HeaderFields.Length != FieldValues.Length)
                throw new Exception("Number of Fields must do not Match Number of Values.");

            for (int i = 0; i < HeaderFields.Length; i++)
            {
                _FieldValues.Add(HeaderFields[i], FieldValues[i]);
            }
        }
        public LineEntry(FileFormat format, List<string> HeaderFields, ArrayList FieldValues)
        {
            _Format = format;
            if (HeaderFields.Count != FieldValues.Count)
                throw new Exception("Number of Fields must do not Match Number of Values.");

            for (int i = 0; i < HeaderFields.Count; i++)
            {
                // Each element is turned into text with ToString, so a null element throws
                // NullReferenceException.
                _FieldValues.Add(HeaderFields[i], FieldValues[i].ToString());
            }
        }
        /// <summary>
        /// The header text is split again for every row so that the names and values come apart the
        /// same way and line up by position.
        /// </summary>
        public LineEntry(FileFormat format, String HeaderString, String LineString)
        {
            _Format = format;
            // The split pattern is qualifier, separator, qualifier escaped as a literal. For
            // example, with CSV the text "Name","Age" splits into "Name and Age" with one stray
            // quote on each outer piece. With an empty qualifier the split is on the separator
            // alone.
            String[] HeaderFields = Regex.Split(HeaderString, Regex.Escape((_Format.StringQualifier + _Format.FieldSeparator + _Format.StringQualifier)));
            String[] FieldValues = Regex.Split(LineString, Regex.Escape((_Format.StringQualifier + _Format.FieldSeparator + _Format.StringQualifier)));

            if (HeaderFields[0].StartsWith(_Format.StringQualifier)) HeaderFields[0] = HeaderFields[0].Substring(_Format.StringQualifier.Length);
            // The line ending must be removed before the closing qualifier is checked, because
            // otherwise the qualifier would not be at the very end of the string.
            if (HeaderFields[HeaderFields.Length - 1].EndsWith(_Format.EndLineString)) HeaderFields[HeaderFields.Length - 1] = HeaderFields[HeaderFields.Length - 1].Substring(0, HeaderFields[HeaderFields.Length - 1].Length - _Format.EndLineString.Length);
            if (HeaderFields[HeaderFields.Length - 1].EndsWith(_Format.StringQualifier)) HeaderFields[HeaderFields.Length - 1] = HeaderFields[HeaderFields.Length - 1].Substring(0, HeaderFields[HeaderFields.Length - 1].Length - _Format.StringQualifier.Length);

            if (FieldValues[0].StartsWith(_Format.StringQualifier)) FieldValues[0] = FieldValues[0].Substring(_Format.StringQualifier.Length);
            if (FieldValues[FieldValues.Length - 1].EndsWith(_Format.EndLineString)) FieldValues[FieldValues.Length - 1] = FieldValues[FieldValues.Length - 1].Substring(0, FieldValues[FieldValues.Length - 1].Length - _Format.EndLineString.Length);
            if (FieldValues[FieldValues.Length - 1].EndsWith(_Format.StringQualifier)) FieldValues[FieldValues.Length - 1] = FieldValues[FieldValues.Length - 1].Substring(0, FieldValues[FieldValues.Length - 1].Length - _Format.StringQualifier.Length);

            // The counts are compared only after splitting, so a value that contains the full
            // qualifier-separator-qualifier pattern yields an extra piece and fails here.
            if (HeaderFields.Length != FieldValues.Length)
                throw new Exception("Number of Fields must do not Match Number of Values.");

            for (int i = 0; i < HeaderFields.Length; i++)
            {
                // After trimming, every remaining qualifier character is removed from names and
                // values, including any inside a value, so the keys match the names from
                // ParseHeaderString.
                this.FieldValues.Add(Regex.Replace(HeaderFields[i].Trim(), Regex.Escape(format.StringQualifier), ""), Regex.Replace(FieldValues[i].Trim(), Regex.Escape(format.StringQualifier), ""));
            }
        }


        /// <summary>
        /// Values are written in the dictionary's key enumeration order and in this row's own
        /// format; DelimitedFile writes rows through LineToString instead, which follows the header
        /// order.
        /// </summary>
        public override string ToString()
        {
            String ret = "";
            foreach (string fieldname in _FieldValues.Keys)
            {
                ret += _Format.StringQualifier + _FieldValues[fieldname] + _Format.StringQualifier + Format.FieldSeparator;
            }
            // Drops the separator that follows the last value; with an empty dictionary the string
            // is empty and Substring throws ArgumentOutOfRangeException.
            ret = ret.Substring(0, ret.Length - _Format.FieldSeparator.Length);
            ret += _Format.EndLineString;
            return ret;
        }
    }
    public static class FileUtil
    {
        /// <summary>
        /// The whole input is loaded into memory. Assigning Format pushes the output format onto
        /// every row before Save writes the header and rows with it.
        /// </summary>
        public static void ConvertFile(String InputFileName, FileFormat InputFormat, String OutputFileName, FileFormat OutputFormat)
        {
            DelimitedFile temp = new DelimitedFile(InputFormat, InputFileName);
            temp.Format = OutputFormat;
            temp.Save(OutputFileName);
        }
    }

    /// <summary>
    /// Rows live in CollectionBase's List, and _HeaderFields lists the column names in output
    /// order. Every row must have exactly the header's names as keys; that is checked on add,
    /// insert and set. Reversing, sorting, moving and reordering columns therefore touch only the
    /// header.
    /// </summary>
    public class DelimitedFile : CollectionBase
    {
        private FileFormat _Format;
        private List<String> _HeaderFields;

        public LineEntry this[int index]
        {
            get
            { return ((LineEntry)List[index]); }
            set
            {
                // A replacement row must have the same key set as the header, or the slot is left
                // unchanged and an exception is thrown.
                if (SafeToAdd(value))
                {
                    List[index] = value;
                }
                else
                    throw new Exception("Line fields do not match file Header");
            }
        }

        public FileFormat Format
        {
            get { return _Format; }
            // The new format is also copied onto each stored row so the rows' own ToString matches
            // the file.
            set
            {
                _Format = value;
                foreach (LineEntry le in List)
                {
                    le.Format = value;
                }
            }
        }

        public int ColumnCount
        {
            get { return _HeaderFields.Count; }
        }

        public DelimitedFile(FileFormat format, String[] headerfields)
        {
            Init();
            this._Format = format;
            for (int i = 0; i < headerfields.Length; i++)
            {
                _HeaderFields.Add(headerfields[i]);
            }
        }
        /// <summary>
        /// The caller's list becomes the header itself, not a copy, so changes either side makes
        /// are seen by the other.
        /// </summary>
        public DelimitedFile(FileFormat format, List<String> headerfields)
        {
            Init();
            this._Format = format;
            _HeaderFields = headerfields;
        }
        public DelimitedFile(FileFormat format, ArrayList headerfields)
        {
            Init();
            this._Format = format;
            // ToArray with typeof(String) throws InvalidCastException if any element is not a
            // string.
            _HeaderFields.AddRange((String[])headerfields.ToArray(typeof(String)));
        }
        /// <summary>
        /// The first line is the header and every later line is a row. Any failure on a row,
        /// whether a split mismatch, a duplicate key or a header mismatch, is rethrown as
        /// LineParseException. On an empty file ReadLine returns null and the header split throws
        /// ArgumentNullException.
        /// </summary>
        public DelimitedFile(FileFormat Format, String FileName)
        {
            Init();
            this._Format = Format;
            using FileStream inputFile = new FileStream(FileName, FileMode.Open, FileAccess.Read);
            using StreamReader sr = new StreamReader(inputFile);
            String header = sr.ReadLine();
            ParseHeaderString(header);
            // Data rows are counted from 1, and the header line is not counted.
            int i = 1;
            while (!sr.EndOfStream)
            {
                String line = sr.ReadLine();
                try
                {
                    // The raw header string is passed again so each row is split with the same
                    // rules as the header.
                    AddLine(new LineEntry(Format, header, line));
                }
                catch
                {
                    throw new LineParseException(i, line);
                }
                i++;
            }
            inputFile.Close();
            sr.Close();
            inputFile.Dispose();
            sr.Dispose();
        }
        public DelimitedFile()
        {
            Init();
        }
        /// <summary>
        /// Uses the same split, trimming and qualifier removal as the LineEntry string constructor,
        /// so the names parsed here match the row keys.
        /// </summary>
        private void ParseHeaderString(String headerfields)
        {
            // Example with CSV: "A","B","C" splits into "A, B and C"; the outer quotes are
            // stripped next, leaving A, B and C.
            String[] fields = Regex.Split(headerfields, Regex.Escape((_Format.StringQualifier + _Format.FieldSeparator + _Format.StringQualifier)));
            if (fields[0].StartsWith(_Format.StringQualifier)) fields[0] = fields[0].Substring(_Format.StringQualifier.Length);
            if (fields[fields.Length - 1].EndsWith(_Format.EndLineString)) fields[fields.Length - 1] = fields[fields.Length - 1].Substring(0, fields[fields.Length - 1].Length - _Format.EndLineString.Length);
            if (fields[fields.Length - 1].EndsWith(_Format.StringQualifier)) fields[fields.Length - 1] = fields[fields.Length - 1].Substring(0, fields[fields.Length - 1].Length - _Format.StringQualifier.Length);
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = Regex.Replace(fields[i].Trim(), Regex.Escape(_Format.StringQualifier), "");
            }
            // The names are appended, which relies on Init having just left the header empty.
            _HeaderFields.AddRange(fields);
        }
        /// <summary>
        /// Every constructor calls this first, so the header list exists and a CSV default is in
        /// place before any format argument overrides it.
        /// </summary>
        private void Init()
        {
            _Format = new FileFormat(PredefinedFormats.CSV);
            _HeaderFields = new List<string>();
        }

        public int AddLine(LineEntry Line)
        {
            if (SafeToAdd(Line))
            {
                // Returns the index that CollectionBase's List assigned to the new row.
                return List.Add(Line);
            }
            else
            {
                throw new Exception("Line fields do not match file Header");
            }
        }
        public void InsertLine(int Index, LineEntry Line)
        {
            if (SafeToAdd(Line))
            {
                List.Insert(Index, Line);
            }
            else
                throw new Exception("Line fields do not match file Header");
        }

        public int AddLine(String[] values)
        {
            // Values are paired with the header names by position and take the file's current
            // format; a wrong count throws from the LineEntry constructor before any add.
            LineEntry Line = new LineEntry(this._Format, _HeaderFields.ToArray(), values);
            return AddLine(Line);
        }
        public void InsertLine(int Index, String[] values)
        {
            LineEntry Line = new LineEntry(this._Format, _HeaderFields.ToArray(), values);
            InsertLine(Index, Line);
        }

        public int AddLine(ArrayList values)
        {
            LineEntry Line = new LineEntry(this._Format, _HeaderFields, values);
            return AddLine(Line);
        }
        public void InsertLine(int Index, ArrayList values)
        {
            LineEntry Line = new LineEntry(this._Format, _HeaderFields, values);
            InsertLine(Index, Line);
        }

        public string HeaderToString()
        {
            // An empty header returns an empty string instead of reaching the Substring below,
            // which would have a negative length.
            if (_HeaderFields == null || _HeaderFields.Count == 0) return "";

            String linestring = "";
            foreach (String field in _HeaderFields)
            {
                linestring += _Format.StringQualifier + field + _Format.StringQualifier + _Format.FieldSeparator;
            }
            linestring = linestring.Substring(0, linestring.Length - _Format.FieldSeparator.Length);
            linestring += this._Format.EndLineString;
            return linestring;
        }
        public override String ToString()
        {
            String linestrings = "";
            linestrings += HeaderToString();
            foreach (LineEntry le in List)
            {
                linestrings += LineToString(le);
            }

            return linestrings;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. The text is written through StreamWriter's
        /// default encoding, with the header first and then each row in header column order.
        /// </summary>
        public void Save(String FileName)
        {
            using FileStream outputFile = new FileStream(FileName, System.IO.FileMode.Create);
            using StreamWriter sw = new StreamWriter(outputFile);
            sw.Write(HeaderToString());
            foreach (LineEntry le in List)
            {
                sw.Write(LineToString(le));
            }
            sw.Close();
            outputFile.Close();
            sw.Dispose();
            outputFile.Dispose();
        }

        public void RenameColumn(String OldFieldName, String NewFieldName)
        {
            if (!_HeaderFields.Contains(OldFieldName))
                throw new Exception("Header field not found.");
            int index = _HeaderFields.IndexOf(OldFieldName);
            RenameColumn(index, NewFieldName);
        }
        /// <summary>
        /// Each row receives the value under the new key before the old key is removed. A new name
        /// already used as a key in a row makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public void RenameColumn(int Index, String NewFieldName)
        {
            String oldfieldname = _HeaderFields[Index];

            if (!_HeaderFields.Contains(oldfieldname))
                throw new IndexOutOfRangeException();
            _HeaderFields[Index] = NewFieldName;

            foreach (LineEntry le in List)
            {
                le.FieldValues.Add(NewFieldName, le.FieldValues[oldfieldname]);
                le.FieldValues.Remove(oldfieldname);
            }
        }
        /// <summary>
        /// ToArray builds a new array, so changing it does not alter the header.
        /// </summary>
        public String[] GetColumnNamesArray()
        {
            return this._HeaderFields.ToArray();
        }
        /// <summary>
        /// Returns a separate list, so callers can change it without affecting the header.
        /// </summary>
        public List<String> GetColumnNamesList()
        {
            List<String> fields = new List<string>();
            foreach (String field in _HeaderFields)
            {
                fields.Add(field);
            }
            return fields;
        }
        public bool ContainsColumn(String FieldName)
        {
            return this._HeaderFields.Contains(FieldName);
        }
        /// <summary>
        /// The column goes to the end of the header and every row gets an empty value for it; a
        /// name that already exists throws ArgumentException from the first row's dictionary when
        /// any rows exist.
        /// </summary>
        public void AddColumn(String FieldName)
        {
            _HeaderFields.Add(FieldName);
            foreach (LineEntry le in List)
            {
                le.FieldValues.Add(FieldName, "");
            }
        }
        public void RemoveColumn(String FieldName)
        {
            if (!_HeaderFields.Contains(FieldName))
                throw new Exception("Column not found.");

            // List.Remove removes only the first matching name in the header.
            _HeaderFields.Remove(FieldName);
            foreach (LineEntry le in List)
            {
                if (le.FieldValues.ContainsKey(FieldName))
                    le.FieldValues.Remove(FieldName);
            }

        }
        public void RemoveColumn(int Index)
        {
            // Rejects Index >= Count; a negative index passes this check and throws
            // ArgumentOutOfRangeException from the list indexer on the next line.
            if (_HeaderFields.Count < Index + 1)
                throw new IndexOutOfRangeException();


            String fieldname = _HeaderFields[Index];
            RemoveColumn(fieldname);
        }
        /// <summary>
        /// Only the header position decides where the new column is written; the rows just get an
        /// empty value under the new name.
        /// </summary>
        public void InsertColumn(int Index, String FieldName)
        {
            _HeaderFields.Insert(Index, FieldName);
            foreach (LineEntry le in List)
            {
                le.FieldValues.Add(FieldName, "");
            }
        }
        public int FindColumn(String FieldName)
        {
            // Returns -1 when the name is not in the header.
            return _HeaderFields.IndexOf(FieldName);
        }

        /// <summary>
        /// Only the header order changes; rows are keyed by name, so output follows the new order
        /// with no change to the rows.
        /// </summary>
        public void ReverseColumns()
        {
            _HeaderFields.Reverse();
        }
        public void SortColumns()
        {
            // Uses the default string comparer, which compares by the current culture.
            _HeaderFields.Sort();
        }

        public void MoveColumn(String FieldName, int Index)
        {
            if (!_HeaderFields.Contains(FieldName))
                throw new Exception("Column not found.");
            if (Index > (_HeaderFields.Count - 1))
                throw new IndexOutOfRangeException();
            int i = _HeaderFields.IndexOf(FieldName);
            MoveColumn(i, Index);
        }
        /// <summary>
        /// Shifts the columns between the two indexes by one place and drops the moved name into
        /// the gap. For example, [A,B,C,D] moving 3 to 1 becomes [A,D,B,C], and moving 0 to 2
        /// becomes [B,C,A,D]. Equal indexes change nothing. Negative indexes are not checked here
        /// and throw from the list indexer.
        /// </summary>
        public void MoveColumn(int OldIndex, int NewIndex)
        {
            if (OldIndex >= _HeaderFields.Count)
                throw new IndexOutOfRangeException("OldIndex is out of range.");
            if (NewIndex >= _HeaderFields.Count)
                throw new IndexOutOfRangeException("NewIndex is out of range.");

            if (OldIndex > NewIndex)
            {
                String oldfield = _HeaderFields[OldIndex];

                for (int i = OldIndex; i > NewIndex; i--)
                {
                    _HeaderFields[i] = _HeaderFields[i - 1];
                }
                _HeaderFields[NewIndex] = oldfield;
            }
            else if (OldIndex < NewIndex)
            {
                String oldfield = _HeaderFields[OldIndex];
                for (int i = OldIndex; i < NewIndex; i++)
                {
                    _HeaderFields[i] = _HeaderFields[i + 1];
                }
                _HeaderFields[NewIndex] = oldfield;
            }

        }
        /// <summary>
        /// The names are copied into the header by AddRange, so the caller's list is not kept.
        /// </summary>
        public void ReOrderColumns(List<String> FieldNames)
        {
            if (SafeToReOrder(FieldNames))
            {
                _HeaderFields.Clear();
                _HeaderFields.AddRange(FieldNames);
            }
            else
            {
                throw new Exception("List of column names in new order do not match old column names. Cannot re-order.");
            }
        }
        public void ReOrderColumns(String[] FieldNames)
        {
            List<String> temp = new List<string>();
            temp.AddRange(FieldNames);
            ReOrderColumns(temp);
        }
        public void ReOrderColumns(ArrayList FieldNames)
        {
            List<String> temp = new List<string>();
            temp.AddRange(((String[])FieldNames.ToArray(typeof(String))));
            ReOrderColumns(temp);
        }
        /// <summary>
        /// The counts must match, every name must exist in the header and no name may repeat.
        /// </summary>
        private bool SafeToReOrder(List<String> Columns)
        {
            if (Columns.Count != _HeaderFields.Count)
            {
                return false;
            }

            for (int j = 0; j < Columns.Count; j++)
            {
                // IndexOf returns the first position of a name, so a repeat shows up at its later
                // position. For example, in [A,B,A] at j=2, IndexOf(A) is 0, so the check fails.
                if (!_HeaderFields.Contains(Columns[j]) || Columns.IndexOf(Columns[j]) != j)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Values are looked up by header name in header order and written with the file's format,
        /// not the row's. A header name missing from the row throws KeyNotFoundException.
        /// </summary>
        private String LineToString(LineEntry le)
        {
            String linestring = "";
            for (int i = 0; i < _HeaderFields.Count; i++)
            {
                linestring += _Format.StringQualifier + le.FieldValues[_HeaderFields[i]] + _Format.StringQualifier + Format.FieldSeparator;
            }
            linestring = linestring.Substring(0, linestring.Length - _Format.FieldSeparator.Length);
            linestring += this._Format.EndLineString;
            return linestring;
        }
        /// <summary>
        /// Because dictionary keys are unique, equal counts plus every header name present means
        /// the row's keys are exactly the header's names.
        /// </summary>
        private bool SafeToAdd(LineEntry le)
        {
            if (_HeaderFields.Count != le.FieldValues.Count)
                return false;
            foreach (String field in _HeaderFields)
            {
                if (!le.FieldValues.ContainsKey(field))
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Raised by the file-reading constructor with the 1-based data row number, which excludes the
    /// header, and the raw text of the line that failed.
    /// </summary>
    public class LineParseException : Exception
    {
        private int _LineNumber;
        private String _Line;

        public int LineNumber
        {
            get { return _LineNumber; }
        }
        public String Line
        {
            get { return _Line; }
        }
        public LineParseException(int LineNumber, String Line)
        {
            _LineNumber = LineNumber;
            _Line = Line;
        }
    }
}
