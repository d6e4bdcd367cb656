/*
 * Byte-backed interval units, numbered from Min (0) to Month (4).
 */
namespace Backend.Models
{
    public enum ExecutionTypeEnum : byte
    {
        Min = 0,
        Hour = 1,
        Day = 2,
        Week = 3,
        Month = 4
    }
}
