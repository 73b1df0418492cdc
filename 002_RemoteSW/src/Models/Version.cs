using System;
using System.Text.RegularExpressions;

namespace RemoteSW.Models
{
    /// <summary>
    /// A firmware version major.minor.build. Two versions are equal when all three numbers are.
    /// </summary>
    public class Version : IEquatable<Version>
    {
        public byte Major { get; private set; }
        public byte Minor { get; private set; }
        public byte Build { get; private set; }

        public Version(byte major, byte minor, byte build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        /// <summary>
        /// Takes the first three numbers of a firmware version text, such as "1.1.13" or "V1.01.13";
        /// missing numbers (or a null text) and numbers above 255 count as 0.
        /// </summary>
        public Version(string fwVersion)
        {
            MatchCollection numbers = Regex.Matches(fwVersion ?? "", @"\d+");
            byte[] parts = new byte[3];
            for (int i = 0; i < parts.Length && i < numbers.Count; i++)
            {
                byte.TryParse(numbers[i].Value, out parts[i]);
            }
            Major = parts[0];
            Minor = parts[1];
            Build = parts[2];
        }

        public bool Equals(Version other)
        {
            return other != null && Major == other.Major && Minor == other.Minor && Build == other.Build;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Version);
        }

        public override int GetHashCode()
        {
            return (Major << 16) | (Minor << 8) | Build;
        }

        public override string ToString()
        {
            return Major + "." + Minor + "." + Build;
        }
    }
}
