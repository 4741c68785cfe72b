/*
 * Wrapper that calls the acquire delegate on the first read of Value and caches what it returns.
 */
using System;

namespace Assets.Scripts.Utility
{
    public class Lazy<T>
    {
        #region Delegates

        public delegate T AquireDelegate();

        #endregion

        #region Data

        private AquireDelegate _aquireCallback;

        private T _value;

        #endregion

        #region Constructors

        public Lazy(AquireDelegate aquireCallback)
        {
            _aquireCallback = aquireCallback;
        }

        #endregion

        #region Properties

        public T Value
        {
            get
            {
                // A null result is not cached, so the delegate runs again on each read until it
                // returns a non-null value.
                if (_value == null)
                {
                    _value = _aquireCallback();
                }

                return _value;
            }
        }

        #endregion
    }
}
