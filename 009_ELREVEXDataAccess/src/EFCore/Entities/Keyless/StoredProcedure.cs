/*
 * Declares an empty class with only a parameterless constructor and no other members.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Primitives;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.DataAccess.EFCore.Entities.Keyless
{
	public class StoredProcedure
	{
		public StoredProcedure()	{}
	}
}
