using Gaffeine.Data.Models.Update;

namespace Gaffeine.Data.Consts
{
    /// <summary>
    /// Maps Win32 error codes to update error codes.
    /// </summary>
    public static class Win32ErrorConverter
    {
        private const int ErrorHandleDiskFull = 39;
        private const int ErrorDiskFull = 112;
        private const int ErrorCrc = 23;
        private const int ErrorFileCorrupt = 1392;

        /// <summary>
        /// Sets result to the update error code of win32Error; leaves it unchanged for any other code.
        /// </summary>
        public static void ConvertWin32ErrorToUpdateError(int win32Error, ref int result)
        {
            switch (win32Error)
            {
                case ErrorHandleDiskFull:
                case ErrorDiskFull:
                    result = (int)UpdateErrorCode.Patch_OutOfDiskCapacity;
                    break;

                case ErrorCrc:
                case ErrorFileCorrupt:
                    result = (int)UpdateErrorCode.Patch_DamagedLocalFile;
                    break;
            }
        }
    }
}
