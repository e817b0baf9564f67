/*
 * Holds the message formats thrown by the flash and calibration code, plus the flash erase command
 * text. Placeholders are filled with string.Format, where {1:X8} prints a value as eight
 * upper-case hex digits and {1:X} as plain hex. Texts without placeholders are used as given or
 * with a value appended.
 */
namespace Quabevel
{
    /// <summary>
    /// Messages and commands of the camera flash.
    /// </summary>
    public static class Strings
    {
        public const string ErrorBlockBeenReadException = "Flash block {0} is erased and holds no calibration.";
        /// <summary>
        /// Block 16 with 0x12345678, for example, gives "Flash block 16 has a bad calibration magic
        /// number 0x12345678."
        /// </summary>
        public const string BadFpnBlockMagicNumberException = "Flash block {0} has a bad calibration magic number 0x{1:X8}.";
        public const string BadCalibrationSetException = "Calibration block {0} (type 0x{1:X}) does not match block {2} (type 0x{3:X}).";
        public const string UnsupportedCalibrationFormatException = "Unsupported calibration format in block {0}: 0x{1:X}. ";
        public const string CalibrationMagicNumberException = " is not a supported calibration magic number.";
        public const string ErrorBlockSizeMismatchException = "Flash block of {0} bytes does not match the camera's block size of {1} bytes.";
        public const string BlockCountMismatchErrorException = "Calibration needs {0} flash blocks but {1} were given.";
        public const string NumCalibrationImagersMismatchErrorException = "Calibration holds {0} banks but {1} were expected.";
        /// <summary>
        /// The caller appends the offending byte, so a byte of 0 gives a text ending in "is 0".
        /// </summary>
        public const string CorruptCalibrationData = "Corrupt calibration data: the byte after the data is ";
        public const string ErrorGetFlashContentException = "Flash block read back with the wrong length: ";
        public const string ErrorSavingFlashContentException = "Error saving the flash contents: ";
        public const string ErrorFlashContentFileSizeMismatchException = "The flash file's size does not match this camera's flash.";
        public const string ErrorFlashHashInvalidExModelMismatchException = "The flash file is for model \"{0}\", not \"{1}\".";
        public const string FlashSignature = "HDCAM FLASH";
        /// <summary>
        /// Erases the flash blocks from 0 to {0}.
        /// </summary>
        public const string CmdFlashErase = "ERASE {0}";
    }
}
