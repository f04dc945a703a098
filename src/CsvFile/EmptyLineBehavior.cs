/*
 * Options for handling an empty CSV line, from producing no columns to ending the file.
 */
namespace BRARETEC.CsvFile
{
    public enum EmptyLineBehavior
    {
        NoColumns,
        EmptyColumn,
        Ignore,
        EndOfFile
    }
}
