/*
 * A plain holder pairing a MediaInfo with an optional integer AC3Bsid, which is null until set.
 * CharCode is a fixed string equal to the class name.
 */
namespace melvimex
{
    public sealed class MCMfimportMediaInfo
    {
        public static readonly string CharCode = "MCMfimportMediaInfo";

        private MediaInfo mediainfo_;
        public MediaInfo MediaInfo
        {
            get { return mediainfo_; }
            set { mediainfo_ = value; }
        }

        private int? ac3bsid_ = null;
        public int? AC3Bsid
        {
            get { return ac3bsid_; }
            set { ac3bsid_ = value; }
        }
    }
}
