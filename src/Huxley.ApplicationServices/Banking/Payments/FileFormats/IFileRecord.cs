namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats
{
	/// <summary>
	/// Marks a class as one record (line) of a bank payment file. The writers and the
	/// <c>FileRecordValidator</c> read its fields marked with a <see cref="FieldAttribute"/>.
	/// </summary>
	public interface IFileRecord
	{
	}
}
