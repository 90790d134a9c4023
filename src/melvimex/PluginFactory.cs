/*
 * A PluginInfo attribute on a plug-in class gives its author, name and version, plus optional
 * fields: file extensions, priorities, a char code and an effect category. A factory wraps one
 * such class, and each factory subclass exposes the fields that matter to its kind. CreateInstance
 * makes a new object of the class; Graph's resource table uses it to make one throwaway element
 * per type.
 */
using System;
using System.Reflection;

namespace melvimex
{
    /// <summary>
    /// Inherited = false, so a subclass of a plug-in class does not pick up its base's attribute
    /// and needs its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PluginInfoAttribute : Attribute
    {
        public PluginInfoAttribute(string auth, string name, int major, int minor, int build)
        {
            Auth = auth;
            Name = name;
            MajorVersion = major;
            MinorVersion = minor;
            BuildVersion = build;
        }

        public string Auth { get; private set; }
        public string Name { get; private set; }
        public int MajorVersion { get; private set; }
        public int MinorVersion { get; private set; }
        public int BuildVersion { get; private set; }

        /// <summary>
        /// Named properties set in the attribute usage; ExtList and CharCode stay null and the
        /// numbers stay zero when not given.
        /// </summary>
        public string[] ExtList { get; set; }
        public int Priority { get; set; }
        public int IntegratedCodecPriority { get; set; }
        public string CharCode { get; set; }
        public EffectElementCategoryKey Category { get; set; }
    }

    /// <summary>
    /// Describes one plug-in type by its PluginInfo attribute; a type without one cannot be made
    /// into a factory.
    /// </summary>
    public class PluginFactory
    {
        private readonly Type type;
        private readonly PluginInfoAttribute info;

        public PluginFactory(Assembly assembly, Type type)
        {
            this.type = type;
            info = (PluginInfoAttribute)Attribute.GetCustomAttribute(type, typeof(PluginInfoAttribute));
            if (info == null)
            {
                // Throwing here means no factory exists without Info, so the subclass properties
                // read it without null checks.
                throw new ArgumentException("no PluginInfo attribute on " + type.FullName);
            }
        }

        public PluginInfoAttribute Info
        {
            get { return info; }
        }

        public object CreateInstance()
        {
            // Needs a public parameterless constructor; Activator throws otherwise.
            return Activator.CreateInstance(type);
        }
    }

    public class FileSourcePluginFactory : PluginFactory
    {
        public FileSourcePluginFactory(Assembly assembly, Type type) : base(assembly, type) { }

        public string[] ExtList { get { return Info.ExtList; } }
        public int priority { get { return Info.Priority; } }
        public int integratedCodecPriority { get { return Info.IntegratedCodecPriority; } }
    }

    public class TextSourcePluginFactory : PluginFactory
    {
        public TextSourcePluginFactory(Assembly assembly, Type type) : base(assembly, type) { }
    }

    public class EffectPluginFactory : PluginFactory
    {
        public EffectPluginFactory(Assembly assembly, Type type) : base(assembly, type) { }

        public string charCode { get { return Info.CharCode; } }
        /// <summary>
        /// Looked up again from the attribute's key on each access.
        /// </summary>
        public EffectElementCategory Category { get { return EffectCategories.GetCategory(Info.Category); } }
    }

    public class CaptorPluginFactory : PluginFactory
    {
        public CaptorPluginFactory(Assembly assembly, Type type) : base(assembly, type) { }
    }
}
