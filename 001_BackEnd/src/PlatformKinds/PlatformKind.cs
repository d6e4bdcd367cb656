/*
 * Platform kinds, with None as 0 and therefore the default value.
 */
namespace PlatformKinds
{
    internal enum PlatformKind
    {
        None,
        android,
        ios,
        windows,
        macos,
        linux,
		Editor,
		WebGL,
    }

}
