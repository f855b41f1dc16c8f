using System.IO;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats
{
    /// <returns>
    /// Serialize a record using a fixed width format.
    /// </returns>
    /// <remarks>
    /// Uses the width specified for the record
    /// and the particular attributes in each field.
    /// </remarks>
    internal class FixedWidthWriter<T> : BaseWriter<T> where T : IFileRecord
    {
        /// <summary>
        /// Nothing is written between fields, so column positions come only from the field strings
        /// themselves.
        /// </summary>
        public override void WriteLine(StreamWriter writer, T record)
        {
            foreach (var ff in Fields)
            {
                writer.Write(ff.FieldToString(record));
            }
            writer.WriteLine();
        }

        /// <summary>
        /// Same as WriteLine but without the line terminator.
        /// </summary>
        public override void Write(StreamWriter writer, T record)
        {
            foreach (var ff in Fields)
            {
                writer.Write(ff.FieldToString(record));
            }
        }
    }
}
