/*
 * Keeps an undo/redo list of values with a cursor, _currentIndex, that is -1 while the list is
 * empty. Add drops every entry after the cursor before appending, so adding after Back discards
 * the redo branch, and then trims the list to Max. Back and Next only move the cursor, while
 * GetValue and the indexer read entries without moving it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calvaVan.Items
{
    /// <summary>
    /// Undo/Redo操作履歴
    /// </summary>
    public class History<T>
    {
        private bool _canMove;

        public int Count { get => _historyItems.Count; }

        public int CurrentIndex { get => _currentIndex; }

        public bool CanMove { get => _canMove; }

        public bool CanAdd { get => _canAdd; }

        #region private field.

        private readonly List<HistoryItem<T>> _historyItems = new List<HistoryItem<T>>();
        private int _currentIndex = -1;
        /// <summary>
        /// Set to false only when LimitMode drops an entry over Max; Back, Next and Clear set it
        /// back to true.
        /// </summary>
        private bool _canAdd = true;
        #endregion

        #region property.

        /// <summary>
        /// 重複禁止
        /// </summary>
        public bool DuplicateDeny { get; set; } = true;

        /// <summary>
        /// 最大要素数
        /// </summary>
        public int Max { get; set; } = 100;

        /// <summary>
        /// 制限モードにすると登録可能要素数以上になった場合Undoしか出来なくなる
        /// </summary>
        public bool LimitMode { get; set; }

        #endregion

        #region public method.

        #region constructor.

        public History()
        {
        }

        public History(T data) : this()
        {
            Add(data);
        }

        #endregion

        public T this[int index]
        {
            get => _historyItems[index].Value;
        }

        /// <summary>
        /// A negative index means the current entry; any index outside the list, including the -1
        /// cursor of an empty history, gives default(T) instead of throwing.
        /// </summary>
        public T GetValue(int index = -1)
        {
            index = index < 0 ? _currentIndex : index;
            return index > -1 && index < _historyItems.Count ? _historyItems[index].Value : default(T);
        }

        public IEnumerable<T> GetItems()
        {
            foreach (T item in (from h in _historyItems select h.Value))
            {
                yield return item;
            }
        }

        public void Add(T data)
        {
            if (data is null)
            {
                throw new Exception("NULLは追加出来ません.");
            }

            // Trimming keeps the cursor below Max, so this stops adds only when Max has been
            // lowered to or under the cursor after entries were added.
            if (_currentIndex >= Max)
            {
                Console.WriteLine("これ以上追加出来ません.");
                return;
            }

            if (DuplicateDeny)
            {
                // Compares with the current entry, by their ToString text.
                if (_currentIndex > -1 && _historyItems[_currentIndex].Value.ToString() == data.ToString())
                {
                    Console.WriteLine("duplicate.");
                    return;
                }
            }

            // Number of redo entries after the cursor: with A, B, C and the cursor on A it is 2,
            // so B and C are dropped before the new value is appended. On an empty history it is
            // 0.
            int removeCount = _historyItems.Count - 1 - _currentIndex;

            if (removeCount >= 0)
            {
                _historyItems.RemoveRange(_currentIndex + 1, removeCount);
            }

            _currentIndex++;
            _historyItems.Add(new HistoryItem<T>(_currentIndex, data));

            // Past Max, LimitMode drops the new entry and blocks further adds, and the caller must
            // check CanAdd; otherwise the oldest entry is dropped and the cursor moves back with it.
            if (_historyItems.Count > Max)
            {
                if (LimitMode)
                {
                    _canAdd = false;
                    _currentIndex--;
                    // The new entry is the last one, at index Max, because the list has just grown
                    // to Max + 1.
                    _historyItems.RemoveAt(Max);
                }
                else
                {
                    _currentIndex--;
                    // With Max 3 and A, B, C, adding D gives A, B, C, D with the cursor at 3, then
                    // A is dropped, leaving B, C, D with the cursor at 2 on D.
                    _historyItems.RemoveRange(0, 1);
                }
            }
        }

        /// <summary>
        /// The cursor moves to the entry before the removed index, or to the new first entry after
        /// removing index 0; it is -1 only when no entry is left.
        /// </summary>
        public void Remove(int index = -1)
        {
            index = index < 0 ? _currentIndex : index;
            _historyItems.RemoveAt(index);
            _currentIndex = Math.Min(Math.Max(index - 1, 0), _historyItems.Count - 1);
        }

        public bool Back()
        {
            // Stops at the first entry: from cursor 0 it returns false and the cursor stays.
            _canMove = _currentIndex - 1 > -1;

            if (_canMove)
            {
                _currentIndex--;
                _canAdd = true;
            }

            return _canMove;
        }

        public bool Next()
        {
            _canMove = _currentIndex + 1 < _historyItems.Count;

            if (_canMove)
            {
                _currentIndex++;
                _canAdd = true;
            }

            return _canMove;
        }

        /// <summary>
        /// Clear and Init..
        /// </summary>
        public void Clear()
        {
            _historyItems.Clear();
            _currentIndex = -1;
            _canMove = false;
            _canAdd = true;
        }

        public void Reset()
        {
            // Keeps only the oldest entry, as the current one; on an empty history this index
            // throws before Clear runs.
            HistoryItem<T> tmpItem = _historyItems[0];
            Clear();
            _currentIndex++;
            _historyItems.Add(tmpItem);
        }

        public bool Contains(T obj)
        {
            // Uses the default equality of T, not the ToString comparison that Add uses for
            // duplicates.
            return (from h in _historyItems select h.Value).Contains(obj);
        }

        public override string ToString()
        {
            return string.Join(Environment.NewLine, (from h in _historyItems select h.Value));
        }

        #endregion
    }
}
