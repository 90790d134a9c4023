/*
 * Extracts GPS fixes from a video file's MDPM user-data blocks. Parse streams the file in
 * 65536-byte chunks and strips emulation prevention bytes into a growing buffer. It passes that
 * buffer to parseBlocks, which finds each signature and hands complete blocks to readBlock; the
 * bytes it reports as finished are removed, and the rest carries into the next chunk. readBlock
 * fills a GPSInfo from tag and value entries, combining three rational parts per angle into a
 * GPSRational, and tryAddCoordinate appends the fix to Coordinates. The maker id lives in one
 * field that each block carrying it overwrites, and OnParsed reports progress after every chunk.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace melvimex {
	/// <summary>
	/// Three Rational parts read as whole units, minutes and seconds; Rational does the per-part
	/// arithmetic.
	/// </summary>
	public class GPSRational {
		private Rational hours;
		private Rational minutes;
		private Rational seconds;
		public Rational Hours { get { return this.hours; } set { this.hours = value; } }
		public Rational Minutes { get { return this.minutes; } set { this.minutes = value; } }
		public Rational Seconds { get { return this.seconds; } set { this.seconds = value; } }
		public GPSRational(ulong[] data) {
			this.hours = new Rational(data[0]);
			this.minutes = new Rational(data[1]);
			this.seconds = new Rational(data[2]);
		}
		/// <summary>
		/// Expects at least 24 bytes: three 8-byte pieces at offsets 0, 8 and 16, each given to
		/// Rational's byte-array constructor.
		/// </summary>
		public GPSRational(byte[] bytes) {
			byte[] hoursBytes = new byte[8];
			byte[] minutesBytes = new byte[8];
			byte[] secondsBytes = new byte[8];
			System.Array.Copy(bytes, 0, hoursBytes, 0, 8);
			System.Array.Copy(bytes, 8, minutesBytes, 0, 8);
			System.Array.Copy(bytes, 16, secondsBytes, 0, 8);
			this.hours = new Rational(hoursBytes);
			this.minutes = new Rational(minutesBytes);
			this.seconds = new Rational(secondsBytes);
		}
		public GPSRational(short h_num, short h_denom, short m_num, short m_denom, short s_num, short s_denom) {
			this.hours = new Rational(h_num, h_denom);
			this.minutes = new Rational(m_num, m_denom);
			this.seconds = new Rational(s_num, s_denom);
		}
		/// <summary>
		/// Sums the parts in base 60, e.g. 35, 30 and 36 give 35 + 30/60 + 36/3600 = 35.51.
		/// </summary>
		public double ToDouble() {
			double degrees = hours.ToDouble() + this.minutes.ToDouble() / 60.0;
			return (this.seconds.ToDouble() / 3600.0) + degrees;
		}
		/// <summary>
		/// Joins the three parts' decimal values with separator, e.g. 35, 30 and 36 with "," give
		/// "35,30,36".
		/// </summary>
		public string ToString(string separator) {
			return ((((this.hours.ToDouble() + separator) + this.minutes.ToDouble()) + separator) + this.seconds.ToDouble());
		}
		/// <summary>
		/// Same values with degree, minute and second marks, e.g. 35° 30' 36".
		/// </summary>
		public override string ToString() {
			return (((((this.hours.ToDouble() + "° ") + this.minutes.ToDouble()) + "' ") + this.seconds.ToDouble()) + "\"");
		}
	}
	/// <summary>
	/// Plain holder for one MDPM GPS fix; readBlock sets the reference, status and mode members to
	/// the raw four-byte entry values, and each setter stores the given reference.
	/// </summary>
	public class GPSInfo
	{
		private byte[] versionId;
		private byte[] latitudeRef;
		private GPSRational latitude;
		private byte[] longitudeRef;
		private GPSRational longitude;
		private byte altitudeRef;
		private Rational altitude;
		private GPSRational timeStamp;
		private byte[] status;
		private byte[] measureMode;
		public GPSInfo()
		{ }
		public byte[] GPSVersionID
		{
			get
			{
				return this.versionId;
			}
			set
			{
				this.versionId = value;
			}
		}
		public byte[] GPSLatitudeRef
		{
			get
			{
				return this.latitudeRef;
			}
			set
			{
				this.latitudeRef = value;
			}
		}
		public GPSRational GPSLatitude
		{
			get
			{
				return this.latitude;
			}
			set
			{
				this.latitude = value;
			}
		}
		public byte[] GPSLongitudeRef
		{
			get
			{
				return this.longitudeRef;
			}
			set
			{
				this.longitudeRef = value;
			}
		}
		public GPSRational GPSLongitude
		{
			get
			{
				return this.longitude;
			}
			set
			{
				this.longitude = value;
			}
		}
		public byte GPSAltitudeRef
		{
			get
			{
				return this.altitudeRef;
			}
			set
			{
				this.altitudeRef = value;
			}
		}
		public Rational GPSAltitude
		{
			get
			{
				return this.altitude;
			}
			set
			{
				this.altitude = value;
			}
		}
		public GPSRational GPSTimeStamp
		{
			get
			{
				return this.timeStamp;
			}
			set
			{
				this.timeStamp = value;
			}
		}
		public byte[] GPSStatus
		{
			get
			{
				return this.status;
			}
			set
			{
				this.status = value;
			}
		}
		public byte[] GPSMeasureMode
		{
			get
			{
				return this.measureMode;
			}
			set
			{
				this.measureMode = value;
			}
		}
	}
	public class AVCParser
	{
		private string path;
		/// <summary>
		/// Checked by Parse before each read; a chunk already read is still processed in full.
		/// </summary>
		private bool cancelRequested;
		private List<GPSInfo> coordinates;
		/// <summary>
		/// Overwritten by each 0xE0 entry in any block, so after Parse it holds the last one seen.
		/// </summary>
		private short makerId;
		private AVCParserParsedHandler parsedHandler;
        /// <summary>
        /// Adds info only if the first byte of its latitude ref is one of two accepted values and
        /// the first byte of its longitude ref is one of two others, returning whether it was
        /// added; readBlock checks that both ref arrays are non-null before calling.
        /// </summary>
        private bool tryAddCoordinate(GPSInfo info)
        {
            List<GPSInfo> list = this.coordinates;
            if ((list != null) && (info != null))
            {
                if (((((info.GPSLatitudeRef[0] != 0x4e) && (info.GPSLatitudeRef[0] != 0x53)) || ((info.GPSLongitudeRef[0] != 0x45) && (info.GPSLongitudeRef[0] != 0x57)))))
                {
                    return false;
                }
                else
                {
                    list.Add(info);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
		/// <summary>
		/// Only stores the path; Parse opens the file.
		/// </summary>
		public AVCParser(string filePath) {
			path = filePath;
			cancelRequested = false;
			coordinates = new List<GPSInfo>();
		}
		public void Cancel() {
			this.cancelRequested = true;
		}
		/// <summary>
		/// The 16-byte user data UUID of an AVCHD MDPM block, then "MDPM".
		/// </summary>
		private static readonly byte[] mdpmSignature = {
			0x17, 0xEE, 0x8C, 0x60, 0xF8, 0x4D, 0x11, 0xD9, 0x8C, 0xD6, 0x08, 0x00, 0x20, 0x0C, 0x9A, 0x66,
			(byte)'M', (byte)'D', (byte)'P', (byte)'M' };
		/// <summary>
		/// Reads the file in chunks and gathers the GPS fix and maker id of each MDPM block (H.264
		/// SEI user data), raising OnParsed with the fraction read after each chunk. Emulation
		/// prevention bytes (00 00 03) are removed first. Stops when Cancel is called.
		/// </summary>
		public void Parse() {
			// Holds unescaped bytes not yet consumed; a block cut by a chunk boundary stays here
			// until the next chunk completes it.
			List<byte> data = new List<byte>();
			byte[] chunk = new byte[65536];
			// Counts consecutive zero bytes and is kept across chunks, so an escape split between
			// two chunks is still removed.
			int zeros = 0;
			using (FileStream file = new FileStream(this.path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				int read;
				while (!this.cancelRequested && (read = file.Read(chunk, 0, chunk.Length)) > 0) {
					for (int i = 0; i < read; i++) {
						// After two zeros a 3 is dropped and the count reset, so 00 00 03 01
						// becomes 00 00 01.
						if (zeros >= 2 && chunk[i] == 3) {
							zeros = 0;
							continue;
						}
						zeros = (chunk[i] == 0) ? zeros + 1 : 0;
						data.Add(chunk[i]);
					}
					data.RemoveRange(0, this.parseBlocks(data));
					// Progress is the fraction of the file read, e.g. 131072 of 524288 bytes gives
					// 0.25.
					this.raise_OnParsed(this, (double)file.Position / file.Length);
				}
			}
		}
		/// <summary>
		/// Reads every whole block in data and returns how many leading bytes are done with; a
		/// block cut off by the chunk's end is kept for the next call.
		/// </summary>
		private int parseBlocks(List<byte> data) {
			int pos = 0;
			while (true) {
				int found = indexOfSignature(data, pos);
				if (found < 0) {
					// With no further signature, the last 19 bytes (signature length minus one)
					// are kept, because a signature could start there and end in the next chunk;
					// Max still drops everything before pos. With fewer than 19 bytes and pos 0,
					// nothing is dropped.
					return Math.Max(pos, data.Count - (mdpmSignature.Length - 1));
				}
				int count_at = found + mdpmSignature.Length;
				// A block is one count byte plus count entries of 5 bytes each, e.g. a count of 3
				// needs 16 bytes after the signature. If any of it is missing, returning found
				// keeps the signature at the buffer start so the block is retried once more data
				// arrives.
				if (count_at >= data.Count || count_at + 1 + data[count_at] * 5 > data.Count) {
					return found;
				}
				this.readBlock(data, count_at + 1, data[count_at]);
				// Searching resumes right after this block's last entry.
				pos = count_at + 1 + data[count_at] * 5;
			}
		}
		/// <summary>
		/// Plain byte-by-byte scan; returns the first match at or after start, or -1 when no full
		/// signature fits in data.
		/// </summary>
		private static int indexOfSignature(List<byte> data, int start) {
			for (int i = start; i + mdpmSignature.Length <= data.Count; i++) {
				int k = 0;
				while (k < mdpmSignature.Length && data[i + k] == mdpmSignature[k]) k++;
				if (k == mdpmSignature.Length) return i;
			}
			return -1;
		}
		/// <summary>
		/// Each entry is a tag byte and four data bytes; a rational is a big-endian 16-bit
		/// numerator and denominator.
		/// </summary>
		private void readBlock(List<byte> data, int at, int count) {
			GPSInfo info = new GPSInfo();
			short[] latitude = null, longitude = null, timeStamp = null;
			for (int k = 0; k < count; k++) {
				int tag = data[at + k * 5];
				byte[] value = data.GetRange(at + k * 5 + 1, 4).ToArray();
				// e.g. value 00 23 00 01 gives num 35 and denom 1.
				short num = (short)((value[0] << 8) | value[1]);
				short denom = (short)((value[2] << 8) | value[3]);
				switch (tag) {
				case 0xB0: info.GPSVersionID = value; break;
				case 0xB1: info.GPSLatitudeRef = value; break;
				// The tag's offset picks the part, so 0xB2, 0xB3 and 0xB4 fill the first, second
				// and third rational.
				case 0xB2: case 0xB3: case 0xB4: setPart(ref latitude, tag - 0xB2, num, denom); break;
				case 0xB5: info.GPSLongitudeRef = value; break;
				case 0xB6: case 0xB7: case 0xB8: setPart(ref longitude, tag - 0xB6, num, denom); break;
				case 0xB9: info.GPSAltitudeRef = value[0]; break;
				case 0xBA: info.GPSAltitude = new Rational(num, denom); break;
				case 0xBB: case 0xBC: case 0xBD: setPart(ref timeStamp, tag - 0xBB, num, denom); break;
				case 0xBE: info.GPSStatus = value; break;
				case 0xBF: info.GPSMeasureMode = value; break;
				// Only the numerator half is kept, and it goes on the parser rather than on the
				// fix.
				case 0xE0: this.makerId = num; break;
				}
			}
			// An angle with no parts present stays null; one with some parts missing gets 0 and 0
			// for them from setPart's zeroed array.
			info.GPSLatitude = toGPSRational(latitude);
			info.GPSLongitude = toGPSRational(longitude);
			info.GPSTimeStamp = toGPSRational(timeStamp);
			// A fix without both reference entries is dropped, since tryAddCoordinate reads the
			// first byte of each.
			if (info.GPSLatitudeRef != null && info.GPSLongitudeRef != null) {
				this.tryAddCoordinate(info);
			}
		}
		/// <summary>
		/// Allocates six shorts on first use as numerator and denominator pairs; part index i goes
		/// to slots 2i and 2i+1.
		/// </summary>
		private static void setPart(ref short[] parts, int index, short num, short denom) {
			if (parts == null) parts = new short[6];
			parts[index * 2] = num;
			parts[index * 2 + 1] = denom;
		}
		private static GPSRational toGPSRational(short[] p) {
			return (p == null) ? null : new GPSRational(p[0], p[1], p[2], p[3], p[4], p[5]);
		}
		public List<GPSInfo> Coordinates { get { return this.coordinates; } }
		public short MakerID { get { return this.makerId; } }
		/// <summary>
		/// Add and remove are synchronized on the parser instance, so concurrent subscriptions
		/// cannot lose each other's Combine or Remove.
		/// </summary>
		public event AVCParserParsedHandler OnParsed {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				parsedHandler = (AVCParserParsedHandler) System.Delegate.Combine(parsedHandler, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				parsedHandler = (AVCParserParsedHandler) System.Delegate.Remove(parsedHandler, value);
			}
		}
		protected void raise_OnParsed(AVCParser sender, double progress) {
			// The delegate is copied first so an unsubscribe between the null check and the call
			// cannot leave it null.
			AVCParserParsedHandler handler = parsedHandler;
			if (handler != null) {
				handler(sender, progress);
			}
		}
	}
}
