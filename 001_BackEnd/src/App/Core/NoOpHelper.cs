namespace App.Core
{
    /// <summary>
    /// The start-up hook that request behaviours and value nodes call when they are built; there
    /// is nothing to set up before them.
    /// </summary>
    internal static class NoOpHelper
    {
        internal static void Initialize()
        {
        }
    }
}
