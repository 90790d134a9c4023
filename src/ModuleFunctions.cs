using System.Timers;

static class ModuleFunctions
{
    const uint ES_SYSTEM_REQUIRED = 0x00000001;
    const uint ES_DISPLAY_REQUIRED = 0x00000002;

    internal static unsafe void free(void* memory)
    {
        NativeMethods.Free(memory);
    }

    /// <summary>Keeps the system and the display awake; ScreenSaverBlock's timer calls it.</summary>
    internal static void keepAwake(object sender, ElapsedEventArgs e)
    {
        NativeMethods.SetThreadExecutionState(ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
    }

    /// <summary>The EXIF orientation, or null when there is no metadata or no orientation in it.</summary>
    internal static ushort? getOrientation(System.Windows.Media.Imaging.BitmapMetadata metadata)
    {
        if (metadata == null) return null;
        return metadata.GetQuery("/app1/ifd/{ushort=274}") as ushort?;
    }
}
