/*
 * Gives a column's width as a number of twelfths of a row, for example Column_4_12 = 4 means four
 * twelfths.
 */
namespace CyveRo.InDesignIntegration.Models
{
    public enum ColumnWidthEnums
    {
        Column_1_12 = 1,
        Column_2_12 = 2,
        Column_3_12 = 3,
        Column_4_12 = 4,
        Column_5_12 = 5,
        Column_6_12 = 6,
        Column_7_12 = 7,
        Column_8_12 = 8,
        Column_9_12 = 9,
        Column_10_12 = 10,
        Column_11_12 = 11,
        Column_12_12 = 12
    }
}
