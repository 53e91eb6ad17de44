/*
 * Loads every row of the per-company EMPLEADOS_HUELLAS table and filters the result in memory with
 * the caller's predicate. Each row holds an employee id, a Dedo number, an Algoritmo number and a
 * Cadena string. All rows are read before any filtering, so the cost grows with the size of the
 * table.
 */
using BD;
using CommonData.LiteRepositorys;
using IRepository;
using IRepository.Exceptions;
using System;
using System.Collections.Generic;

namespace LiteRepository.Classes.Repository
{
	public class LiteEmpleadosHuellasRepository : LiteGeneralRepository<LiteEmpleadosHuellas>, IRepository<LiteEmpleadosHuellas>
	{
		public LiteEmpleadosHuellasRepository(DbSettings databaseSettings)
			: base(databaseSettings)
		{ }

		/// <summary>
		/// Returns the rows matching the predicate, or every row when it is null.
		/// </summary>
		public IEnumerable<LiteEmpleadosHuellas> Select(Func<LiteEmpleadosHuellas, bool> predicate = null)
		{
			return Filter(RetrieveAllLiteEmpleadosHuellasFromDatabase(), predicate);
		}

		private IEnumerable<LiteEmpleadosHuellas> RetrieveAllLiteEmpleadosHuellasFromDatabase()
		{
			List<LiteEmpleadosHuellas> empleadosHuellasFromDb = new List<LiteEmpleadosHuellas>();

			using (TELVORIA database = GetTELVORIA())
			{
				string query = $"SELECT * FROM EMPLEADOS_HUELLAS{database.CompanyId}";

				database.Query(query);

				while (database.Read())
				{
					empleadosHuellasFromDb.Add(
						new LiteEmpleadosHuellas
						{
							Algoritmo = database.GetInt("Algoritmo"),
							Cadena = database.GetString("Cadena"),
							Dedo = database.GetInt("Dedo"),
							IdEmpleado = database.GetString("IdEmpleado")
						}
					);
				}

				database.CloseReader();

				// Checked after the reader closes, so an error discards the rows already read.
				if (database.HasErrors)
					throw new RepositoryException(database.Err.Description);
			}

			return empleadosHuellasFromDb;
		}
	}
}
