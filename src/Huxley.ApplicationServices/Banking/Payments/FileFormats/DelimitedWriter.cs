using System.IO;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats
{
    /// <returns>
    /// Serialize a record using a delimited format.
    /// </returns>
    /// <remarks>
    /// Uses the delimiter char(s) specified for the record
    /// and the particular attributes in each field.
    /// </remarks>
    internal class DelimitedWriter<T> : BaseWriter<T> where T : IFileRecord
    {
        /// <summary>
        /// The delimiter goes after every field but the last. With separator "," three fields give
        /// a,b,c with no trailing comma.
        /// </summary>
        public override void WriteLine(StreamWriter writer, T record)
        {
            foreach (var ff in Fields)
            {
                writer.Write(ff.FieldToString(record));

                if (!ff.IsLast)
                    writer.Write(ff.Delimiter);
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

                if (!ff.IsLast)
                    writer.Write(ff.Delimiter);
            }
        }
    }
}
