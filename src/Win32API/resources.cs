/*
 * Chinese message strings for device I/O control errors and for unsupported or unknown platforms.
 */
namespace Win32API
{
    public static class Resources
    {
        public static string Win32_DeviceIoControlErr = "设备IO控制错误";
        public static string Win32_DeviceIoControlNotSupport = "设备IO不支持";
        public static string Win32_CurrentPlatformNotSupport = "当前系统不支持";
        public static string Win32_CurrentPlatformUnknown = "当前系统未知";
    }
}
