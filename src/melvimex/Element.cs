/*
 * Element contract the graph works with: an element makes and accepts a shared plug-in resource,
 * creates and clears its own instance resource for a DrawSchedule and AudioSetting, and reports
 * readiness, size and frame rate. It can also copy and save itself. Parameters sit in paramList
 * and are found by name, and effect elements also hold the element they read from.
 */
using System;
using System.Collections.Generic;

namespace melvimex
{
    public class DrawSchedule
    {
        public long renderTime;

        public DrawSchedule(long render_time)
        {
            renderTime = render_time;
        }
    }

    public abstract class Element : IDisposable
    {
        protected List<Param> paramList = new List<Param>();

        public abstract PluginResource CreatePluginResource();
        public abstract void SetPluginResource(PluginResource res);
        public abstract void ControlInstanceResource(DrawSchedule schd, AudioSetting setting);
        public abstract void ClearInstanceResource();
        public abstract void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting);
        public abstract void OnClearInstanceResource();
        public abstract bool isResourceReady(DrawSchedule schd);
        public abstract bool isReadyToDraw(DrawSchedule schd);
        public abstract object deepCopy();
        public abstract void save(ProjectWriter writer);

        public abstract int Width { get; }
        public abstract int Height { get; }
        public abstract double FrameRate { get; }

        public Param findParam(string name)
        {
            // Returns the first parameter with that name, or null when none matches; a later
            // duplicate name is never found.
            return paramList.Find(p => p.Name == name);
        }

        /// <summary>
        /// Subclasses override this to release what they hold; the base releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            // No finalizer is declared here, so this only matters for a subclass that adds one.
            GC.SuppressFinalize(this);
        }
    }

    public abstract class FileSourceElement : Element
    {
        protected string privateFileUri;

        public virtual string fileUri
        {
            get { return privateFileUri; }
            set { privateFileUri = value; }
        }
    }

    public abstract class TextSourceElement : Element
    {
    }

    public abstract class EffectElement : Element
    {
        /// <summary>
        /// CustomParticleEffectElement reads its size in ControlInstanceResource and
        /// OnCreateInstanceResource, so it must be set before those run.
        /// </summary>
        public Element SourceElement { get; set; }
    }

    public interface IForceIntegratedCodecState
    {
        bool? UseIntegratedCodec { get; set; }
    }
}
