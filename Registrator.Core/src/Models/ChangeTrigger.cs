/*
 * Remembers the last value under a key and calls a callback only when a new value differs from it;
 * Reset clears or replaces the remembered value and calls the reset callback.
 */
using System;

namespace Registrator.Core.Models
{ 
    /// <summary>
    /// Holds a key and an old value with callbacks.
    /// </summary>
    public class ChangeTrigger<T>
    {
        public string Key { get; set; }

        private System.Action _resetAction;
        private System.Action<T> _setAction;
        private T oldValue { get; set; }

        public ChangeTrigger(string key, T value, Action resetAction, Action<T> setAction)
        {
            Key = key;
            _resetAction = resetAction;
            _setAction = setAction;
            oldValue = value;
        }

        public bool IsChanged { get; private set; }

        public bool Set(T value)
        {
            // Static Equals treats two nulls as equal; e.g. for int T, after Reset() the
            // remembered value is 0, so Set(0) returns false and calls nothing.
            if (Equals(oldValue, value))
                return false;
            oldValue = value;
            IsChanged = true;
            _setAction?.Invoke(value);
            return true;
        }

        public void Reset()
        {
            oldValue = default(T);
            _resetAction?.Invoke();
        }

        public void Reset(T obj)
        {
            oldValue = obj;
            _resetAction?.Invoke();
        }
    }       
}
