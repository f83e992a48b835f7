/*
 * Registry of transformation functions keyed by the exact type given as T, enumerable as
 * type-to-function pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DraroVia.Common.Log
{
    public class ObjectTransformationProfile : IEnumerable<KeyValuePair<Type, Func<object, object>>>
    {
        public bool HasTransformers => _objTransformers.Count > 0;
        public int TransformersCount => _objTransformers.Count;

        public void AddTransformer<T>(Func<T, object> transformer)
        {
            if (transformer == null)
                throw new ArgumentNullException(nameof(transformer));

            // Each function is wrapped to accept object and cast it to T, so calling it with an
            // object of another type throws InvalidCastException. This method replaces any earlier
            // entry for T.
            _objTransformers[typeof (T)] = t => transformer((T)t);
        }

        public bool TryAddTransformer<T>(Func<T, object> transformer)
        {
            if (transformer == null)
                throw new ArgumentNullException(nameof(transformer));

            // Unlike AddTransformer, an existing entry is kept and false is returned.
            if (_objTransformers.ContainsKey(typeof (T)))
                return false;

            _objTransformers.Add(typeof (T), t => transformer((T)t));
            return true;
        }

        public IEnumerator<KeyValuePair<Type, Func<object, object>>> GetEnumerator()
        {
            return _objTransformers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private readonly Dictionary<Type, Func<object, object>> _objTransformers = new Dictionary<Type, Func<object, object>>();
    }
}
