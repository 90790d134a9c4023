/*
 * Fixed description of an effect category, set only by the constructor: key, display name and sort
 * order. EffectPluginFactory.Category returns one for a plug-in's key.
 */
namespace melvimex
{
    public class EffectElementCategory
    {
        public EffectElementCategory(EffectElementCategoryKey key, string name, int order)
        {
            Key = key;
            Name = name;
            Order = order;
        }

        public EffectElementCategoryKey Key { get; private set; }
        public string Name { get; private set; }
        public int Order { get; private set; }
    }
}
