/*
 * Tests for the delimited-table classes, run with xUnit: each test builds a table from a temporary
 * file or in memory, changes it, and checks column names, row values or the written text. Every
 * test starts from a new table, so column edits in one test cannot leak into another; only the
 * read-only CSV format is shared. Tests that write output first create an empty temporary file for
 * Save to fill. Error tests also re-check the table afterwards to show that a refused call changed
 * nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Valnovia.TextFileUtils.Tests
{
    public class DelimitedFileTests
    {
        private static readonly FileFormat CSV = new FileFormat(PredefinedFormats.CSV);

        /// <summary>
        /// The GUID in "N" form is 32 hex digits with no hyphens, so each call gets its own path in
        /// the temp folder; the path is returned for the reader or for Save.
        /// </summary>
        private static String TempFile(String Content)
        {
            String fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(fileName, Content);
            return fileName;
        }

        /// <summary>
        /// Three columns a, b, c and one row 1, 2, 3; the expected strings in later tests are
        /// traced from this starting state.
        /// </summary>
        private static DelimitedFile Table()
        {
            DelimitedFile file = new DelimitedFile(CSV, new String[] { "a", "b", "c" });
            file.AddLine(new String[] { "1", "2", "3" });
            return file;
        }

        [Fact]
        public void ReadsHeaderAndRowsFromFile()
        {
            // "Oslo, NO" holds the separator inside quotes, so it must come back as one field
            // rather than two.
            DelimitedFile file = new DelimitedFile(CSV, TempFile("\"id\",\"city\"\r\n\"1\",\"Oslo, NO\"\r\n\"2\",\"Bergen\"\r\n"));

            Assert.Equal(new String[] { "id", "city" }, file.GetColumnNamesArray());
            Assert.Equal(2, file.Count);
            Assert.Equal("Oslo, NO", file[0].FieldValues["city"]);
            Assert.Equal("2", file[1].FieldValues["id"]);

            // The header is written as "id , city", yet the expected names are "id" and "city", so
            // spaces around names are expected to be trimmed.
            DelimitedFile spaced = new DelimitedFile(new FileFormat(PredefinedFormats.CSVWITHOUTQUOTES), TempFile("id , city\r\n1,Oslo\r\n"));
            Assert.Equal(new String[] { "id", "city" }, spaced.GetColumnNamesArray());
            Assert.Equal("Oslo", spaced[0].FieldValues["city"]);
        }

        [Fact]
        public void ReadsBackTableSavedWithoutQuotes()
        {
            FileFormat format = new FileFormat(PredefinedFormats.TABWITHOUTQUOTES);
            DelimitedFile saved = new DelimitedFile(format, new String[] { "id", "city" });
            // A comma is not the tab format's separator, so this value must round-trip unquoted.
            saved.AddLine(new String[] { "1", "Oslo, NO" });
            String fileName = TempFile("");
            saved.Save(fileName);

            DelimitedFile file = new DelimitedFile(format, fileName);

            Assert.Single(file);
            Assert.Equal("1", file[0].FieldValues["id"]);
            Assert.Equal("Oslo, NO", file[0].FieldValues["city"]);
        }

        [Fact]
        public void BuildsTableInMemory()
        {
            DelimitedFile file = new DelimitedFile(CSV, new ArrayList { "a", "b" });
            file.AddLine(new String[] { "1", "2" });
            file.AddLine(new ArrayList { "3", "4" });
            // Rows are now 1,2 and 3,4; inserting at 0 gives 5,6 / 1,2 / 3,4, and setting index 2
            // replaces 3,4 with 7,8. The inserted row lists its names as b,a, but it prints as
            // "5","6", so values follow the header order.
            file.InsertLine(0, new LineEntry(CSV, new String[] { "b", "a" }, new String[] { "6", "5" }));
            file[2] = new LineEntry(CSV, new String[] { "a", "b" }, new String[] { "7", "8" });

            Assert.Equal("\"a\",\"b\"\r\n\"5\",\"6\"\r\n\"1\",\"2\"\r\n\"7\",\"8\"\r\n", file.ToString());
        }

        [Fact]
        public void WritesHeaderThenRowsInHeaderOrder()
        {
            DelimitedFile file = new DelimitedFile(new FileFormat(PredefinedFormats.TAB), new List<String> { "b", "a" });
            // The row's names run a,b while the header runs b,a, so this row is expected to print
            // as "2" then "1".
            file.AddLine(new LineEntry(file.Format, new String[] { "a", "b" }, new String[] { "1", "2" }));
            String fileName = TempFile("");
            file.Save(fileName);

            Assert.Equal("\"b\"\t\"a\"\r\n", file.HeaderToString());
            Assert.Equal("\"b\"\t\"a\"\r\n\"2\"\t\"1\"\r\n", file.ToString());
            // Save is expected to write exactly the text ToString returns.
            Assert.Equal(file.ToString(), File.ReadAllText(fileName));
        }

        [Fact]
        public void ConvertsFileAndRowsFollowNewFormat()
        {
            FileFormat plain = new FileFormat(PredefinedFormats.CSVWITHOUTQUOTES);
            String input = TempFile("id,qty\r\n7,3\r\n8,5\r\n");
            String output = TempFile("");

            FileUtil.ConvertFile(input, plain, output, CSV);

            Assert.Equal("\"id\",\"qty\"\r\n\"7\",\"3\"\r\n\"8\",\"5\"\r\n", File.ReadAllText(output));

            DelimitedFile file = new DelimitedFile(plain, input);
            // The expected line shows quote ', separator ; and line end \n; rows already read are
            // expected to take the new format.
            file.Format = new FileFormat("'", ";", "\n");
            Assert.Equal("'7';'3'\n", file[0].ToString());
        }

        [Fact]
        public void EditsColumnsAndRowsFollow()
        {
            DelimitedFile file = Table();
            // Columns go a,b,c → a,b,c,d → z,a,b,c,d → z,a,c,d → a,c,d → A,c,d → A,c,D; the added
            // column gives the row an empty value.
            file.AddColumn("d");
            file.InsertColumn(0, "z");
            file.RemoveColumn("b");
            file.RemoveColumn(0);
            file.RenameColumn("a", "A");
            file.RenameColumn(2, "D");

            Assert.Equal("\"A\",\"c\",\"D\"\r\n\"1\",\"3\",\"\"\r\n", file.ToString());
            Assert.False(file[0].FieldValues.ContainsKey("b"));
        }

        [Fact]
        public void ReordersColumnsAndRowsFollow()
        {
            DelimitedFile file = Table();
            // c moves to index 0, giving c,a,b; moving index 0 to index 2 then gives a,b,c back.
            file.MoveColumn("c", 0);
            Assert.Equal(new String[] { "c", "a", "b" }, file.GetColumnNamesArray());
            file.MoveColumn(0, 2);
            Assert.Equal(new String[] { "a", "b", "c" }, file.GetColumnNamesArray());
            file.ReverseColumns();
            Assert.Equal(new String[] { "c", "b", "a" }, file.GetColumnNamesArray());
            file.SortColumns();
            Assert.Equal(new String[] { "a", "b", "c" }, file.GetColumnNamesArray());
            // The same reorder is run with an array, an ArrayList and a List; only the last order,
            // b,a,c, shows in the row 2,1,3.
            file.ReOrderColumns(new String[] { "b", "c", "a" });
            file.ReOrderColumns(new ArrayList { "c", "b", "a" });
            file.ReOrderColumns(new List<String> { "b", "a", "c" });

            Assert.Equal("\"b\",\"a\",\"c\"\r\n\"2\",\"1\",\"3\"\r\n", file.ToString());
        }

        [Fact]
        public void LooksColumnsUp()
        {
            DelimitedFile file = Table();

            Assert.True(file.ContainsColumn("b"));
            Assert.False(file.ContainsColumn("x"));
            // Indexes are zero-based, and -1 means the name is absent.
            Assert.Equal(2, file.FindColumn("c"));
            Assert.Equal(-1, file.FindColumn("x"));
            Assert.Equal(3, file.ColumnCount);
            Assert.Equal(new List<String> { "a", "b", "c" }, file.GetColumnNamesList());
        }

        [Fact]
        public void ParsesAndWritesOneLine()
        {
            // The first string is parsed as the header and the second as the values, both with the
            // CSV format.
            LineEntry line = new LineEntry(CSV, "\"k\",\"v\"", "\"1\",\"a, b\"");

            Assert.Equal("1", line.FieldValues["k"]);
            Assert.Equal("a, b", line.FieldValues["v"]);
            Assert.Equal("\"1\",\"a, b\"\r\n", line.ToString());
        }

        [Fact]
        public void RowWhoseNamesOrCountDifferIsRefused()
        {
            DelimitedFile file = Table();
            LineEntry otherNames = new LineEntry(CSV, new String[] { "a", "b", "x" }, new String[] { "1", "2", "3" });

            // Assert.Throws needs the exact Exception type here: too few values, foreign names,
            // and a two-column row are each refused, and the single original row stays.
            Assert.Throws<Exception>(() => file.AddLine(new String[] { "1", "2" }));
            Assert.Throws<Exception>(() => file.AddLine(otherNames));
            Assert.Throws<Exception>(() => file.InsertLine(0, otherNames));
            Assert.Throws<Exception>(() => file[0] = otherNames);
            Assert.Throws<Exception>(() => file.AddLine(new LineEntry(CSV, new String[] { "a", "b" }, new String[] { "1", "2" })));
            Assert.Single(file);
            Assert.Equal("1", file[0].FieldValues["a"]);
        }

        [Fact]
        public void BadRowInFileGivesItsDataLineNumberAndText()
        {
            // The bad row "3" is the second data line; the header is not counted, so LineNumber is
            // 2.
            String fileName = TempFile("\"a\",\"b\"\r\n\"1\",\"2\"\r\n\"3\"\r\n");

            LineParseException e = Assert.Throws<LineParseException>(() => new DelimitedFile(CSV, fileName));

            Assert.Equal(2, e.LineNumber);
            Assert.Equal("\"3\"", e.Line);
        }

        [Fact]
        public void ReOrderColumnsRefusesNamesThatDoNotMatch()
        {
            DelimitedFile file = Table();

            // An unknown name and a short list are both refused, and the order stays a,b,c.
            Assert.Throws<Exception>(() => file.ReOrderColumns(new String[] { "c", "b", "x" }));
            Assert.Throws<Exception>(() => file.ReOrderColumns(new String[] { "c", "b" }));
            Assert.Equal(new String[] { "a", "b", "c" }, file.GetColumnNamesArray());
        }

        [Fact]
        public void MoveAndRemovePastLastColumnAreRefused()
        {
            DelimitedFile file = Table();

            // Index 3 equals ColumnCount, one past the last column. Removing an unknown name
            // throws a plain Exception instead.
            Assert.Throws<IndexOutOfRangeException>(() => file.MoveColumn("a", 3));
            Assert.Throws<IndexOutOfRangeException>(() => file.MoveColumn(3, 0));
            Assert.Throws<IndexOutOfRangeException>(() => file.MoveColumn(0, 3));
            Assert.Throws<IndexOutOfRangeException>(() => file.RemoveColumn(3));
            Assert.Throws<Exception>(() => file.RemoveColumn("x"));
            Assert.Equal(new String[] { "a", "b", "c" }, file.GetColumnNamesArray());
        }
    }
}
