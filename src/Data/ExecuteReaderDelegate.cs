/*
 * Internal signature that takes a DbCommand and returns a DbDataReader over its results.
 */
using System.Data.Common;

namespace BRARETEC.Data
{
	internal delegate DbDataReader ExecuteReaderDelegate(DbCommand cmd);
}
