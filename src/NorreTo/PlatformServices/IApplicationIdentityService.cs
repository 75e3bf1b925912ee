/*
 * Read-only identity of app and device: description, OS, build version and device type.
 */
using System;

namespace NorreTo.PlatformServices
{
    public interface IApplicationIdentityService
    {
        string DeviceDescription { get; }
        string OperatingSystem { get; }
        Version BuildVersion { get; }
        DeviceType DeviceType { get; }
    }
}
