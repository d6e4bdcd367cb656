/*
 * Two actions, donate (0) and use (1); donate is the default.
 */
namespace GoodsEnums
{
    internal enum GoodsAction
    {
        donate,
        use,
    }
}
