using System.Collections.Generic;

namespace RenriVo.AssistantSystem.J
{
    /// <summary>
    /// A dictionary whose key holds a set of values: Add puts one value into the key's set,
    /// creating the set on first use.
    /// </summary>
    public class MultiValueDictionary<TKey, TValue> : Dictionary<TKey, HashSet<TValue>>
    {
        public void Add(TKey key, TValue value)
        {
            HashSet<TValue> values;
            if (!TryGetValue(key, out values))
            {
                values = new HashSet<TValue>();
                base.Add(key, values);
            }

            values.Add(value);
        }
    }
}
