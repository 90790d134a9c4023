/*
 * Finds a preset animation by code with a linear, case-sensitive scan of PresetAnimationData.All,
 * returning the first match or null when no entry has that code.
 */
namespace melvimex
{
    static public class PresetAnimationHelper
    {
        static public PresetAnimationData getPresetAnimation(string char_code)
        {
            foreach (PresetAnimationData data in PresetAnimationData.All)
            {
                if (data.CharCode == char_code) return data;
            }
            return null;
        }
    }
}
