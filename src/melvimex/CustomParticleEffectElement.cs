/*
 * Gives particle effects a two-state lifecycle: ControlInstanceResource builds the instance
 * resource while in standby and afterwards only watches the source element's size, calling
 * onSourceResized when it changes; ClearInstanceResource returns to standby. Both readiness checks
 * mean only "not in standby". Draw hands off to the subclass's OnDraw, which can call
 * procAndRender to draw one sprite per sequence from the shared resource set by SetPluginResource.
 */
namespace melvimex
{
    /// <summary>
    /// Base of the particle effect plug-ins: keeps the shared ParticleEffectElementResource and
    /// the instance-resource state, and draws the resource's sprite sequences.
    /// </summary>
    public abstract class CustomParticleEffectElement : EffectElement
    {
        /// <summary>
        /// Starts in standby so the first ControlInstanceResource builds the instance resource.
        /// </summary>
        private ParticleEffectState state = ParticleEffectState.standby;
        /// <summary>
        /// Set by SetPluginResource; null when the resource given is not a
        /// ParticleEffectElementResource, and then procAndRender draws nothing.
        /// </summary>
        private ParticleEffectElementResource resource;
        /// <summary>
        /// Source size recorded when the resource was made, compared on each
        /// ControlInstanceResource to detect a resize.
        /// </summary>
        private int sourceWidth, sourceHeight;

        protected CustomParticleEffectElement()
        {
            // Every particle effect gets these two check boxes, which findParam later looks up by
            // name.
            paramList.Add(new ParamCheckBox("EffectPenSwitch", false));
            paramList.Add(new ParamCheckBox("InvertMask", false));
        }

        public ParticleEffectState InstanceResourceState
        {
            get { return state; }
        }

        public override PluginResource CreatePluginResource()
        {
            return new ParticleEffectElementResource();
        }

        public override void SetPluginResource(PluginResource res)
        {
            resource = res as ParticleEffectElementResource;
        }

        public override void ControlInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
            if (state == ParticleEffectState.standby)
            {
                // Recording the size and moving to ready happen in OnCreateInstanceResource, so an
                // override must call the base or the element stays in standby and rebuilds on
                // every call.
                OnCreateInstanceResource(schd, setting);
            }
            else if (SourceElement.Width != sourceWidth || SourceElement.Height != sourceHeight)
            {
                // Example: built at 1920x1080 with the source now 1280x720, onSourceResized(1280,
                // 720) runs and records the new size, so the next call sees no change.
                onSourceResized(SourceElement.Width, SourceElement.Height);
            }
        }

        public override void ClearInstanceResource()
        {
            // Clearing while in standby does nothing, so clearing twice calls
            // OnClearInstanceResource once.
            if (state != ParticleEffectState.standby)
            {
                OnClearInstanceResource();
            }
        }

        public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
            sourceWidth = SourceElement.Width;
            sourceHeight = SourceElement.Height;
            state = ParticleEffectState.ready;
        }

        public override void OnClearInstanceResource()
        {
            state = ParticleEffectState.standby;
        }

        public override bool isResourceReady(DrawSchedule schd)
        {
            return state != ParticleEffectState.standby;
        }

        public override bool isReadyToDraw(DrawSchedule schd)
        {
            return state != ParticleEffectState.standby;
        }

        protected virtual void onSourceResized(int new_width, int new_height)
        {
            // An override must call the base so the size is recorded; otherwise every later
            // ControlInstanceResource sees a resize again.
            sourceWidth = new_width;
            sourceHeight = new_height;
        }

        public virtual bool Draw(Texture input, TargetTexture output, DrawSchedule info)
        {
            return OnDraw(input, output, info);
        }

        protected abstract bool OnDraw(Texture input, TargetTexture output, DrawSchedule info);

        /// <summary>
        /// Draws the current frame of each sprite sequence onto output with op, then steps each
        /// sequence one frame on.
        /// </summary>
        protected void procAndRender(Texture input, TargetTexture output, DrawSchedule info, DrawArg.DestColorOp op)
        {
            // The factory comes from the shared resource, so all elements given that resource step
            // the same CurrentFrame counters.
            C_Factory factory = (resource != null) ? resource.Factory : null;
            if (factory == null) return;

            bool first = true;
            foreach (C_SpriteSequence sequence in factory.SpriteSequences.Values)
            {
                // Skipping empty sequences before indexing also keeps the modulo below from
                // dividing by zero.
                if (sequence.Count == 0) continue;
                C_Sprite sprite = sequence[sequence.CurrentFrame];
                DrawArg arg = new DrawArg();
                arg.RenderingTarget = output;
                arg.Texture0 = sprite.Texture;
                arg.Vertex = sprite.Vertex;
                arg.PixelShader = resource.CopyShader;
                arg.destColorOp = op;
                // Only the first sprite drawn in a pass clears the target; later ones draw over
                // it.
                arg.notClearRenderTarget = !first;
                Drawing.Draw(arg);
                first = false;
                // Example: Count 3 and CurrentFrame 2 give (2+1)%3 = 0, back to the first sprite.
                sequence.CurrentFrame = (sequence.CurrentFrame + 1) % sequence.Count;
            }
        }
    }
}
