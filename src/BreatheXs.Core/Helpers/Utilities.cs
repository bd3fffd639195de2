/*
 * Static helpers for charts and concentration units: a fixed set of 24 bin size labels, random and
 * repeating line colours, and lookups between the two unit names and their positions in a list.
 */
namespace BreatheXs.Core.Helpers;

public static class Utilities
{
    /// <summary>
    /// One mg/m3 is 1000 ug/m3, so dividing by this turns micrograms into milligrams; for example,
    /// 2500 ug/m3 becomes 2.5 mg/m3.
    /// </summary>
    public const int MgConversion = 1000;

    public static List<string> GenerateBinSizes()
    {
        return
        [
            "0.41", "0.56", "0.83", "1.15", "1.5", "2", "2.65", "3.5", "4.6", "5.85", "7.25", "9", "11", "13", "15",
            "17", "19", "21", "23.5", "26.5", "29.5", "32.5", "35.5", "38.5"
        ];
    }

    public static string GenerateRandomColor()
    {
        var random = new Random();
        // Next(0x1000000) returns 0 to 16777215, which X6 always formats as six hex digits; for
        // example, 255 becomes #0000FF.
        return string.Format("#{0:X6}", random.Next(0x1000000));
    }

    public static List<string> GetChartLineColors()
    {
        var list = new List<string>();
        // The same 20 colours are added four times, giving 80 entries, so indexes i and i+20
        // always share a colour.
        for (var i = 0; i < 4; i++)
        {
            list.Add("#D980FA");
            list.Add("#A3CB38");
            list.Add("#ED4C67");
            list.Add("#12CBC4");
            list.Add("#FFC312");
            list.Add("#1B1464");
            list.Add("#B53471");
            list.Add("#C4E538");
            list.Add("#5758BB");
            list.Add("#EE5A24");
            list.Add("#6F1E51");
            list.Add("#9980FA");
            list.Add("#833471");
            list.Add("#EA2027");
            list.Add("#0652DD");
            list.Add("#1289A7");
            list.Add("#FDA7DF");
            list.Add("#006266");
            list.Add("#009432");
            list.Add("#F79F1F");
        }

        return list;
    }

    public static string GetDeviceUnitFromIndex(int index)
    {
        // Only 0 and 1 are valid; any other index throws ArgumentOutOfRangeException.
        return GetDeviceUnits()[index];
    }

    public static List<string> GetDeviceUnits()
    {
        return
        [
            "ug/m3",
            "mg/m3"
        ];
    }

    public static int GetDeviceUnitsIndex(string unit)
    {
        // Returns -1 for a unit not in the list; the match is case-sensitive, so MG/M3 is not
        // found.
        return GetDeviceUnits().IndexOf(unit);
    }
}
