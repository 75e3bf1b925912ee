/*
 * Device form factors; Unknown is zero and so the default value.
 */
namespace NorreTo.PlatformServices
{
    public enum DeviceType
    {
        Unknown = 0,
        Mobile = 1,
        Tablet = 2,
        Desktop = 3
    }
}
