using System;
using Valnovia.TextFileUtils;

// Reads the CSV file named by the first argument, moves and renames a column, and saves the
// table tab-separated to the file named by the second argument.
class Program
{
    static void Main(string[] args)
    {
        DelimitedFile file = new DelimitedFile(new FileFormat(PredefinedFormats.CSV), args[0]);
        file.MoveColumn("city", 0);
        file.RenameColumn("qty", "quantity");

        Console.WriteLine(String.Join(", ", file.GetColumnNamesArray()));
        Console.WriteLine(file.Count + " rows");

        file.Format = new FileFormat(PredefinedFormats.TAB);
        file.Save(args[1]);
    }
}
