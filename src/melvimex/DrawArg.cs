/*
 * Bundles what one Drawing.Draw call takes: target, up to three input textures, vertex, effect or
 * pixel shader, filtering, whether the target keeps its contents and how the result combines with
 * them.
 */
namespace melvimex
{
    public class DrawArg
    {
        public enum DestColorOp { Normal, Add }

        public TargetTexture RenderingTarget;
        public Texture Texture0, Texture1, Texture2;
        public Vertex Vertex;
        public DrawingEffect Effect;
        public PixelShader PixelShader;
        public TextureFiltering TextureFilter;
        /// <summary>
        /// False by default; procAndRender leaves it false only for the first sprite of a pass.
        /// </summary>
        public bool notClearRenderTarget;
        public DestColorOp destColorOp;
    }
}
