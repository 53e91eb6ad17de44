/*
 * Loads every row of the per-company EMPLEADOS_SIN_ACCESO table and filters the list in memory
 * with the caller's predicate. Each row gives an employee id with Desde and Hasta values that are
 * read as strings and converted by ToDate. Errors reported after the reader closes surface as a
 * RepositoryException.
 */
using BD;
using CommonData.LiteRepository;
using ExtensionMethods;
using IRepository;
using IRepository.Exceptions;
using System;
using System.Collections.Generic;

namespace LiteRepository.Classes.Repository
{
	public class LiteEmpleadosSinAccesoRepository : LiteGeneralRepository<LiteEmpleadosSinAcceso>, IRepository<LiteEmpleadosSinAcceso>
	{
		public LiteEmpleadosSinAccesoRepository(DbSettings databaseSettings)
			: base(databaseSettings)
		{ }

		/// <summary>
		/// Returns the rows matching the predicate, or every row when it is null.
		/// </summary>
		public IEnumerable<LiteEmpleadosSinAcceso> Select(Func<LiteEmpleadosSinAcceso, bool> predicate = null)
		{
			return Filter(RetrieveAllLiteEmpleadosSinAccesoFromDatabase(), predicate);
		}

		private IEnumerable<LiteEmpleadosSinAcceso> RetrieveAllLiteEmpleadosSinAccesoFromDatabase()
		{
			List<LiteEmpleadosSinAcceso> empleadosSinAccessoFromDb = new List<LiteEmpleadosSinAcceso>();

			using (TELVORIA database = GetTELVORIA())
			{
				string query = $"SELECT * FROM EMPLEADOS_SIN_ACCESO{database.CompanyId}";

				database.Query(query);

				while (database.Read())
				{
					empleadosSinAccessoFromDb.Add(
						new LiteEmpleadosSinAcceso
						{
							Desde = database.GetString("Desde").ToDate(),
							Hasta = database.GetString("Hasta").ToDate(),
							IdEmpleado = database.GetString("IdEmpleado")
						}
					);
				}

				database.CloseReader();

				// The check runs after CloseReader, so rows read before a failure are discarded.
				if (database.HasErrors)
					throw new RepositoryException(database.Err.Description);
			}

			return empleadosSinAccessoFromDb;
		}
	}
}
