/*
 * Holds named float values in a serializable dictionary and raises sigChanged after edits. Merge
 * adds incoming values onto existing keys instead of replacing them, and Replace clears first and
 * then merges. The aggregate helpers return the sum or the mean of all values.
 */
using System;
using System.Text;

namespace JallaDex
{
    [Serializable]
    public class Attributes : SerializableDictionary<string,float>
    {
        public Action<Attributes> sigChanged;

        /// <summary>
        /// Raises sigChanged only when an existing key gets a different value; adding a new key
        /// stores it without any signal.
        /// </summary>
        public void SetValue(string key, float value)
        {
            var changed = false;
            if (ContainsKey(key))
            {
                changed = this[key] != value;
            }
            this[key] = value;
            if (changed)
            {
                OnChanged();
            }
        }

        /// <summary>
        /// Missing keys read as 0 rather than throwing.
        /// </summary>
        public float GetValue(string key)
        {
            var result = 0f;
            if (ContainsKey(key))
            {
                result = this[key];
            }
            return result;
        }

        void OnChanged()
        {
            sigChanged?.Invoke(this);
        }

        /// <summary>
        /// Values are summed per key, e.g. {a:1} merged with {a:2,b:3} gives {a:3,b:3}. sigChanged
        /// fires once after the loop, even when nothing was merged.
        /// </summary>
        public void Merge(Attributes other)
        {
            foreach (var kvp in other)
            {
                if (ContainsKey(kvp.Key))
                {
                    this[kvp.Key] = this[kvp.Key] + kvp.Value;
                }
                else
                {
                    this[kvp.Key] = kvp.Value;
                }
            }
            OnChanged();
        }

        public void Merge(string id, float value)
        {
            if (ContainsKey(id))
            {
                this[id] = this[id] + value;
            }
            else
            {
                this[id] = value;
            }
            OnChanged();
        }

        public void Merge(System.Collections.Generic.List<Attribute> attributes)
        {
            for (int i = 0; i < attributes.Count; ++i)
            {
                var attribute = attributes[i];
                if (ContainsKey(attribute.Id))
                {
                    this[attribute.Id] = this[attribute.Id] + attribute.Value;
                }
                else
                {
                    this[attribute.Id] = attribute.Value;
                }

            }
            OnChanged();
        }

        public void Replace(Attributes other)
        {
            Clear();
            Merge(other);
        }

        /// <summary>
        /// Writes key:value pairs, each followed by a comma, so two entries give "a:1,b:2,".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var kvp in this)
            {
                sb.Append(kvp.Key);
                sb.Append(":");
                sb.Append(kvp.Value);
                sb.Append(",");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the mean by dividing each value by Count as it is summed, e.g. 2 and 4 give 1 +
        /// 2 = 3. An empty set returns 0 because the loop never runs.
        /// </summary>
        public float GetOverallValue()
        {
            float value = 0;
            foreach (var kvp in this)
            {
                value += kvp.Value / Count;
            }
            return value;
        }

        public float GetTotal()
        {
            float value = 0;
            foreach (var kvp in this)
            {
                value += kvp.Value;
            }
            return value;
        }

    }
}
