/*
 * Internal signature that takes a DbCommand and returns a single object value.
 */
using System.Data.Common;

namespace BRARETEC.Data
{
	internal delegate object ExecuteScalarDelegate(DbCommand cmd);
}
