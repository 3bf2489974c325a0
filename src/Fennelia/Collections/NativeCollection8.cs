using System;

namespace Fennelia.Collections
{
    /// <summary>
    /// Up to eight values stored inline in a struct, so it can be copied like a plain value.
    /// count is one past the highest slot written; slots from count to 7 hold default values.
    /// </summary>
    [Serializable]
    public struct NativeCollection8<T> where T : struct
    {
        public const int Capacity = 8;

        private T _item0;
        private T _item1;
        private T _item2;
        private T _item3;
        private T _item4;
        private T _item5;
        private T _item6;
        private T _item7;

        public int count;

        public T this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return _item0;
                    case 1: return _item1;
                    case 2: return _item2;
                    case 3: return _item3;
                    case 4: return _item4;
                    case 5: return _item5;
                    case 6: return _item6;
                    case 7: return _item7;
                    default: throw new ArgumentOutOfRangeException(nameof(index), index, "A NativeCollection8 has slots 0 to 7.");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: _item0 = value; break;
                    case 1: _item1 = value; break;
                    case 2: _item2 = value; break;
                    case 3: _item3 = value; break;
                    case 4: _item4 = value; break;
                    case 5: _item5 = value; break;
                    case 6: _item6 = value; break;
                    case 7: _item7 = value; break;
                    default: throw new ArgumentOutOfRangeException(nameof(index), index, "A NativeCollection8 has slots 0 to 7.");
                }

                if (index >= count)
                {
                    count = index + 1;
                }
            }
        }

        /// <summary>
        /// Writes the value into the slot after the last one used.
        /// </summary>
        public void AddLast(T value)
        {
            if (count >= Capacity)
            {
                throw new InvalidOperationException("A NativeCollection8 holds at most eight values.");
            }

            this[count] = value;
        }
    }
}
