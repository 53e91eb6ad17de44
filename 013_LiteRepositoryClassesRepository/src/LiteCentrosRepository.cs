/*
 * Loads every row of the per-company CENTROS table, keeping only Codigo and Descripcion, and
 * filters the resulting list in memory with the caller's predicate. The connection comes from
 * GetTELVORIA and is disposed by the using block even when an error is thrown.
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
	public class LiteCentrosRepository : LiteGeneralRepository<LiteCentros>, IRepository<LiteCentros>
	{
		public LiteCentrosRepository(DbSettings databaseSettings)
			: base(databaseSettings)
		{
		}

		/// <summary>
		/// Returns the rows matching the predicate, or every row when it is null.
		/// </summary>
		public IEnumerable<LiteCentros> Select(Func<LiteCentros, bool> predicate = null)
		{
			return Filter(RetrieveLiteCentrosFromDatabase(), predicate);
		}

		private IEnumerable<LiteCentros> RetrieveLiteCentrosFromDatabase()
		{
			List<LiteCentros> centersFromDb = new List<LiteCentros>();

			using (TELVORIA database = GetTELVORIA())
			{
				string query = $"SELECT * FROM CENTROS{database.CompanyId}";

				database.Query(query);

				while (database.Read())
				{
					centersFromDb.Add(
						new LiteCentros
						{
							Codigo = database.GetString("Codigo"),
							Descripcion = database.GetString("Descripcion")
						}
					);
				}

				database.CloseReader();

				// Errors are checked once, after the whole read and CloseReader, so any rows
				// gathered before a failure are dropped.
				if (database.HasErrors)
					throw new RepositoryException(database.Err.Description);
			}

			return centersFromDb;
		}
	}
}
