/*
 * Event signature that reports a DataBase instance together with its command queue count.
 */
namespace BRARETEC.Data
{
    public delegate void DataBaseCommandQueueChanged(DataBase db, int queuecount);
}
