/*
 * Internal signature that pairs a DbDataAdapter with a DataSet to fill and returns an int.
 */
using System.Data;
using System.Data.Common;

namespace BRARETEC.Data
{
    internal delegate int FillDataSetDelegate(DbDataAdapter da, DataSet ds);
}
