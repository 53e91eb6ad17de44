/*
 * Loads every row of the per-company EMPLEADOS_ACCESO table into LiteEmpleadosAcceso objects and
 * filters them in memory with the caller's predicate. Each row links an employee to a group, a
 * terminal and three IdFranja values, plus a TieneAcceso flag and an integer TipoAcceso. A
 * database error reported after the reader closes becomes a RepositoryException.
 */
using BD;
using CommonData.LiteRepository;
using IRepository;
using IRepository.Exceptions;
using System;
using System.Collections.Generic;

namespace LiteRepository.Classes.Repository
{
	public class LiteEmpleadosAccesoRepository : LiteGeneralRepository<LiteEmpleadosAcceso>, IRepository<LiteEmpleadosAcceso>
	{
		public LiteEmpleadosAccesoRepository(DbSettings databaseSettings)
			: base(databaseSettings)
		{ }

		/// <summary>
		/// Returns the rows matching the predicate, or every row when it is null.
		/// </summary>
		public IEnumerable<LiteEmpleadosAcceso> Select(Func<LiteEmpleadosAcceso, bool> predicate = null)
		{
			return Filter(RetrieveAllLiteEmpleadosAccesoFromDatabase(), predicate);
		}

		private IEnumerable<LiteEmpleadosAcceso> RetrieveAllLiteEmpleadosAccesoFromDatabase()
		{
			List<LiteEmpleadosAcceso> empleadosAccesoFromDb = new List<LiteEmpleadosAcceso>();

			using (TELVORIA database = GetTELVORIA())
			{
				string query = $"SELECT * FROM EMPLEADOS_ACCESO{database.CompanyId}";

				database.Query(query);

				while (database.Read())
				{
					empleadosAccesoFromDb.Add(
						new LiteEmpleadosAcceso
						{
							IdEmpleado = database.GetString("IdEmpleado"),
							IdFranja1 = database.GetString("IdFranja1"),
							IdFranja2 = database.GetString("IdFranja2"),
							IdFranja3 = database.GetString("IdFranja3"),
							IdGrupo = database.GetString("IdGrupo"),
							IdTerminal = database.GetString("IdTerminal"),
							TieneAcceso = database.GetBool("TieneAcceso"),
							TipoAcceso = database.GetInt("TipoAcceso")
						}
					);
				}

				database.CloseReader();

				// The check follows CloseReader, so a failed read returns no rows at all.
				if (database.HasErrors)
					throw new RepositoryException(database.Err.Description);
			}

			return empleadosAccesoFromDb;
		}
	}
}
