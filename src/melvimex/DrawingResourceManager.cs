using System;
using System.Collections.Generic;
using System.Threading;

namespace melvimex {
	/// <summary>
	/// A process-wide list of drawing resources that are told when the device is lost or reset. It
	/// holds weak references, so a registered resource can still be collected. Dead entries are
	/// pruned during each walk.
	/// </summary>
	public sealed class DrawingResourceManager {
		private static System.Collections.Generic.LinkedList<WeakReference> resources;
		private static object syncRoot;
		private static bool lost;
        /// <summary>
        /// Locking is skipped while syncRoot is null, which is before initialize and after
        /// uninitialize.
        /// </summary>
        private static void enterLock()
        {
            if (melvimex.DrawingResourceManager.syncRoot != null)
            {
                System.Threading.Monitor.Enter(melvimex.DrawingResourceManager.syncRoot);
            }
        }
        private static void exitLock()
        {
            if (melvimex.DrawingResourceManager.syncRoot != null)
            {
                System.Threading.Monitor.Exit(melvimex.DrawingResourceManager.syncRoot);
            }
        }
		/// <summary>
		/// Must run before regList or the device callbacks. The device callbacks dereference the
		/// list without checking for null.
		/// </summary>
		public static void initialize() {
			melvimex.DrawingResourceManager.resources = new System.Collections.Generic.LinkedList<WeakReference>();
			melvimex.DrawingResourceManager.syncRoot = new object();
			melvimex.DrawingResourceManager.lost = false;
		}
		public static void uninitialize() {
			if (melvimex.DrawingResourceManager.syncRoot != null)
				System.Threading.Monitor.Enter(melvimex.DrawingResourceManager.syncRoot);
            // LinkedList does not implement IDisposable, so this cast yields null. Clearing the
            // reference is what releases the list.
            System.IDisposable disposable = melvimex.DrawingResourceManager.resources as System.IDisposable;
    		if (disposable != null)
    		{
    		    disposable.Dispose();
    		}
    		melvimex.DrawingResourceManager.resources = null;
			if (melvimex.DrawingResourceManager.syncRoot != null)
				System.Threading.Monitor.Exit(melvimex.DrawingResourceManager.syncRoot);
			// Nulled after Exit, because Exit must release the same object that Enter locked.
			melvimex.DrawingResourceManager.syncRoot = null;
		}
		public static void regList(DrawingResource pres) {
			if (melvimex.DrawingResourceManager.syncRoot != null)
				System.Threading.Monitor.Enter(melvimex.DrawingResourceManager.syncRoot);
			if (melvimex.DrawingResourceManager.resources != null) {
				try {
					// New entries go to the front, so callbacks reach the newest resource first.
					melvimex.DrawingResourceManager.resources.AddFirst(new System.WeakReference(pres));
				} finally {
					if (melvimex.DrawingResourceManager.syncRoot != null)
						System.Threading.Monitor.Exit(melvimex.DrawingResourceManager.syncRoot);
				}
			} else {
				if (melvimex.DrawingResourceManager.syncRoot != null)
					System.Threading.Monitor.Exit(melvimex.DrawingResourceManager.syncRoot);
			}
		}
		public static void unregList(DrawingResource pres) {
			if (melvimex.DrawingResourceManager.syncRoot != null)
				System.Threading.Monitor.Enter(melvimex.DrawingResourceManager.syncRoot);
			if (melvimex.DrawingResourceManager.resources != null) {
				try {
					System.Collections.Generic.LinkedListNode<System.WeakReference> node;
					System.Collections.Generic.LinkedListNode<System.WeakReference> next_node;
					DrawingResource presource;
					node = melvimex.DrawingResourceManager.resources.First;
					while(node != null) {
						presource = (DrawingResource)(node.Value.Target);
						// Next is read before any Remove, because a removed node no longer links
						// to the rest of the list.
						next_node = node.Next;
						if (presource != null) {
							// Compares by reference. Only the first match is removed, and dead
							// entries found before it are pruned on the way.
							if ((object)pres == (object)presource) {
								melvimex.DrawingResourceManager.resources.Remove(node);
								break;
							}
						} else {
							melvimex.DrawingResourceManager.resources.Remove(node);
						}
						node = next_node;
					}
				} finally {
					if (melvimex.DrawingResourceManager.syncRoot != null)
						System.Threading.Monitor.Exit(melvimex.DrawingResourceManager.syncRoot);
				}
			} else {
				if (melvimex.DrawingResourceManager.syncRoot != null)
					System.Threading.Monitor.Exit(melvimex.DrawingResourceManager.syncRoot);
			}
		}
		public static void onLostDevice() {
			if (melvimex.DrawingResourceManager.syncRoot != null)
				System.Threading.Monitor.Enter(melvimex.DrawingResourceManager.syncRoot);
			try {
				// Set before notifying, so code that checks the flag during the callbacks already
				// sees the device as lost.
				melvimex.DrawingResourceManager.isLost = true;
				System.Collections.Generic.LinkedListNode<System.WeakReference> node;
				System.Collections.Generic.LinkedListNode<System.WeakReference> next_node;
				DrawingResource presource;
				node = melvimex.DrawingResourceManager.resources.First;
				while(node != null) {
					presource = (DrawingResource)(node.Value.Target);
					next_node = node.Next;
					if (presource != null) {
						presource.onLostDevice();
					} else {
						melvimex.DrawingResourceManager.resources.Remove(node); 
					}
					node = next_node;
				}
			} finally {
				if (melvimex.DrawingResourceManager.syncRoot != null)
					System.Threading.Monitor.Exit(melvimex.DrawingResourceManager.syncRoot);
			}
		}
		public static void onResetDevice() {
			if (melvimex.DrawingResourceManager.syncRoot != null)
				System.Threading.Monitor.Enter(melvimex.DrawingResourceManager.syncRoot);
			try {
				System.Collections.Generic.LinkedListNode<System.WeakReference> node;
				System.Collections.Generic.LinkedListNode<System.WeakReference> next_node;
				DrawingResource presource;
				node = melvimex.DrawingResourceManager.resources.First;
				while(node != null) {
					presource = (DrawingResource)(node.Value.Target);
					next_node = node.Next;
					if (presource != null) {
						presource.onResetDevice();
					} else {
						melvimex.DrawingResourceManager.resources.Remove(node); 
					}
					node = next_node;
				}
				// Cleared only after every live resource has been reset. If a callback throws, the
				// flag stays true.
				melvimex.DrawingResourceManager.isLost = false;
			} finally {
				if (melvimex.DrawingResourceManager.syncRoot != null)
					System.Threading.Monitor.Exit(melvimex.DrawingResourceManager.syncRoot);
			}
		}
		public static bool isLost { get { return melvimex.DrawingResourceManager.lost; } set { melvimex.DrawingResourceManager.lost = value; } }
	}
}
