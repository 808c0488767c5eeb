/*
 * Major and minor version numbers from the first "digits.digits" match in a string, such as 8 and
 * 10 from "8.10.1"; with no match both stay 0.
 */
using System.Text.RegularExpressions;

namespace Seltezo.DataSource.LiveDesign
{
    public class LiveDesignVersion
    {
        public LiveDesignVersion(int major, int minor)
        {
            this.Major = major;
            this.Minor = minor;
        }

        public LiveDesignVersion(string versionString)
        {
            Regex r = new Regex("(?<major>[0-9]+)\\.(?<minor>[0-9]+)");
            Match m = r.Match(versionString);
            if (m.Success)
            {
                Major = int.Parse(m.Groups["major"].Value);
                Minor = int.Parse(m.Groups["minor"].Value);
            }
        }

        public int Major { get; }
        public int Minor { get; }

    }
}
