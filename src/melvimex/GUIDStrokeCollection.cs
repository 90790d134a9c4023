/*
 * Stroke collection whose Clone returns the derived type, filled with a clone of every stroke.
 */
using System.Windows.Ink;

namespace melvimex
{
    public class GUIDStrokeCollection : StrokeCollection
    {
        /// <summary>
        /// The new modifier hides StrokeCollection.Clone, so a caller holding a StrokeCollection
        /// reference still gets the base version.
        /// </summary>
        public new GUIDStrokeCollection Clone()
        {
            GUIDStrokeCollection clone = new GUIDStrokeCollection();
            foreach (Stroke stroke in this)
            {
                clone.Add(stroke.Clone());
            }
            return clone;
        }
    }
}
