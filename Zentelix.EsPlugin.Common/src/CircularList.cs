using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Zentelix.EsPlugin.Common
{
    [DebuggerDisplay("{_currentPosition}")]
    public class CircularList<T>
    {
        private readonly T[] _array;
       
        private int _currentPosition;
        

        public CircularList(int maxLength)
        {
            _array = new T[maxLength];
        }

        public int Add(T item)
        {
            _array[_currentPosition] = item;
            _currentPosition = GetNextPosition(_currentPosition);
            return _currentPosition;
        }

        public IEnumerable<T> GetLast(int count)
        {
            if (count > _array.Length)
            {
                throw new IndexOutOfRangeException("count");
            }
            var currentPosition = _currentPosition;
            while (count > 0)
            {
                currentPosition = GetPreviousPosition(currentPosition);
                yield return _array[currentPosition];
                count--;
            }
        }

        private int GetNextPosition(int currentPosition)
        {
            currentPosition++;
            if (currentPosition == _array.Length)
            {
                currentPosition = 0;
            }
            return currentPosition;
        }

        private int GetPreviousPosition(int currentPosition)
        {
            currentPosition--;
            if (currentPosition < 0)
            {
                currentPosition = _array.Length - 1;
            }
            return currentPosition;
        }
    }
}
