/*
 * Callback signature that receives the file name of a new log file.
 */
namespace BRARETEC.Logging
{
    public delegate void NewLogFileDelegate(string filename);
}
