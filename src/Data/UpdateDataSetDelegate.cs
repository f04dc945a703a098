/*
 * Internal signature that pairs a DbDataAdapter with a DataSet to update and returns an int.
 */
using System.Data;
using System.Data.Common;

namespace BRARETEC.Data
{
    internal delegate int UpdateDataSetDelegate(DbDataAdapter da, DataSet ds);
}
