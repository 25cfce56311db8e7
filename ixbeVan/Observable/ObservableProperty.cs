/*
 * Holds a value and tells its observers whenever a new, different value is set.
 */
using System;
using System.Collections.Generic;

namespace ixbeVan.Observable
{
    public class ObservableProperty<T>
    {
        T value;
        readonly List<Action<T>> observers = new List<Action<T>>();

        public ObservableProperty(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                    return;
                this.value = value;
                foreach (var observer in observers.ToArray())
                    observer(value);
            }
        }

        /// <summary>
        /// Adds an observer of later changes; with notifyNow it is also called at once with the
        /// current value.
        /// </summary>
        public void RegisterValueChangeObserver(bool notifyNow, Action<T> observer)
        {
            observers.Add(observer);
            if (notifyNow)
                observer(value);
        }
    }
}
