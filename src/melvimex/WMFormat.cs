/*
 * Display names for Windows Media audio and video codecs, plus audio format descriptions, held in
 * public static arrays listed from newest codec or lowest bitrate.
 */
namespace melvimex {
public class WMFormat {
    public static string[] AUDIO_CODEC_TABLE = { 
        "Windows Media Audio 9.2", 
        "Windows Media Audio 9.1", 
        "Windows Media Audio 9", 
        "Windows Media Audio V8", 
        "Windows Media Audio V7", 
    };
    public static string[] VIDEO_CODEC_TABLE = { 
        "Windows Media Video 9", 
        "Windows Media Video V8", 
        "Windows Media Video V7", 
    };

    /// <summary>
    /// Bitrates under 100 kbps carry a leading space, so every entry has the same length.
    /// </summary>
    public static string[] AUDIO_FORMAT_TABLE = {
        " 32 kbps, 44 kHz, stereo CBR",
        " 48 kbps, 44 kHz, stereo CBR",
        " 64 kbps, 44 kHz, stereo CBR",
        " 96 kbps, 44 kHz, stereo CBR",
        "128 kbps, 44 kHz, stereo CBR",
        "160 kbps, 44 kHz, stereo CBR",
        "192 kbps, 44 kHz, stereo CBR",
        "256 kbps, 44 kHz, stereo CBR",
    };
}
}
