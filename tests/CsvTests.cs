/*
 * Tests CsvToList. Columns map to properties by header, by Display name or through a renaming map.
 * Leading and trailing rows and leading columns can be skipped. Cells convert to typed values,
 * with defaults for cells that don't parse.
 */
using RennoVik.SSO.Utils.User;
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace Tests;

public class CsvTests
{
    public enum Level { None, Low, High }

    public class Row
    {
        [Display(Name = "Full name")]
        public string Name { get; set; }
        public int Age { get; set; }
        public DateTime Born { get; set; }
        public DateTime? Left { get; set; }
        public bool Active { get; set; }
        public Level Level { get; set; }
        public decimal? Score { get; set; }
    }

    public class Account
    {
        public int UserId { get; set; }
        public int Id { get; set; }
    }

    private static Stream Csv(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

    [Fact]
    public void Rows_map_by_header_and_display_name_into_typed_cells()
    {
        // startRowOffset 1 skips the "exported today" line and endRowOffset 1 drops the TOTAL
        // line. Lines may end in "\r\n" or in "\n".
        var rows = Csv("exported today\r\nFull name,Age,Born,Left,Active,Level,Score\r\n Ann ,30,2001-02-03,,true,2,1.5\nBob,x,61,never,no,y,\nTOTAL,2\n")
            .CsvToList<Row>(startRowOffset: 1, endRowOffset: 1);

        Assert.Equal(2, rows.Count);
        // " Ann " is trimmed to "Ann", "Full name" maps through the Display attribute, and Level
        // "2" maps by number to High.
        Assert.Equal(("Ann", 30, new DateTime(2001, 2, 3), true, Level.High, 1.5m), (rows[0].Name, rows[0].Age, rows[0].Born, rows[0].Active, rows[0].Level, rows[0].Score));
        // Cells that don't parse fall back to defaults: "x" becomes 0, "never" becomes a null
        // Left, "no" becomes false, "y" becomes None, and an empty Score becomes 0m. "61" is read
        // as 1 March 1900.
        Assert.Equal(("Bob", 0, new DateTime(1900, 3, 1), null, false, Level.None, 0m), (rows[1].Name, rows[1].Age, rows[1].Born, rows[1].Left, rows[1].Active, rows[1].Level, rows[1].Score));
    }

    [Fact]
    public void A_map_renames_headers_and_leaves_out_the_unmapped_and_offset_columns()
    {
        // The map sends Years to Age and Id to Score. startColumnOffset 1 skips the Id column, so
        // Score stays null. Name and Note have no map entry, so they are left out.
        var rows = Csv("Id;Years;Name;Note\n1;40;Cem;x\n").CsvToList<Row>(new Dictionary<string, string> { ["Years"] = "Age", ["Id"] = "Score" }, startColumnOffset: 1, delimeter: ';');

        Assert.Equal((40, null, (decimal?)null), (rows[0].Age, rows[0].Name, rows[0].Score));
        // Without a map, each header fills the property of the same name.
        var account = Csv("UserId,Id\n5,9\n").CsvToList<Account>().Single();
        Assert.Equal((5, 9), (account.UserId, account.Id));
    }
}
