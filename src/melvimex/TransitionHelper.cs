/*
 * Looks up in and out transitions by code, returning the first match or null, and draws a texture
 * into a target through one static transform effect. Because that effect is shared, its matrix and
 * source resolution are set on each call just before drawing.
 */
namespace melvimex
{
    // トランジション実装時に使用するヘルパークラスです。
    static public class TransitionHelper
    {
        /// <summary>
        /// 行列からテクスチャを変換するエフェクト。
        /// </summary>
        static readonly DrawingEffect effectTransform = new DrawingEffect(@"Transition\transform.fxo");

        public static TransitionData getInTransition(string char_code)
        {
            foreach (TransitionData data in TransitionData.In)
            {
                if (data.CharCode == char_code) return data;
            }
            return null;
        }

        public static TransitionData getOutTransition(string char_code)
        {
            foreach (TransitionData data in TransitionData.Out)
            {
                if (data.CharCode == char_code) return data;
            }
            return null;
        }

        // 対象のテクスチャを、変換行列を適用して描画します。
        public static void applyTransform(TargetTexture target, Texture input, ITransition.Parameter param)
        {
            DrawArg arg = new DrawArg();
            arg.RenderingTarget = target;
            arg.Texture0 = input;   // 入力テクスチャをセットする
            // The vertex matches the target's actual size and comes from the cache shared with
            // TransitionBase.
            arg.Vertex = RectVertexCache.GetRectVertex(target.actualWidth, target.actualHeight);
            arg.Effect = effectTransform;

            // Bit 2 of flags picks the filter value: flags 4 (binary 100) gives 1 and flags 3
            // gives 0, and the value is cast straight to TextureFiltering.
            TextureFiltering filtering = (TextureFiltering)((param.flags >> 2) & 0x1);
            arg.TextureFilter = filtering;

            // 行列を適用する
            effectTransform.setMatrix("transform", param.transform);
            // The resolution is the input's Width and Height, not the target's.
            float[] tex_size = { input.Width, input.Height };
            effectTransform.setFloatArray("refResolution", tex_size);
            Drawing.Draw(arg);
        }
    }
}
