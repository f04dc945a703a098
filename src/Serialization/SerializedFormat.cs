/*
 * Distinguishes binary output from document-style output for serialized data.
 */
namespace BRARETEC.Serialization
{
	public enum SerializedFormat
	{
		Binary,
		Document
	}
}
