/*
 * Keeps a process-wide list of weak references to DrawingResource objects, so device loss and
 * reset can be broadcast to every live one without keeping any alive. initialize must run first;
 * regList adds resources at the front, unregList removes one, and onLostDevice and onResetDevice
 * call each live resource in turn, setting isLost around the broadcast. Walks over the list also
 * remove the entries they pass whose targets were collected. While syncRoot is set, list access is
 * locked on it with Monitor; uninitialize clears both.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace melvimex {
	public sealed class DrawingResourceManager {
		private static LinkedList<WeakReference> resources;
		private static object syncRoot;
		private static bool lost;
        private static void enterLock()
        {
            if (syncRoot != null)
            {
                Monitor.Enter(syncRoot);
            }
        }
        private static void exitLock()
        {
            if (syncRoot != null)
            {
                Monitor.Exit(syncRoot);
            }
        }
		public static void initialize() {
			resources = new LinkedList<WeakReference>();
			syncRoot = new object();
			lost = false;
		}
		/// <summary>
		/// Takes the lock so no registration runs while the list is dropped; afterwards regList and
		/// unregList find no list and return.
		/// </summary>
		public static void uninitialize() {
			if (syncRoot != null)
				Monitor.Enter(syncRoot);
            IDisposable disposable = resources as IDisposable;
    		if (disposable != null)
    		{
    		    disposable.Dispose();
    		}
    		resources = null;
			if (syncRoot != null)
				Monitor.Exit(syncRoot);
			syncRoot = null;
		}
		/// <summary>
		/// Does nothing once uninitialize has cleared the list.
		/// </summary>
		public static void regList(DrawingResource pres) {
			if (syncRoot != null)
				Monitor.Enter(syncRoot);
			if (resources != null) {
				try {
					resources.AddFirst(new WeakReference(pres));
				} finally {
					if (syncRoot != null)
						Monitor.Exit(syncRoot);
				}
			} else {
				if (syncRoot != null)
					Monitor.Exit(syncRoot);
			}
		}
		public static void unregList(DrawingResource pres) {
			if (syncRoot != null)
				Monitor.Enter(syncRoot);
			if (resources != null) {
				try {
					LinkedListNode<WeakReference> node;
					LinkedListNode<WeakReference> next_node;
					DrawingResource presource;
					node = resources.First;
					// Stops at the first match; dead entries passed before it are pruned along the
					// way.
					while(node != null) {
						presource = (DrawingResource)(node.Value.Target);
						// Next is read before any Remove, since a removed node no longer links to
						// the rest of the list.
						next_node = node.Next;
						if (presource != null) {
							if ((object)pres == (object)presource) {
								resources.Remove(node);
								break;
							}
						} else {
							resources.Remove(node);
						}
						node = next_node;
					}
				} finally {
					if (syncRoot != null)
						Monitor.Exit(syncRoot);
				}
			} else {
				if (syncRoot != null)
					Monitor.Exit(syncRoot);
			}
		}
		public static void onLostDevice() {
			if (syncRoot != null)
				Monitor.Enter(syncRoot);
			try {
				// Set before the callbacks, so resources that read isLost during onLostDevice
				// already see true.
				isLost = true;
				LinkedListNode<WeakReference> node;
				LinkedListNode<WeakReference> next_node;
				DrawingResource presource;
				node = resources.First;
				while(node != null) {
					presource = (DrawingResource)(node.Value.Target);
					next_node = node.Next;
					if (presource != null) {
						presource.onLostDevice();
					} else {
						resources.Remove(node); 
					}
					node = next_node;
				}
			} finally {
				if (syncRoot != null)
					Monitor.Exit(syncRoot);
			}
		}
		public static void onResetDevice() {
			if (syncRoot != null)
				Monitor.Enter(syncRoot);
			try {
				LinkedListNode<WeakReference> node;
				LinkedListNode<WeakReference> next_node;
				DrawingResource presource;
				node = resources.First;
				while(node != null) {
					presource = (DrawingResource)(node.Value.Target);
					next_node = node.Next;
					if (presource != null) {
						presource.onResetDevice();
					} else {
						resources.Remove(node); 
					}
					node = next_node;
				}
				// Cleared only after every live resource has been reset.
				isLost = false;
			} finally {
				if (syncRoot != null)
					Monitor.Exit(syncRoot);
			}
		}
		public static bool isLost { get { return lost; } set { lost = value; } }
	}
}
