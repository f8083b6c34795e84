/*
 * Pins how CSV.RecordsFromCSV reads a sheet: required column names match the header regardless of
 * case, quoted cells may hold commas, line breaks and doubled quotes, and a missing required
 * column throws a FormatException naming it.
 */
using System;
using System.Linq;
using Spreadsheets;
using Xunit;

/// <summary>The sheet rules the game's data tables are read with.</summary>
public class CsvTests
{
    [Fact]
    public void QuotedCellsKeepCommasLineBreaksAndQuotes()
    {
        string sheet = "ID,Dependencies,Desc\nLab,\"Pad, Control\nHangar\",\"a \"\"big\"\" one\"\nPad,,plain\n";

        CSV.Record[] records = CSV.RecordsFromCSV(sheet, "id", "dependencies").ToArray();

        Assert.Equal(2, records.Length);
        // The quoted cell splits at both its comma and its line break, and the space after the
        // comma is dropped, giving three names.
        Assert.Equal(new[] { "Pad", "Control", "Hangar" }, records[0].GetStrings("dependencies"));
        Assert.Equal("a \"big\" one", records[0].GetString("desc"));
        // An empty cell gives an empty list, even when asked with the header's own capitalisation.
        Assert.Empty(records[1].GetStrings("Dependencies"));
    }

    [Fact]
    public void MissingRequiredColumnIsReported()
    {
        FormatException error = Assert.Throws<FormatException>(() => CSV.RecordsFromCSV("id,cost\nLab,40\n", "id", "era").ToArray());
        Assert.Contains("era", error.Message);
    }
}
