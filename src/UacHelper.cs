using System.Security.Principal;

namespace CYMEVEL.IO.FileSystem
{
    public static class UacHelper
    {
        /// <summary>
        /// A token that UAC has not elevated holds the administrators group for deny only, so the
        /// role check answers true only in an elevated process.
        /// </summary>
        public static bool IsProcessElevated
        {
            get
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
        }
    }
}
