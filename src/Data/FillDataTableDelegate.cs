/*
 * Internal signature that pairs a DbDataAdapter with a DataTable to fill and returns an int.
 */
using System.Data;
using System.Data.Common;

namespace BRARETEC.Data
{
    internal delegate int FillDataTableDelegate(DbDataAdapter da, DataTable dt);
}
