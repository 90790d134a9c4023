/*
 * Named parameters that vary over time: ParamDouble interpolates between keyed values and
 * ParamCheckBox holds the last key. Keys sit in a SortedList by time, so SetValue at an existing
 * time overwrites it and lookups walk the keys in order.
 */
using System.Collections.Generic;

namespace melvimex
{
    public abstract class Param
    {
        protected Param(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class ParamDouble : Param
    {
        /// <summary>
        /// Used only while no keys exist.
        /// </summary>
        private readonly double value;
        private readonly SortedList<long, double> keys = new SortedList<long, double>();

        public ParamDouble(string name, double value) : base(name)
        {
            this.value = value;
        }

        public void SetValue(long time, double value)
        {
            keys[time] = value;
        }

        /// <summary>
        /// Linear between keys, held before the first and after the last; the constructor's value
        /// when there are no keys.
        /// </summary>
        public double GetValue(long time)
        {
            if (keys.Count == 0) return value;
            // At or before the first key, the first value holds.
            if (time <= keys.Keys[0]) return keys.Values[0];
            for (int i = 1; i < keys.Count; i++)
            {
                // Key times are strictly increasing, so the divisor below is never zero.
                if (time <= keys.Keys[i])
                {
                    // Example: keys at 0 (value 10) and 100 (value 30), time 25: rate 0.25, result
                    // 10 + 20 × 0.25 = 15.
                    double rate = (double)(time - keys.Keys[i - 1]) / (keys.Keys[i] - keys.Keys[i - 1]);
                    return keys.Values[i - 1] + (keys.Values[i] - keys.Values[i - 1]) * rate;
                }
            }
            return keys.Values[keys.Count - 1];
        }
    }

    public class ParamCheckBox : Param
    {
        private readonly SortedList<long, bool> keys = new SortedList<long, bool>();

        public ParamCheckBox(string name, bool value) : base(name)
        {
            ValueNotAnimated = value;
        }

        /// <summary>
        /// Used before the first key and whenever there are no keys.
        /// </summary>
        public bool ValueNotAnimated { get; set; }

        public void SetValue(long time, bool value)
        {
            keys[time] = value;
        }

        /// <summary>The last key at or before time, else ValueNotAnimated.</summary>
        public bool GetValue(long time)
        {
            bool result = ValueNotAnimated;
            foreach (KeyValuePair<long, bool> key in keys)
            {
                // Keys are in time order, so the walk stops at the first later key. Example: keys
                // 10 true and 20 false give true at 15, and ValueNotAnimated at 5.
                if (key.Key > time) break;
                result = key.Value;
            }
            return result;
        }
    }
}
