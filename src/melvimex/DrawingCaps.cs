/*
 * Holds a process-wide copy of the device capability block and answers yes/no and version
 * questions by testing bits in it. initialize must run before any query, because every query
 * dereferences the shared pointer without a null check, and unInitialize releases the block.
 * ScreenSaverBlock keeps one reference-counted timer that calls ModuleFunctions.keepAwake while at
 * least one caller has started it and not yet stopped it. DigitalInkProperty bundles pen settings
 * for ink drawing, with a clamped stroke size and a copy method that detaches its attribute and
 * stroke-collection objects. Two small classes carry the text and mode for combo box entries.
 */
using System;
using System.Diagnostics;

namespace melvimex {
    public class DrawingCaps {
        /// <summary>
        /// Native block owned by this class. It is allocated once by initialize and freed by
        /// unInitialize, and null means the caps are not loaded.
        /// </summary>
        private static unsafe NativeCaps* __caps;
        private static unsafe NativeAuxiliary* __gpu_info;

        /// <summary>
        /// Copies the device caps into the shared block, allocating it on first use.
        /// </summary>
        public static unsafe void initialize(NativeCaps* caps)
        {
            // Repeat calls reuse the existing block, so a second initialize only overwrites the
            // stored caps with the newer values. The struct is copied by value, so later changes
            // to the caller's caps are not seen here.
            if (__caps == null) {
                __caps = (NativeCaps*)NativeMethods.Allocate((uint)sizeof(NativeCaps));
            }
            *__caps = *caps;
        }

        /// <summary>
        /// Frees the block and resets the pointer to null, so a second call does nothing and a
        /// later initialize allocates afresh. Queries must not run again until initialize has been
        /// called.
        /// </summary>
        public static unsafe void unInitialize()
        {
            if (__caps != null) {
                ModuleFunctions.free(__caps);
                __caps = null;
            }
        }

        /// <summary>
        /// Fails when the blend-op bit is clear, or when the texture caps demand power-of-two sizes
        /// without the conditional non-power-of-two allowance. For example, TextureCaps 0x2 gives
        /// false, while 0x102 or 0x0 passes this check.
        /// </summary>
        public static unsafe bool canBasicFunctions() {
            //  PrimitiveMiscCaps = D3DPMISCCAPS_BLENDOP
            if (0 == (__caps->PrimitiveMiscCaps & 0x800u)) {
                return false;
            }
            //  TextureCaps = D3DPTEXTURECAPS_NONPOW2CONDITIONAL, D3DPTEXTURECAPS_POW2
            uint texture_caps = __caps->TextureCaps;
            if ((0 == (texture_caps & 0x100u)) && (0 != (texture_caps & 0x2u))) {
                return false;
            }
            return true;
        }
        
        public static unsafe bool canUseDynamicTexture() {
            //  Caps2       = D3DCAPS2_DYNAMICTEXTURES
            return 0 != (__caps->Caps2 & 0x20000000u);
        }

        public static unsafe bool isSoftwareGetRenderTarget() {
            //  Caps3       = D3DCAPS3_COPY_TO_SYSTEMMEM
            return 0 != (__caps->Caps3 & 0x200u);
        }

        /// <summary>
        /// Decodes the packed version: bits 8-15 become the whole part, and bits 0-7 become the
        /// fraction by dividing the low byte by the smallest power of ten greater than it. For a
        /// low word 0x0214, n is 2 and x is 20, divx grows to 100, and the result is 2.2.
        /// </summary>
        public static unsafe float getPixelShaderVersion() {
            float divx;
            float n, x;
            n = (__caps->PixelShaderVersion >> 8) & 0xff;
            x = __caps->PixelShaderVersion & 0xff;
            divx = 1f;
            // A zero minor byte skips the loop and leaves divx at 1, so 0x0300 yields 0/1 + 3 =
            // 3.0.
            if (1f <= x) {
                // Multiplies by ten until x/divx drops below 1: x = 5 stops at 10 and adds .5,
                // while x = 20 stops at 100 and adds .2.
                do {
                    divx *= 10f;
                } while (1 <= (double)x / (double)divx);
            }
            return (float)((double)x / (double)divx + n);
        }

        /// <summary>
        /// Returns the fixed 2.0 unless the DevCaps bit 0x10000 is set and VertexShaderVersion is
        /// at least 0xFFFE0000; a value of 0 therefore gives 2.0. Otherwise it decodes bits 8-15
        /// and 0-7 exactly as getPixelShaderVersion does.
        /// </summary>
        public static unsafe float getVertexShaderVersion() {
            if (0 == (__caps->DevCaps & 0x10000u) || 
                0xFFFE0000u > __caps->VertexShaderVersion) {
                return 2.0f;
            }
            float divx;
            float n, x;
            n = (__caps->VertexShaderVersion >> 8) & 0xff;
            x = __caps->VertexShaderVersion & 0xff;
            divx = 1f;
            if (1f <= x) {
                do {
                    divx *= 10f;
                } while (1 <= (double)x / (double)divx);
            }
            return (float)((double)x / (double)divx + n);
        }

        /// <summary>
        /// Returns false under exactly the condition that lets getVertexShaderVersion decode the
        /// stored version. A true result here therefore goes with the fixed 2.0 from that method.
        /// </summary>
        public static unsafe bool isSoftwareVertexProcessing() {
            //  DevCaps     = D3DDEVCAPS_HWTRANSFORMANDLIGHT

            if ((0 != (__caps->DevCaps & 0x10000u) &&
                0xFFFE0000u <= __caps->VertexShaderVersion)) {
                return false;
            }
            return true;
        }
    }

/// <summary>
/// Reference-counts the callers that need the keep-awake timer. Only the first start runs the
/// timer, and only the stop that brings the count back to zero halts it, so nested start/stop pairs
/// from several callers share one timer.
/// </summary>
public static class ScreenSaverBlock
{
    static private System.Timers.Timer timer;
    static private int count;

    // タイマー開始
    public static void start()
    {
        // start and stop take the same lock, so the count change and the timer start or stop
        // happen together.
        lock (typeof(ScreenSaverBlock))
        {
            // Post-increment compares the old value, so only the 0 to 1 transition starts the
            // timer; later starts just raise the count.
            if (0 == count++)
            {
                timer.Start();
            }
        }
    }
    // タイマー閉塞
    public static void stop()
    {
        lock (typeof(ScreenSaverBlock))
        {
            // Pre-decrement compares the new value, so only the 1 to 0 transition stops the timer.
            // Each stop must match an earlier start.
            if (0 == --count)
            {
                timer.Stop();
            }
            // Debug.Assert is evaluated only in debug builds, so release builds do not report an
            // unmatched stop.
            Debug.Assert(0 <= count);
        }
    }
    // クラスのリセット処理
    static ScreenSaverBlock()
    {
        // Timer interval is 10 seconds, and each elapse calls ModuleFunctions.keepAwake on a
        // thread pool thread.
        timer = new System.Timers.Timer(10 * 1000);
        timer.Elapsed += new System.Timers.ElapsedEventHandler(ModuleFunctions.keepAwake);
        count = 0;
    }
}
}

namespace melvimex {
    /// <summary>
    /// Pen settings for one ink canvas: drawing attributes, stroke size, style and shake modes, and
    /// a view stroke collection with its read time. The public static fields are shared defaults
    /// and limits for every instance, and any code can change them.
    /// </summary>
    public class DigitalInkProperty
    {
        //
        // 現在のカレント定数
        //
        public static double DefaultSize = 1;
        /// <summary>
        /// MinSize and MaxSize are the bounds that the size setter enforces through
        /// OverriddenMinSize and OverriddenMaxSize, unless a subclass overrides those.
        /// </summary>
        public static double MinSize = 0.01;
        public static double MaxSize = 10;
        public static float MousePressureNoPressureValue = 0.5f;
        public static double DefaultSourceWidth = 640;
        public static double DefaultSourceHeight = 480;
        public static double STANDARD_SIZE=10;

        //
        // 現在のカレント変数
        //
        protected double privateSize;
        public bool restrictRendering;
        public bool obtainedStrokeCollectionIsUpdated;
        public DigitalInkEditingMode digitalInkEditingMode;
        public System.Windows.Ink.DrawingAttributes drawingAttributes;
        public string shapePresetName;
        public StrokeStyleMode styleMode;
        public GUIDStrokeCollection viewStrokeCollection;
        public StrokeMotionShakeMode motionShakeMode;
        public StrokeMovementShakeMode movementShakeMode;
        public StrokeColorShakeMode colorShakeMode;
        public StrokeBlinkShakeMode blinkShakeMode;
        public Int64 readTimeOfViewStrokeCollection;

        /// <summary>
        /// Subclasses override these three properties to supply their own default and limits. The
        /// base versions read the statics on each call, so later changes to the statics take
        /// effect.
        /// </summary>
        protected virtual double OverriddenDefaultSize
        {
            get
            {
                return DigitalInkProperty.DefaultSize;
            }
        }
        protected virtual double OverriddenMinSize
        {
            get
            {
                return DigitalInkProperty.MinSize;
            }
        }
        protected virtual double OverriddenMaxSize
        {
            get
            {
                return DigitalInkProperty.MaxSize;
            }
        }

        //
        // 現在のカレント関数
        //
        //  コンストラクタ
        public DigitalInkProperty()
        {
            // 変数
            this.restrictRendering = false;
            this.obtainedStrokeCollectionIsUpdated = false;
            this.digitalInkEditingMode = DigitalInkEditingMode.Ink;
            this.drawingAttributes = new System.Windows.Ink.DrawingAttributes();
            // Width and Height use the static DefaultSize directly, not OverriddenDefaultSize.
            this.drawingAttributes.Width = DigitalInkProperty.DefaultSize;
            this.drawingAttributes.Height = DigitalInkProperty.DefaultSize;
            this.drawingAttributes.StylusTip = System.Windows.Ink.StylusTip.Ellipse;
            System.Windows.Media.Color clr = System.Windows.Media.Color.FromArgb(0xff, 0xff, 0xff, 0xff);
            this.drawingAttributes.Color = clr;
            this.drawingAttributes.FitToCurve = true;
            this.drawingAttributes.IgnorePressure = false;
            this.drawingAttributes.IsHighlighter = false;
            // Assigns through the virtual size setter, so a subclass override runs here before the
            // subclass constructor body does, and the value is clamped to the overridden range.
            this.size = DigitalInkProperty.DefaultSize;
            this.shapePresetName = null;
            this.styleMode = StrokeStyleMode.Normal;
            this.viewStrokeCollection = new GUIDStrokeCollection();
            this.readTimeOfViewStrokeCollection=0;
            this.motionShakeMode = StrokeMotionShakeMode.None;
            this.movementShakeMode = StrokeMovementShakeMode.None;
            this.colorShakeMode = StrokeColorShakeMode.None;
            this.blinkShakeMode = StrokeBlinkShakeMode.None;
        }
        // 太さを、許容値範囲内でセットする
        public virtual double size
        {
            get
            {
                return this.privateSize;
            }
            set
            {
                // Clamps to the virtual Overridden values, so a subclass can set its own range; by
                // default 0.001 becomes 0.01 and 50 becomes 10.
                if (value < OverriddenMinSize) value = OverriddenMinSize;
                else if (OverriddenMaxSize < value) value = OverriddenMaxSize;
                this.privateSize = value;
            }
        }
        // プロパティ深コピー
        public DigitalInkProperty deepCopy()
        {
            // MemberwiseClone creates an object of the same runtime type with every field copied
            // shallowly. Value fields and the immutable string need nothing more, but without the
            // next two lines the copy and the original would share one DrawingAttributes and one
            // stroke collection.
            DigitalInkProperty prop = (DigitalInkProperty)this.MemberwiseClone();
            prop.drawingAttributes = this.drawingAttributes.Clone();
            prop.viewStrokeCollection = this.viewStrokeCollection.Clone();
            return prop;
        }
    }
}
namespace melvimex {
    //ComboBoxに表示するリストアイテムのパラメータファイルクラス
    public class DigitalInkEditingModeListParam
    {
        public string itemName;
        public string itemGroup;
        public DigitalInkEditingMode itemMode;
        public string itemTips;
        /// <summary>
        /// Data for one combo box entry: display name, group, the editing mode it selects and its
        /// tip text. The public fields are set only by this constructor.
        /// </summary>
        public DigitalInkEditingModeListParam(string name, string group, DigitalInkEditingMode mode, string tips)
        {
            this.itemName = name;
            this.itemGroup = group;
            this.itemMode = mode;
            this.itemTips = tips;
        }
    }
    //ComboBoxに表示するリストアイテムのパラメータファイルクラス
    public class InkCanvasShapePresetListParam
    {
        public string itemName;
        public string itemGroup;
        public System.Windows.Ink.StylusTip itemShape;
        public StrokeStyleMode itemStyleMode;
        /// <summary>
        /// Data for one shape preset entry: display name, group, stylus tip shape and stroke style.
        /// The constructor stores the values unchanged.
        /// </summary>
        public InkCanvasShapePresetListParam(string name, string group, System.Windows.Ink.StylusTip shape, StrokeStyleMode style_mode)
        {
            this.itemName = name;
            this.itemGroup = group;
            this.itemShape = shape;
            this.itemStyleMode = style_mode;
        }
    }
}
