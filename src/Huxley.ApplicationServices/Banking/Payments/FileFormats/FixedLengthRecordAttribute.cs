/*
 * Marks a record class as fixed-length, optionally storing a FixedMode. BaseWriter does not read
 * this attribute when it builds field rules.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FixedLengthRecordAttribute : Attribute
    {
        internal FixedMode mFixedMode;

        public FixedLengthRecordAttribute()
            : base()
        {
        }

        public FixedLengthRecordAttribute(FixedMode mode)
            : base()
        {
            mFixedMode = mode;
        }
    }
}
