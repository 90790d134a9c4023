/*
 * Looks up localized strings by key in the melvimex.MessageTable resources of this assembly, using
 * Engine.CultureInfo; ResourceManager returns null for a key it cannot find.
 */
using System.Resources;

namespace melvimex
{
    public static class MessageTable
    {
        static readonly ResourceManager resources = new ResourceManager("melvimex.MessageTable", typeof(MessageTable).Assembly);

        public static string get(string key)
        {
            return resources.GetString(key, Engine.CultureInfo);
        }
    }
}
