/*
 * A particle effect that can mask its particles. When the EffectPenSwitch box is checked, it
 * renders the subclass's output and the particles into two temporary textures and combines them
 * with the input through a color-mask shader over a full-size vertex. The mask vertex is created
 * with the instance resources, rebuilt on source resize and freed when the resources are cleared.
 * With the box unchecked, Draw returns OnDraw's result directly.
 */
using System;


namespace melvimex
{
    public abstract class SimpleParticleEffectElement : CustomParticleEffectElement
    {
        protected Vertex maskVertex = null;

        protected override void onSourceResized(int new_width, int new_height)
        {
            // The old vertex is disposed before it is replaced, so resizing does not leave it
            // alive.
            if (maskVertex != null)
            {
                maskVertex.Dispose();
                maskVertex = null;
            }

            // The new vertex is built before the base handler runs, so it already matches the new
            // size while the base handler runs.
            maskVertex = Drawing.CreateRectVertex(Drawing.CacheSpace.Effect, new_width, new_height, false);

            base.onSourceResized(new_width, new_height);
        }

        public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
            int h = SourceElement.Height;
            int w = SourceElement.Width;
            // The size comes from the source element's current Width and Height.
            maskVertex = Drawing.CreateRectVertex(Drawing.CacheSpace.Effect, w, h, false);

            base.OnCreateInstanceResource(schd, setting);
        }

        public override void OnClearInstanceResource()
        {
            if (maskVertex != null)
            {
                maskVertex.Dispose();
                maskVertex = null;
            }

            base.OnClearInstanceResource();
        }

        public override bool Draw(Texture input, TargetTexture output, DrawSchedule info)
        {
            // Nothing is drawn while the resources are on standby, and false reports that no
            // output was produced.
            if (InstanceResourceState == ParticleEffectState.standby)
            {
                return false;
            }

            if (((ParamCheckBox)findParam(@"EffectPenSwitch")).ValueNotAnimated)
            {
                // Both temporary textures copy the output's sizes in A8R8G8B8 format and are
                // disposed before this method returns.
                TargetTexture effectTexture = new TargetTexture(output.Width, output.Height, output.actualWidth, output.actualHeight, ColorFmt.A8R8G8B8);

                // If OnDraw returns false, particles are neither rendered nor combined, and only
                // effectTexture is disposed before returning false.
                bool flag = OnDraw(input, effectTexture, info);

                if (flag)
                {
                    TargetTexture particleTexture = new TargetTexture(output.Width, output.Height, output.actualWidth, output.actualHeight, ColorFmt.A8R8G8B8);

                    // Particles are drawn with additive destination color into the fresh texture,
                    // and null is passed as the input.
                    procAndRender(null, particleTexture, info, DrawArg.DestColorOp.Add);

                    DrawArg arg = new DrawArg();

                    arg.RenderingTarget = output;
                    arg.TextureFilter = TextureFiltering.Linear;
                    arg.Vertex = maskVertex;

                    // The shader reads the particles as Texture0, the original input as Texture1
                    // and the subclass output as Texture2.
                    arg.Texture0 = particleTexture;
                    arg.Texture1 = input;
                    arg.Texture2 = effectTexture;

                    // The inverted mask shader is chosen exactly when InvertMask is checked at
                    // renderTime.
                    if (((ParamCheckBox)findParam(@"InvertMask")).GetValue(info.renderTime))
                    {
                        arg.PixelShader = Engine.resource.invColorMask;
                    }
                    else
                    {
                        arg.PixelShader = Engine.resource.colorMask;
                    }

                    Drawing.Draw(arg);
                    particleTexture.Dispose();
                }
                effectTexture.Dispose();

                return flag;
            }
            else if (InstanceResourceState == ParticleEffectState.standby)
            {
                return false;
            }
            else
                return OnDraw(input, output, info);
        }
    }
}
