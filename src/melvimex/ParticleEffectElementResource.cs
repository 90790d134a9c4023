/*
 * Registers textures and sprite sequences by name into a factory, and holds shader slots. Both
 * registration methods do nothing until Factory is set, and a sequence also needs its texture
 * added first.
 */
using Microsoft.DirectX.Direct3D;
using System.Windows;

namespace melvimex
{
    public class ParticleEffectElementResource : PluginResource
    {
        public PixelShader CopyShader = null;
        public PixelShader ColorShader = null;
        public VertexShader UVShiftShader = null;
        protected C_Factory factory = null;
        public void AddTexture(string f_)
        {
            if (null == factory) return;
            factory.AddTexture(f_, new TextureFromFile(f_));
        }
        public void AddSpriteSequences(string seq_name_, string tex_name_, int num_, int size_)
        {
            if (null == factory) return;
            // An unknown texture name is ignored silently, so no sequence is registered.
            if (!factory.Textures.ContainsKey(tex_name_)) return;
            var seq = new C_SpriteSequence();
            var tex = factory.Textures[tex_name_];
            for (int i = 0; i < num_; ++i)
            {
                // Frame i passes offset i * size_; with num_ 3 and size_ 32 the offsets are 0, 32
                // and 64.
                var v = Drawing.CreateRectVertexUVShift(tex.Width, tex.Height, i * size_, 0, size_, false);
                seq.Add(new C_Sprite(tex, v, size_));
            }
            factory.AddSpriteSequence(seq_name_, seq);
        }
        public C_Factory Factory
        {
            get { return factory; }
            set
            {
                // Assigning a factory disposes the one held before.
                if (null != factory)
                {
                    factory.Dispose();
                    factory = null;
                }
                factory = value;
            }
        }
    }


}
