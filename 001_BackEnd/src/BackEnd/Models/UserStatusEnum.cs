/*
 * Byte-backed account status: 0 is Suspend and 1 is Normal.
 */
namespace Backend.Models
{
    public enum UserStatusEnum : byte
    {
        Suspend = 0,
        Normal = 1
    }
}
