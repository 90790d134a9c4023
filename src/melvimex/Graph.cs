/*
 * A graph keeps prioritised layers of elements and a table of plug-in resources, one made by a
 * throwaway instance of every registered plug-in type. CreatePluginResource builds that table,
 * SetPluginResource installs it, and addLayer gives each new element the entry for its exact type,
 * so layers of one type share a resource. tryEnter and exit use the graph as a lock, and saving
 * writes a Graph node with one Layer node per layer in LayerSort order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace melvimex
{
    public class PluginResource
    {
    }

    /// <summary>
    /// What one instance of each plug-in type gave from CreatePluginResource, by type.
    /// </summary>
    internal sealed class PluginResourceTable : PluginResource
    {
        /// <summary>
        /// Keyed by exact runtime type, so a subclass does not get its base type's entry.
        /// </summary>
        internal readonly Dictionary<Type, PluginResource> resources = new Dictionary<Type, PluginResource>();

        internal void Add(IEnumerable<PluginFactory> factories)
        {
            foreach (PluginFactory factory in factories)
            {
                // The instance exists only to produce the resource and is disposed at once; every
                // factory's type must be an Element, or the cast throws.
                using (Element element = (Element)factory.CreateInstance())
                {
                    // A later factory for the same type replaces the earlier entry.
                    resources[element.GetType()] = element.CreatePluginResource();
                }
            }
        }
    }

    public class GraphLayer
    {
        public GraphLayer(int priority, Element element)
        {
            Priority = priority;
            this.element = element;
        }

        public int Priority { get; private set; }
        public readonly Element element;
    }

    public class Graph
    {
        public AudioSetting audioSetting;
        /// <summary>
        /// Null until SetPluginResource receives a PluginResourceTable; until then addLayer hands
        /// out no resources.
        /// </summary>
        private PluginResourceTable pluginResource;
        private readonly List<GraphLayer> layers = new List<GraphLayer>();

        public void SetPluginResource(PluginResource res)
        {
            pluginResource = res as PluginResourceTable;
        }

        public PluginResource CreatePluginResource()
        {
            var table = new PluginResourceTable();
            // Captor plug-ins are not added, so capture elements get no entry.
            table.Add(Engine.FileSourcePluginList);
            table.Add(Engine.TextSourcePluginList);
            table.Add(Engine.VisualEffectPluginList);
            return table;
        }

        public void addLayer(GraphLayer layer)
        {
            // The layer is kept even when no resource matches its type.
            layers.Add(layer);
            PluginResource res;
            // Resources are handed out only here, so a table installed later does not reach layers
            // already added.
            if (pluginResource != null && pluginResource.resources.TryGetValue(layer.element.GetType(), out res))
            {
                layer.element.SetPluginResource(res);
            }
        }

        public bool tryEnter(int ms)
        {
            // Locks on the graph object itself; each true result needs a matching exit on the same
            // thread.
            return Monitor.TryEnter(this, ms);
        }

        public void exit()
        {
            Monitor.Exit(this);
        }

        /// <summary>
        /// Returns false, writing nothing, when the graph stays locked by another thread.
        /// </summary>
        public bool save(ProjectWriter w, bool should_check_for_version)
        {
            var saver = new ProjectSaver(this, w, should_check_for_version);
            saver.SaveProject();
            return saver.Saved;
        }

        internal void saveImpl(ProjectWriter w, bool should_check_for_version)
        {
            w.beginNode("Graph");
            if (should_check_for_version)
            {
                // GetExecutingAssembly is the assembly holding Graph, so this is the engine
                // library's version, not the host's.
                w.writeAttribute("Version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            }

            // Sorting a copy leaves layers in the order they were added.
            var sorted = new List<GraphLayer>(layers);
            sorted.Sort(new LayerSort());
            foreach (GraphLayer layer in sorted)
            {
                w.beginNode("Layer");
                w.writeAttribute("Priority", layer.Priority.ToString());
                // Each element writes inside its own Layer node and must leave nodes balanced, or
                // the endNode below closes the wrong element.
                layer.element.save(w);
                w.endNode();
            }
            w.endNode();
        }
    }

    public class CaptureGraph
    {
        public CaptureGraph(CaptureSourceElement source)
        {
            Source = source;
        }

        public CaptureSourceElement Source { get; private set; }
    }
}
