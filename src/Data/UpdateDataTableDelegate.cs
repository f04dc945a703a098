/*
 * Internal signature that pairs a DbDataAdapter with a DataTable to update and returns an int.
 */
using System.Data;
using System.Data.Common;

namespace BRARETEC.Data
{
    internal delegate int UpdateDataTableDelegate(DbDataAdapter da, DataTable dt);
}
