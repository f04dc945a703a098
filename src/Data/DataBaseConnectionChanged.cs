/*
 * Event signature that reports a DataBase instance and an ADO.NET ConnectionState value.
 */
using System.Data;

namespace BRARETEC.Data
{
    public delegate void DataBaseConnectionChanged(DataBase db, ConnectionState State);
}
