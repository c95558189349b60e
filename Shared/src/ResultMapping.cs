/*
 * Converts between ResultCode values and integer HRESULTs by plain casts. It also turns a
 * ResultCode into a localized message from the project resources, with a generic message carrying
 * the hex code for anything unlisted.
 */
using System.Globalization;

namespace Shared
{
   public static class ResultMapping
   {
      /// <summary>
      /// Returns the ResultCode from a hresult
      /// </summary>
      public static ResultCode ResultFromHResult(int hresult)
      {
		 // There is no range check: any int becomes a ResultCode, even one with no named member,
		 // and LocalizedResultString then reports it through its default branch.
		 return (ResultCode) hresult;
      }


      /// <summary>
      /// Returns the hresult from a result code
      /// </summary>
      public static int HResultFromResultCode(ResultCode code)
      {
         // This is the reverse cast, so a round trip through ResultFromHResult returns the same
         // integer.
         return (int)code;
      }

      /// <summary>
      /// Returns the localized result description based on the result code
      /// </summary>
      public static string LocalizedResultString(ResultCode resultCode)
      {
          var message = string.Empty;
         switch(resultCode)
         {
            // Several codes share one message: access denied, sharing violation and the MTP
            // access-denied code all map to ErrAccessDenied.
            case ResultCode.E_ACCESSDENIED:
               message = Properties.Resources.ErrAccessDenied;
               break;
            case ResultCode.E_SHARING_VIOLATION:
               message = Properties.Resources.ErrAccessDenied;
               break;
            case ResultCode.E_DEVICE_LOCKED:
               message = Properties.Resources.ErrPhoneLocked;
               break;
            case ResultCode.E_DISK_FULL:
               message = Properties.Resources.ErrDiskFull;
               break;
            // Stacked case labels let both not-found codes, and further down both busy codes,
            // share a message.
            case ResultCode.E_NOT_FOUND:
            case ResultCode.E_FILE_NOT_FOUND:
               message = Properties.Resources.ErrFileNotFound;
               break;
            case ResultCode.E_MTP_ACCESS_DENIED:
               message = Properties.Resources.ErrAccessDenied;
               break;
            case ResultCode.E_MTP_DEVICE_PATH_NOT_FOUND:
               message = Properties.Resources.ErrPathNotFound;
               break;
            case ResultCode.E_MTP_DEVICE_BUSY:
            case ResultCode.E_ZUNE_DEVICE_BUSY:
               message = Properties.Resources.ErrPhoneBusy;
               break;
            case ResultCode.MF_E_TOPO_CODEC_NOT_FOUND:
               message = Properties.Resources.ErrNoCodec;
               break;
            case ResultCode.CouldntGetFileProperties:
               message = Properties.Resources.ErrReadingProps;
               break;
            case ResultCode.iTunesFileNotFound:
               message = Properties.Resources.ErrITunesNotFound;
               break;
            case ResultCode.iTunesFileCorrupted:
               message = Properties.Resources.ErrITunesCorrupt;
               break;
            case ResultCode.iTunesLibraryError:
               message = Properties.Resources.ErrITunesLibrary;
               break;
            case ResultCode.iTunesNotResponding:
               message = Properties.Resources.ErrITunesNotResponding;
               break;
            case ResultCode.WindowsMusicLibraryError:
               message = Properties.Resources.ErrWindowsMusicLibrary;
               break;
            case ResultCode.WindowsPictureLibraryError:
               message = Properties.Resources.ErrWindowsPictureLibrary;
               break;
            case ResultCode.WindowsLibraryPlaylistError:
               message = Properties.Resources.ErrWindowsLibraryPlaylists;
               break;
            case ResultCode.PathTooLong:
               message = Properties.Resources.ErrPathTooLong;
               break;
            case ResultCode.NoSaveLocation:
               message = Properties.Resources.ErrNoSaveLocation;
               break;
            default:
               // Unlisted codes are cast to uint and shown as uppercase hex with no leading zeros
               // in the invariant culture, then placed into ErrUnspecified using the current
               // culture. A code with value -1 becomes FFFFFFFF.
               message = string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrUnspecified, ((uint)resultCode).ToString("X", CultureInfo.InvariantCulture));
               break;
         }

         // Every branch, including default, assigns message before its break, so the result always
         // comes from a resource string.
         return message;
      }
   }
}
