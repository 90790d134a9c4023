/*
 * Hands out one shared category object per key. The three objects are built once in the static
 * constructor, so repeated calls for the same key return the same instance.
 */
using System;
using melvimex;

static class EffectCategories
{
    private readonly static EffectElementCategory penCategory;
    private readonly static EffectElementCategory tuningCategory;
    private readonly static EffectElementCategory effectCategory;

    internal static EffectElementCategory GetCategory(EffectElementCategoryKey key)
    {
        switch (key)
        {
            case EffectElementCategoryKey.Pen:
                return penCategory;
            case EffectElementCategoryKey.Tuning:
                return tuningCategory;
            case EffectElementCategoryKey.Effect:
                return effectCategory;
            default:
                // Any key other than the three listed yields null, so callers must check the
                // result.
                return null;
        }
    }

    /// <summary>
    /// Category names are read from MessageTable once, when the class is first used. When
    /// Engine.IsDravoNiaFit is set, the tuning category uses the brightness label instead.
    /// </summary>
    static EffectCategories()
    {
        penCategory = new EffectElementCategory(EffectElementCategoryKey.Pen, MessageTable.get("textEffectCategoryPen"), 1);
        String tuningName;
        if (Engine.IsDravoNiaFit) tuningName = MessageTable.get("textEffectCategoryBrightnessAndSoOn");

        else tuningName = MessageTable.get("textEffectCategoryTuning");
        tuningCategory = new EffectElementCategory(EffectElementCategoryKey.Tuning, tuningName, 1);
        effectCategory = new EffectElementCategory(EffectElementCategoryKey.Effect, MessageTable.get("textEffectCategoryEffect"), 1);
    }
}
