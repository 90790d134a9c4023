/*
 * Instances pass themselves to DrawingResourceManager when built and are removed on disposal;
 * subclasses handle device loss and reset.
 */
using System;

namespace melvimex
{
    public abstract class DrawingResource: IDisposable {
        ~DrawingResource() {
            Dispose(false);
        }

        public DrawingResource() {
            DrawingResourceManager.regList(this);
        }

        /// <summary>
        /// Explicit and finalizer paths both call unregList.
        /// </summary>
        protected virtual void Dispose(bool d) {
            if (d) {
                DrawingResourceManager.unregList(this);
            } else {
                DrawingResourceManager.unregList(this);
            }
        }

        public void Dispose() {
            Dispose(true);
            // Stops the finalizer from calling unregList a second time.
            GC.SuppressFinalize(this);
        }

        public abstract void onLostDevice();
        public abstract void onResetDevice();
    }
} //end melvimex
