/*
 * Reads pixel size and orientation of an image's first frame through the WPF bitmap decoder.
 * Instances come only from create, and any failure reaches the caller as
 * NotSupportedFileException.
 */
using System;

namespace melvimex {
	public class BitmapMediaInfo
	{
		private int width;
		private int height;
		/// <summary>
		/// Holds whatever getOrientation returns, which may be null.
		/// </summary>
		private System.Nullable<ushort> orientationValue;
		public static BitmapMediaInfo create(string file_path)
		{
            System.Windows.Media.Imaging.BitmapDecoder bitmap_decoder;
            BitmapMediaInfo info = new BitmapMediaInfo();
            try
            {
                using (System.IO.FileStream fs1 = new System.IO.FileStream(file_path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    // DelayCreation postpones decoding pixel data; size and metadata are read
                    // while the stream is still open inside the using block.
                    bitmap_decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(fs1, System.Windows.Media.Imaging.BitmapCreateOptions.DelayCreation, System.Windows.Media.Imaging.BitmapCacheOption.None);
                    if (bitmap_decoder != null)
                    {
                        if (bitmap_decoder.Frames.Count > 0)
                        {
                            info.width = bitmap_decoder.Frames[0].PixelWidth;
                            info.height = bitmap_decoder.Frames[0].PixelHeight;
							// Metadata can be null or a type other than BitmapMetadata. In that
							// case getOrientation receives null, and orientation may stay unset.
							System.Windows.Media.Imaging.BitmapMetadata metadata = bitmap_decoder.Frames[0].Metadata as System.Windows.Media.Imaging.BitmapMetadata;
							info.orientationValue = ModuleFunctions.getOrientation(metadata);
                        }
                        else
                        {
                            // This throw and the one below also land in the catch at the end, so
                            // callers receive them wrapped again with e as the inner exception.
                            throw new NotSupportedFileException("failed to get bitmap mediainfo (no decoder or no frame)");
                        }
                    }
                    else
                    {
                        throw new NotSupportedFileException("failed to get bitmap mediainfo (no decoder or no frame)");
                    }
                }
            }
            catch (System.Exception e)
            {
                // Every error, such as a missing file or an unreadable format, becomes
                // NotSupportedFileException carrying the original.
                throw new NotSupportedFileException("failed to get bitmap mediainfo", e);
            }
			return info;
        }
        public int pixelWidth { get { return this.width; } }
        public int pixelHeight { get { return this.height; } }
		public System.Nullable<ushort> orientation { get { return this.orientationValue; } }
	}
}
