/*
 * Internal signature that takes a DbCommand and returns an int result.
 */
using System.Data.Common;

namespace BRARETEC.Data
{
	internal delegate int ExecuteNonQueryDelegate(DbCommand cmd);
}
