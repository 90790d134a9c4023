// Stand-in for the Direct3D 9 device: nothing is rasterised, every draw is recorded in Drawing.Draws.
using System;
using System.Collections.Generic;
using System.IO;

namespace melvimex
{
    public static class Drawing
    {
        public enum CacheSpace { Transition, Effect }

        public class DrawRecord
        {
            public DrawArg Arg;
            public string Technique;
            public Dictionary<string, object> Values;
        }

        public static readonly List<DrawRecord> Draws = new List<DrawRecord>();
        static bool lost;

        public static unsafe void initialize(IntPtr window)
        {
            NativeCaps caps = new NativeCaps();
            caps.DevCaps = 0x10000u;            // hardware transform and lighting
            caps.Caps2 = 0x20000000u;           // dynamic textures
            caps.PrimitiveMiscCaps = 0x800u;    // blend op
            caps.VertexShaderVersion = 0xFFFE0300u;
            caps.PixelShaderVersion = 0xFFFF0300u;
            DrawingCaps.initialize(&caps);
        }

        public static void Draw(DrawArg arg)
        {
            var record = new DrawRecord { Arg = arg };
            if (arg.Effect != null)
            {
                record.Technique = arg.Effect.Technique;
                record.Values = new Dictionary<string, object>(arg.Effect.Values);
            }
            lock (Draws) Draws.Add(record);
        }

        public static Vertex CreateRectVertex(CacheSpace space, int width, int height, bool flag)
        {
            return new Vertex(width, height, 0f, 0f, 1f, 1f);
        }

        public static Vertex CreateRectVertexUVShift(int tex_width, int tex_height, int x, int y, int size, bool flag)
        {
            return new Vertex(size, size, (float)x / tex_width, (float)y / tex_height,
                (float)(x + size) / tex_width, (float)(y + size) / tex_height);
        }

        /// <summary>
        /// In this stub, device loss comes only from this call. A real Direct3D 9 device becomes
        /// lost by itself, for example when a full-screen window loses focus.
        /// </summary>
        public static void loseDevice()
        {
            lost = true;
        }

        public static bool isDeviceLost()
        {
            return lost;
        }

        /// <summary>
        /// Always reports success here, whereas resetting a Direct3D 9 device can fail and leave it
        /// lost.
        /// </summary>
        public static bool resetDevice()
        {
            DrawingResourceManager.onLostDevice();
            DrawingResourceManager.onResetDevice();
            lost = false;
            return true;
        }
    }

    /// <summary>A device resource of the stand-in: it only notes whether the device took it away.</summary>
    public abstract class DeviceResource : DrawingResource
    {
        public bool Lost;

        public override void onLostDevice() { Lost = true; }
        public override void onResetDevice() { Lost = false; }
    }

    public abstract class Texture : DeviceResource
    {
        protected Texture(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public class TargetTexture : Texture
    {
        public readonly int actualWidth, actualHeight;

        public TargetTexture(int width, int height, int actual_width, int actual_height, ColorFmt format)
            : base(width, height)
        {
            actualWidth = actual_width;
            actualHeight = actual_height;
        }
    }

    public abstract class StaticTexture : Texture
    {
        protected StaticTexture(int width, int height) : base(width, height) { }
    }

    /// <summary>A PNG file; only its size is read, from the IHDR header.</summary>
    public class TextureFromFile : StaticTexture
    {
        public TextureFromFile(string path) : this(ReadHeader(path)) { }

        private TextureFromFile(byte[] header)
            : base(BigEndian(header, 16), BigEndian(header, 20)) { }

        static byte[] ReadHeader(string path)
        {
            var header = new byte[24];
            using (var file = File.OpenRead(path))
            {
                if (file.Read(header, 0, 24) != 24 || header[1] != 'P' || header[2] != 'N' || header[3] != 'G')
                    throw new InvalidDataException("not a PNG file: " + path);
            }
            return header;
        }

        static int BigEndian(byte[] b, int at)
        {
            return b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];
        }
    }

    public class Vertex : DeviceResource
    {
        public readonly int Width, Height;
        public readonly float U0, V0, U1, V1;

        public Vertex(int width, int height, float u0, float v0, float u1, float v1)
        {
            Width = width;
            Height = height;
            U0 = u0; V0 = v0; U1 = u1; V1 = v1;
        }
    }

    /// <summary>An effect file's technique and parameters as last set.</summary>
    public class DrawingEffect : DeviceResource
    {
        public readonly string Path;
        public string Technique;
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public DrawingEffect(string fxo_path)
        {
            Path = fxo_path;
        }

        public void setTechnique(string name) { Technique = name; }
        public void setFloat(string name, float value) { Values[name] = value; }
        public void setFloatArray(string name, float[] value) { Values[name] = (float[])value.Clone(); }
        public void setMatrix(string name, float[] value) { Values[name] = value == null ? null : (float[])value.Clone(); }
    }

    public class PixelShader : DeviceResource
    {
        public readonly string Path;

        public PixelShader(string path)
        {
            Path = path;
        }
    }

    public struct NativeCaps
    {
        public uint DevCaps, Caps2, Caps3, PrimitiveMiscCaps, TextureCaps, VertexShaderVersion, PixelShaderVersion;
    }

    public struct NativeAuxiliary
    {
    }
}
