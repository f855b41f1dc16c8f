// Stand-in for the business layer's utilities (VALNEVIK.Huxley.BusinessLayer.Utilities).
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.Utilities
{
    public class MutableAmount : IMutableAmount
    {
        private readonly Func<decimal> _get;
        private readonly Action<decimal> _set;

        public MutableAmount(Func<decimal> get, Action<decimal> set)
        {
            _get = get;
            _set = set;
        }

        public decimal Value
        {
            get { return _get(); }
            set { _set(value); }
        }
    }
}
