// Substitut des collections Il2CppSystem du jeu. La liste garde ses éléments en
// mémoire native derrière _items.Pointer, comme IL2CPP ; le dictionnaire tient
// ses entrées en mémoire managée.
using System;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace Il2CppSystem.Collections.Generic {
    /// <summary>
    /// Unlike the game's list, this stub has no enumerator, remove or insert; callers iterate with
    /// Count and the indexer.
    /// </summary>
    public class List<T> : Il2CppObjectBase {
        public Il2CppArrayBase<T> _items = new(Il2CppArrayBase<T>.Allocate(4));
        public int _size;

        public int Count => _size;

        public void Add(T item) {
            if (_size == _items.Length) {
                var larger = new Il2CppArrayBase<T>(Il2CppArrayBase<T>.Allocate(_size * 2));
                for (var i = 0; i < _size; i++) {
                    larger[i] = _items[i];
                }

                _items = larger;
            }

            _items[_size++] = item;
        }

        public T this[int index] {
            get => _items[Checked(index)];
            set => _items[Checked(index)] = value;
        }

        private int Checked(int index) => (uint)index < (uint)_size ? index : throw new ArgumentOutOfRangeException(nameof(index));
    }

    public class Dictionary<TKey, TValue> : Il2CppObjectBase {
        private readonly System.Collections.Generic.Dictionary<TKey, TValue> _entries = new();

        public bool ContainsKey(TKey key) => _entries.ContainsKey(key);

        public TValue this[TKey key] {
            get => _entries[key];
            set => _entries[key] = value;
        }
    }
}
