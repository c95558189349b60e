/*
 * Parses a dotted OS version string into major, minor and subMinor integers and compares such
 * versions. In every comparison a minor of 1 is ranked as 10. ToString always prints three parts,
 * so "8" prints as "8.0.0".
 */
using System;
using System.Collections.Generic;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Utility
{
    public class DeviceOsVersion
    {
        private int major;
        private int minor;
        private int subMinor;

        private DeviceOsVersion(int major, int minor, int subMinor)
        {
            this.major    = major;
            this.minor    = minor;
            this.subMinor = subMinor;
        }

        /// <summary>
        /// Empty segments are dropped, so "8..1" reads as 8.1. A fourth segment is accepted but
        /// discarded. Five or more segments throw ArgumentException, and a non-numeric segment
        /// makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public static DeviceOsVersion CreateInstance(
            string osVersion)
        {
            Argument
                .Check(() => osVersion)
                .IsNotNullOrEmpty();

            var tokens = osVersion.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            DeviceOsVersion version = null;

            switch (tokens.Length)
            {
                case 1:
                    version = new DeviceOsVersion(Convert.ToInt32(tokens[0]), 0, 0);
                    break;

                case 2:
                    version = new DeviceOsVersion(Convert.ToInt32(tokens[0]), Convert.ToInt32(tokens[1]), 0);
                    break;

                case 3:
                    version = new DeviceOsVersion(Convert.ToInt32(tokens[0]), Convert.ToInt32(tokens[1]), Convert.ToInt32(tokens[2]));
                    break;

                case 4:
                    version = new DeviceOsVersion(Convert.ToInt32(tokens[0]), Convert.ToInt32(tokens[1]), Convert.ToInt32(tokens[2]));
                    break;

                default: throw new ArgumentException("osVersion");
            }

            return version;
        }

        public bool IsLessThan(DeviceOsVersion toCompare)
        {
            // A minor of 1 is compared as 10. So 8.1 ranks above 8.0 and also above 8.2, where the
            // minors compare as 10 against 2.
            var minorOne     = this.minor == 1 ? 10 : this.minor;
            var minorOther   = toCompare.minor == 1 ? 10 : toCompare.minor;

            // The first clause is true when the major is lower, or the major is equal and the
            // adjusted minor is lower. The second clause settles equal major and minor by
            // subMinor. For example, 8.0.5 against 8.0.10 fails the first clause, since 0 >= 0,
            // but passes the second, since 5 < 10, so the result is true.
            return !(this.major > toCompare.major || (this.major == toCompare.major && minorOne >= minorOther)) ||
                             (this.major == toCompare.major && minorOne == minorOther && this.subMinor < toCompare.subMinor);
        }

        // For checking against installed version of OS for backward compatibility
        public bool IsBackwardCompatible(DeviceOsVersion toCompare)
        {
            var minorOne   = this.minor == 1 ? 10 : this.minor;
            var minorOther = toCompare.minor == 1 ? 10 : toCompare.minor;

            // The subMinor is ignored here. For example, 8.0.1 counts as compatible with 8.0.9
            // because the majors and adjusted minors are equal.
            return (this.major > toCompare.major || (this.major == toCompare.major && minorOne >= minorOther));
        }

        // For checking against installed version of OS for backward compatibility
        public bool IsBackwardCompatible(List<DeviceOsVersion> versions)
        {
            // Returns true on the first compatible entry. An empty list gives false.
            foreach (var version in versions)
            {
                if (IsBackwardCompatible(version))
                {
                    return true;
                }
            }

            return false;
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", this.major, this.minor, this.subMinor);
        }
    }
}
