/*
 * Every code except Success is negative as an int, so each one is written as an unchecked cast of
 * its hexadecimal HRESULT.
 */
namespace Shared
{
   /// <summary>
   /// Result codes: standard HRESULTs where one exists, else values of our own
   /// </summary>
   public enum ResultCode
   {
      Success = 0,
      /// <summary>
      /// Values of the form 0x8007xxxx are Win32 errors in HRESULT form, with the Win32 code in the
      /// low 16 bits: 0x80070002 carries error 2, and 0x800700CE carries error 206.
      /// </summary>
      E_FILE_NOT_FOUND = unchecked((int)0x80070002),
      E_ACCESSDENIED = unchecked((int)0x80070005),
      E_SHARING_VIOLATION = unchecked((int)0x80070020),
      E_DISK_FULL = unchecked((int)0x80070070),
      E_NOT_FOUND = unchecked((int)0x80070490),
      PathTooLong = unchecked((int)0x800700CE),
      MF_E_TOPO_CODEC_NOT_FOUND = unchecked((int)0xC00D5212),
      /// <summary>
      /// From here the program's own codes run one by one from 0x80040201 to 0x8004020E, so no two
      /// of them share a value.
      /// </summary>
      E_DEVICE_LOCKED = unchecked((int)0x80040201),
      E_MTP_ACCESS_DENIED = unchecked((int)0x80040202),
      E_MTP_DEVICE_PATH_NOT_FOUND = unchecked((int)0x80040203),
      E_MTP_DEVICE_BUSY = unchecked((int)0x80040204),
      E_ZUNE_DEVICE_BUSY = unchecked((int)0x80040205),
      CouldntGetFileProperties = unchecked((int)0x80040206),
      iTunesFileNotFound = unchecked((int)0x80040207),
      iTunesFileCorrupted = unchecked((int)0x80040208),
      iTunesLibraryError = unchecked((int)0x80040209),
      iTunesNotResponding = unchecked((int)0x8004020A),
      WindowsMusicLibraryError = unchecked((int)0x8004020B),
      WindowsPictureLibraryError = unchecked((int)0x8004020C),
      WindowsLibraryPlaylistError = unchecked((int)0x8004020D),
      NoSaveLocation = unchecked((int)0x8004020E)
   }
}
