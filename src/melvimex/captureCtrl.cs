/*
 * Holds one media item's metadata in a mutable struct and derives display values from it: frame
 * rate, frame count, display width and whether pixels are non-square. `save` writes most fields as
 * attributes of one "MediaInfo" node through a ProjectWriter. `ToString` builds localized text
 * through MessageTable and TimeFormat. CaptureSourceElement is an abstract Element for capture
 * sources. Its subclasses supply device control, capture and rendering, while the base class
 * provides no-op resource overrides, the event raisers and a Dispose that forwards to the base
 * class.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace melvimex
{
    public struct MediaInfo : IDeepCopyable
    {
        #region メンバ変数
        private string privateCreator;
        private int privateMajorVersion;
        private int privateMinorVersion;
        private int privateBuildVersion;

        private string privateFilePath;
        private long privateDuration;
        /// <summary>
        /// Divisor for FrameRate, FrameCount and Is60Por50P. Each of them checks it for zero first,
        /// so zero yields a 0 result rather than a division by zero.
        /// </summary>
        private long privateOneFrameTime;
        private bool privateHasVisual;
        private int privateWidth;
        private int privateHeight;
        /// <summary>
        /// Together with AspectRatioY this sets the display shape. An AspectRatioY of zero or less
        /// turns off the aspect scaling in DispWidth and IsNonSquarePixel.
        /// </summary>
        private int privateAspectRatioX;
        private int privateAspectRatioY;
        private bool privateIsInterlaced;
        private bool privateHasAudio;
        /// <summary>
        /// When this is true, ToString shows OriginalWidth and OriginalHeight instead of Width and
        /// Height.
        /// </summary>
        private bool privateIsProxy;
        private int privateOriginalWidth;
        private int privateOriginalHeight;
        private string privateDescription;
        private VideoStreamType privateVideoStreamType;
        private AudioStreamType privateAudioStreamType;
        #endregion

        #region プロパティ
        //メディアの作成元
        public string Creator
        {
            get { return privateCreator; }
            set { privateCreator = value; }
        }

        public int MajorVersion
        {
            get { return privateMajorVersion; }
            set { privateMajorVersion = value; }
        }

        public int MinorVersion
        {
            get { return privateMinorVersion; }
            set { privateMinorVersion = value; }
        }

        public int BuildVersion
        {
            get { return privateBuildVersion; }
            set { privateBuildVersion = value; }
        }

        //ファイルパス
        public string FilePath
        {
            get { return privateFilePath; }
            set { privateFilePath = value; }
        }
        //演出時間
        public long Duration
        {
            get { return privateDuration; }
            set { privateDuration = value; }
        }
        //1フレームの持続時間
        public long OneFrameTime
        {
            get { return privateOneFrameTime; }
            set { privateOneFrameTime = value; }
        }

        //画像が含まれるかどうか
        public bool HasVisual
        {
            get { return privateHasVisual; }
            set { privateHasVisual = value; }
        }

        //画像の幅
        public int Width
        {
            get { return privateWidth; }
            set { privateWidth = value; }
        }
        //画像の高さ
        public int Height
        {
            get { return privateHeight; }
            set { privateHeight = value; }
        }
        //画像の幅比
        public int AspectRatioX
        {
            get { return privateAspectRatioX; }
            set { privateAspectRatioX = value; }
        }
        //画像の高さ比
        public int AspectRatioY
        {
            get { return privateAspectRatioY; }
            set { privateAspectRatioY = value; }
        }

        //インタレースPSFフラグ
        public bool IsInterlaced
        {
            get { return privateIsInterlaced; }
            set { privateIsInterlaced = value; }
        }

        //音声が含まれるかどうか
        public bool HasAudio
        {
            get { return privateHasAudio; }
            set { privateHasAudio = value; }
        }

        //プロキシフラグ
        //（真の場合　Width、Height　は小さいサイズのとき）
        public bool IsProxy
        {
            get { return privateIsProxy; }
            set { privateIsProxy = value; }
        }

        public int OriginalWidth
        {
            get { return privateOriginalWidth; }
            set { privateOriginalWidth = value; }
        }

        public int OriginalHeight
        {
            get { return privateOriginalHeight; }
            set { privateOriginalHeight = value; }
        }

        //解説
        public string description
        {
            get { return privateDescription; }
            set { privateDescription = value; }
        }

        //フレームレートを取得する仮想プロパティ
        public double FrameRate
        {
            get
            {
                // Gives 1,000,000,000 divided by the frame time, in floating point. For example,
                // OneFrameTime 40,000,000 gives 25.0, and 33,366,667 gives about 29.97.
                return (privateOneFrameTime == 0) ? 0.0 : 1000000000.0 / privateOneFrameTime;
            }
        }

        //60P、50P判定
        public bool Is60Por50P
        {
            get
            {
                bool enable = false;
                if (1080 <= privateHeight && privateOneFrameTime != 0)
                {
                    double framerate = 1000000000.0 / privateOneFrameTime;
                    if (50.0 <= framerate) enable = true;
                }

                return enable;
            }
        }

        //演出総フレーム数
        public long FrameCount
        {
            get
            {
                // Integer division truncates any partial frame. Duration 1,010,000,000 with
                // OneFrameTime 40,000,000 gives 25, not 25.25.
                return (privateOneFrameTime == 0) ? 0 : privateDuration / privateOneFrameTime;
            }
        }

        //表示用ピクセル数
        public int DispWidth
        { get { return (0 < privateAspectRatioY) ? privateAspectRatioX * privateHeight / privateAspectRatioY : privateWidth; } }

        /// <summary>
        /// The display height is always the stored height. Only the width is rescaled by the aspect
        /// ratio.
        /// </summary>
        public int DispHeight
        { get { return privateHeight; } }

        /// <summary>
        /// Repeats the DispWidth formula and compares it with the stored width. For 720x480 at 4:3,
        /// the display width is 4*480/3 = 640, which is not 720, so the result is true. For
        /// 1920x1080 at 16:9 the display width is 1920, so the result is false.
        /// </summary>
        public bool IsNonSquarePixel
        { get { return (privateWidth != ((0 < privateAspectRatioY) ? privateAspectRatioX * privateHeight / privateAspectRatioY : privateWidth)); } }


        public VideoStreamType videoStreamType
        {
            get { return privateVideoStreamType; }
            set { privateVideoStreamType = value; }
        }

        public AudioStreamType audioStreamType
        {
            get { return privateAudioStreamType; }
            set { privateAudioStreamType = value; }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Writes only these attributes. Description, videoStreamType and audioStreamType are not
        /// part of the node. Booleans are written through bool.ToString, which gives "True" or
        /// "False".
        /// </summary>
        public void save(ProjectWriter writer)
        {
            writer.beginNode("MediaInfo");

            writer.writeAttribute("Creator", privateCreator);
            writer.writeAttribute("Major", privateMajorVersion.ToString());
            writer.writeAttribute("Minor", privateMinorVersion.ToString());
            writer.writeAttribute("Build", privateBuildVersion.ToString());

            writer.writeAttribute("FilePath", privateFilePath);
            writer.writeAttribute("Duration", privateDuration.ToString());
            writer.writeAttribute("OneFrameTime", privateOneFrameTime.ToString());
            writer.writeAttribute("HasVisual", privateHasVisual.ToString());
            writer.writeAttribute("Width", privateWidth.ToString());
            writer.writeAttribute("Height", privateHeight.ToString());
            writer.writeAttribute("AspectRatioX", privateAspectRatioX.ToString());
            writer.writeAttribute("AspectRatioY", privateAspectRatioY.ToString());
            writer.writeAttribute("IsInterlaced", privateIsInterlaced.ToString());

            writer.writeAttribute("HasAudio", privateHasAudio.ToString());

            writer.writeAttribute("IsProxy", privateIsProxy.ToString());
            writer.writeAttribute("OriginalWidth", privateOriginalWidth.ToString());
            writer.writeAttribute("OriginalHeight", privateOriginalHeight.ToString());

            writer.endNode();               //MediaInfo
        }


        //オブジェクト表示
        public override string ToString()
        {
            // When the media has a visual, the text shows its size. Without a visual, only the
            // duration is shown, to hundredths of a second.
            if (privateHasVisual)//画像が含まれる場合
            {
                int pltWidth, pltHeight;
                // A proxy stores a reduced Width and Height, so the original dimensions are shown
                // to the user instead.
                if (privateIsProxy)
                {
                    pltWidth = privateOriginalWidth;
                    pltHeight = privateOriginalHeight;
                }
                else
                {
                    pltWidth = privateWidth;
                    pltHeight = privateHeight;
                }

                string text;
                // Path.GetExtension returns null for a null path, and ToLower would then throw.
                // FilePath must therefore be set whenever HasVisual is true. Lower-casing makes
                // the match below case-insensitive, so ".JPG" counts as a still image.
                string ext = Path.GetExtension(privateFilePath).ToLower();
                switch (ext)
                {
                    case ".jpg":
                    case ".jpeg":
                    case ".png":
                    case ".bmp":
                    case ".gif":
                    case ".tiff":
                    case ".tif":
                        // Still-image extensions show width and height only, because a duration
                        // and frame rate are not shown for them.
                        text = string.Format("{0}:{1}  {2}:{3}",
                            MessageTable.get("textWidth"), pltWidth, MessageTable.get("textHeight"), pltHeight);
                        break;
                    default:
                        // All other media add a second line with the duration and the frame rate
                        // to two decimals, for example "25.00". A zero OneFrameTime shows a rate
                        // of 0.00.
                        text = string.Format("{0}:{1}  {2}:{3}\n{4}:{5}    {6}:{7:f2}",
                            MessageTable.get("textWidth"), pltWidth, MessageTable.get("textHeight"), pltHeight,
                            MessageTable.get("textDuration"), TimeFormat.toShortTimeString(privateDuration, TimeFormat.DISPLAYDIGIT.HUNDREDTHS_OF_SECOND, false),
                            MessageTable.get("textFrameRate"), FrameRate);
                        break;
                }

                return text;
            }
            else return MessageTable.get("textDuration") + ":"
                     + TimeFormat.toShortTimeString(privateDuration, TimeFormat.DISPLAYDIGIT.HUNDREDTHS_OF_SECOND, false);
        }

        #region GCD
        //最大公約数を求める
        public static int GetGCD(int m, int n)
        {
            int num;
            // Any zero or negative input returns 0 without looping. This keeps the subtraction
            // loop from running forever on a zero value.
            if (m > 0 && n > 0)      //０は不可　ゼロ除算回避
            {
                if (m == n) num = m;
                else
                {
                    // Euclid's algorithm by repeated subtraction: the smaller value is subtracted
                    // from the larger until the two are equal. For example, (12, 18) becomes (12,
                    // 6), then (6, 6), giving 6. For (3, 5) the steps are (3, 2), (1, 2), (1, 1),
                    // giving 1.
                    while (true)     //ユークリッドの互除法
                    {
                        if (n < m) m = m - n;
                        else n = n - m;
                        if (m <= 0 || n <= 0) { m = 0; break; }
                        if (m == n) break;
                    };
                    num = m;
                }
            }
            else
            {
                num = 0;
            }

            return num;
        }
        #endregion



        #endregion

    }//MediaInfo




    //取込み素材のGUI、カーソル操作、タイムライン制御を司る
    public abstract class CaptureSourceElement : Element
    {
        /// <summary>
        /// Backing field for the read-only State property. Only this class and its subclasses can
        /// change it.
        /// </summary>
        protected CaptureSourceStatus privateState;
        /// <summary>
        /// Declared as ValueType, the same type getMediaInfo returns, so code reading it gets a
        /// boxed struct that must be unboxed to its concrete type. It is null until a subclass
        /// assigns it.
        /// </summary>
        protected ValueType mediaInfo = null;


        /// <summary>
        /// 映像をEDIUS単位キャプチャする
        /// </summary>
        public abstract void OnDraw(TargetTexture output, DrawSchedule info);

        /// <summary>
        /// 音声の描画
        /// </summary>
        public abstract AudioPacket onRenderAudio(DrawSchedule info);

        /// <summary>
        /// デバイスにインターフェースする
        /// </summary>
        public abstract void SetUpInterfaceToDevices();

        /// <summary>	
        /// キャプチャデバイスのインターフェースを解放
        /// </summary>
        public abstract void ShutDownInterfaceToDevices();


        /// <summary>
        /// キャプチャデバイスのリストを取得する
        /// </summary>
        public abstract SortedList<string, string> GetConnectedVideoDevicesNameList();

        /// <summary>
        /// 音声取り込みデバイスのリストを取得する
        /// </summary>
        public abstract SortedList<string, string> GetConnectedAudioDevicesNameList();

        /// <summary>	
        /// キャプチャデバイスを選択する
        ///  (初期化情報)			
        ///  ビデオキャプチャデバイスの名前または参照文字列
        ///  オーディオキャプチャデバイスの名前または参照文字列(nullの場合は映像内の音声を取得しようとする)
        /// </summary>
        public abstract bool ChooseDevice(string video_device, string audio_device);


        /// <summary>
        /// キャプチャ素材のMediaInfo構造体情報を返す
        /// 				
        ///	MEDIAINFO {
        /// 	string FilePath;									//ファイルパス
        /// 	long   Duration;									//演出時間
        ///     long   OneFrameTime;                                //一フレームの持続時間（集計時間は丸められたもの）
        ///     VIDEOINFO VINFO {									//ビデオ情報
        ///			int  Width;										//ビデオの幅
        ///			int  Height;									//ビデオの高さ
        ///			int  AspectRatioX;								//ビデオの幅比
        ///			int  AspectRatioY;								//ビデオの高さ比
        ///     }
        ///		AUDIOINFO AINFO{									//オーディオ情報
        ///		}
        ///		SUBTITLEINFO SINFO{									//字幕情報
        ///		}
        /// }
        /// </summary>
        public abstract ValueType getMediaInfo();






        /// <summary>
        ///	デバイスの機能を制御する 
        /// 	引数：	cmd		capture device mode
        ///	
        /// 先行 UIをロックして、ステータスを在り得ない状態に変更して
        /// 実際の操作完了後、ステータスを正しく変更して UIアンロック
        /// 
        /// スレッドを使って、コマンドの送出。スレッドの実行完了のコールバック
        /// 
        /// </summary>
        public abstract void TransferDeviceCommand(CaptureDeviceMode cmd);


        /// <summary>
        /// キャプチャデバイスにインターフェースしているか
        /// </summary>
        public abstract bool HasInterfaceToDevices();




        /// <summary>
        /// デバイスを制御する (DVテープなど)
        /// </summary>		
        public abstract bool HasDeviceController();


        /// <summary>	
        /// 解析と視聴のみを行いファイルへの書き出しは行わない	
        /// キャプチャを開始する
        /// </summary>
        public abstract void WriteDeviceToFile(string file_path, string audio_device, int bitrate_index);


        /// <summary>
        /// デフォルトの音声デバイスで解析と視聴のみを行いファイルへの書き出しは行わない
        /// </summary>
        public abstract void WriteDeviceToFile(string file_path);


        /// <summary>
        /// ファイルをデバイスに書き込む
        /// </summary>
        public abstract void WriteFileToDevice(string file_path);


        /// <summary>
        /// デバイスへの書き込みをキャンセルする
        /// </summary>
        public abstract void CancelWriting();


        /// <summary>
        /// キャプチャデバイスの動作モードを通知する
        /// </summary>
        public abstract CaptureDeviceMode GetCaptureDeviceMode();


        public abstract void OnAnalyzedGrabInfo(bool isVideo, bool isAudio);

        /// <summary>
        /// レンダリングフォーマットタイプを通知する
        /// </summary>
        public abstract ColorFmt GetColorFmt();
        #region レンダリング関連


        /// <summary>
        /// 出力先となるテクスチャを結び付ける
        /// </summary>
        public abstract void SetOutputTexture(Texture texture);

        /// <summary>
        /// ビデオをレンダリングしたとき通知する
        /// （Timelineエレメントからの委譲）
        /// </summary>
        public abstract void OnRenderedSampleVideoData();

        /// <summary>
        /// 出力先オーディオ情報を返す
        /// </summary>
        public unsafe abstract void GetAudioSetting(AudioSetting* setting);

        /// <summary>
        /// 出力先となるCaptureAudioSampleパケットを指定する
        /// </summary>
        public abstract void SetOutputAudioPacket(AudioPacket packet);

        /// <summary>
        /// オーディオをレンダリングしたとき通知する
        /// （Timelineエレメントからの委譲）
        /// </summary>
        public abstract void OnRenderedSampleAudioData();

        /// <summary>
        /// YUY2テクスチャをRGBテクスチャに変換するピクセルシェーダを返す
        /// </summary>
        public abstract PixelShader GetYUY2ToRGBPixelShader();


        /// <summary>
        /// マスクテクスチャを通知する
        /// </summary>
        public abstract StaticTexture GetMaskTexture();


        public abstract CaptureOutputFormat GetOutputFormat();


        public abstract void OnResolutionChanged(int width, int height);

        /// <summary>
        /// Copies the delegate to a local before the null check. An unsubscribe on another thread
        /// between the check and the call then cannot leave a null to invoke. The other raise_
        /// helpers follow the same pattern.
        /// </summary>
        protected void raise_OnResolutionChangedEvt(Int32 value0, Int32 value1)
        {
        	CaptureSourceOnResolutionChanged handler = this.OnResolutionChangedEvt;
        	if (handler != null)
        		handler(value0, value1);
        }
        
        public abstract CapturePreviewVideoRenderFormat GetPreviewVideoRenderFormat();

        public abstract void OnRenderingError(Exception exception);
        #endregion


        public CaptureSourceElement()
        {
        }


        #region カスタマイズ関連
        /// <summary>
        /// These customization overrides do nothing or return defaults. Unless a subclass overrides
        /// them, isResourceReady and isReadyToDraw always report false, deepCopy returns null and
        /// save writes nothing.
        /// </summary>
        public override PluginResource CreatePluginResource() { return null; }  //インスタンスが消滅しても保持する資源を生成する
        public override void SetPluginResource(PluginResource res) { }          //インスタンスが消滅しても保持する資源をセットする
        public override void ControlInstanceResource(DrawSchedule schd, AudioSetting setting) { }  //毎フレーム資源を更新する場合に実装する
        public override void ClearInstanceResource() { }    //インスタンス資源を解放する
        public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting) { }     //インスタンス資源生成時に一度だけ呼ばれる
        public override void OnClearInstanceResource() { }  //インスタンス資源解放時に一度だけ呼ばれる
        public override bool isResourceReady(DrawSchedule schd) { return false; }   //スレッド環境向けインスタンス資源の使用可能状況を返す
        public override bool isReadyToDraw(DrawSchedule schd) { return false; }     //スレッドからの描画コマンド発行の準備が終えていたら真を返す
        public override object deepCopy() { return null; }                          //ディープコピーを行う（インスタンス資源は引き継がない）
        public override void save(ProjectWriter writer) { return; }     //プロジェクトのセーブ
        #endregion



        /// <summary>
        /// 映像をEDIUS単位で描画する
        /// </summary>
        public virtual void Draw(CycleTarget output, DrawSchedule info) { }

        /// <summary>
        /// 音声をレンダリングする
        /// </summary>
        public virtual AudioPacket renderAudio(DrawSchedule info) { return null; }


        /// <summary>
        /// 一時停止中の一コマの時間長を返す
        /// </summary>
        public virtual long OneFrameTime
        {
            // Inverts FrameRate on the same 1,000,000,000 scale as MediaInfo.FrameRate; a rate of
            // 25 gives 40,000,000. Subclasses may override this.
            get { return (long)(1000000000.0 / FrameRate); }
        }


        /// <summary>	
        /// キャプチャデバイスを選択する
        ///  (初期化情報)			
        ///  ビデオキャプチャデバイスの名前または参照文字列
        ///  オーディオキャプチャデバイスの名前または参照文字列(nullの場合は映像内の音声を取得しようとする)
        /// </summary>	
        public virtual bool ChooseDevice(string video_device)
        {
            // Passes null as the audio device to the two-argument abstract overload.
            return ChooseDevice(video_device, null);
        }


        /// <summary>
        /// ステータス
        /// </summary>
        public CaptureSourceStatus State { get { return privateState; } }


        /// <summary>
        /// Raised through raise_OnAnalyzed with two Boolean values from subclasses.
        /// </summary>
        public event CaptureSourceOnAnalyzed OnAnalyzed;

        protected void raise_OnAnalyzed( Boolean value0, Boolean value1 )
        {
        	CaptureSourceOnAnalyzed handler = this.OnAnalyzed;
        	if( handler != null )
        		handler( value0, value1 );
        }


        /// <summary>
        /// Raised only through raise_OnRenderedVideoData. OnRenderedAudioData below follows the
        /// same pattern through its own helper.
        /// </summary>
        public event CaptureSourceOnRenderedVideoData OnRenderedVideoData;
        
        protected void raise_OnRenderedVideoData(  )
        {
        	CaptureSourceOnRenderedVideoData handler = this.OnRenderedVideoData;
        	if( handler != null )
        		handler(  );
        }
        
        public event CaptureSourceOnRenderedAudioData OnRenderedAudioData;
        
        protected void raise_OnRenderedAudioData(  )
        {
        	CaptureSourceOnRenderedAudioData handler = this.OnRenderedAudioData;
        	if( handler != null )
        		handler(  );
        }
        
        /// <summary>
        /// Raised through raise_OnResolutionChangedEvt with a width and a height, which subclasses
        /// can call from their OnResolutionChanged implementation.
        /// </summary>
        public event CaptureSourceOnResolutionChanged OnResolutionChangedEvt;
        
        public event CaptureSourceOnRenderingError OnRenderingErrorEvt;
        
        /// <summary>
        /// Passes the exception on to subscribers. The handler is captured in a local first, as in
        /// the other raise_ helpers.
        /// </summary>
        protected void raise_OnRenderingErrorEvt( Exception value0 )
        {
        	CaptureSourceOnRenderingError handler = this.OnRenderingErrorEvt;
        	if( handler != null )
        		handler( value0 );
        }
        
        /// <summary>
        /// This class holds no resources of its own, so both branches only forward the disposing
        /// flag to the base class. After the disposing branch, the return skips the
        /// base.Dispose(false) call below.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
            	// Calling from a finally block after an empty try keeps the base call from being
            	// cut short by an asynchronous thread abort on .NET Framework.
            	try { } finally { base.Dispose(true); }
            	return;
            }            
            // 基本クラスの Dispose メソッドを呼び出して、基本クラスの固有のリソースを
            // Dispose します。
            try { } finally { base.Dispose(false); }
        }
    }
}
