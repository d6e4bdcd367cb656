/*
 * Byte-backed values Car = 1 and MOTO = 2; no member is zero.
 */
namespace Backend.Models
{
    public enum VehicleTypeEnum : byte
    {
        Car = 1,
        MOTO = 2
    }
}
