/*
 * Loads every access group row from the per-company table ACCESOS_GRUPOS plus CompanyId and
 * filters the list in memory with the caller's predicate. Each row's code, description, terminal
 * and three IdFranja values are copied into a LiteAccesosGrupos. No write operations are defined
 * here.
 */
using BD;
using CommonData.LiteRepository;
using IRepository;
using IRepository.Exceptions;
using System;
using System.Collections.Generic;

namespace LiteRepository.Classes.Repository
{
	public class LiteAccesosGruposRepository : LiteGeneralRepository<LiteAccesosGrupos>, IRepository<LiteAccesosGrupos>
	{
		public LiteAccesosGruposRepository(DbSettings databaseSettings)
			: base(databaseSettings)
		{ }

		/// <summary>
		/// Returns the rows matching the predicate, or every row when it is null.
		/// </summary>
		public IEnumerable<LiteAccesosGrupos> Select(Func<LiteAccesosGrupos, bool> predicate = null)
		{
			return Filter(RetrieveAllAccessGroupsFromDatabase(), predicate);
		}

		private IEnumerable<LiteAccesosGrupos> RetrieveAllAccessGroupsFromDatabase()
		{
			List<LiteAccesosGrupos> accessGroupsFromDb = new List<LiteAccesosGrupos>();

			using (TELVORIA database = GetTELVORIA())
			{
				string query = $"SELECT * FROM ACCESOS_GRUPOS{database.CompanyId}";

				database.Query(query);

				while (database.Read())
				{
					accessGroupsFromDb.Add(
						new LiteAccesosGrupos
						{
							Codigo = database.GetString("Codigo"),
							Descripcion = database.GetString("Descripcion"),
							IdFranja1 = database.GetString("IdFranja1"),
							IdFranja2 = database.GetString("IdFranja2"),
							IdFranja3 = database.GetString("IdFranja3"),
							IdTerminal = database.GetString("IdTerminal")
						}
					);
				}

				database.CloseReader();

				// This is checked only after the reader is closed, so a read that fails partway
				// throws a RepositoryException rather than returning a partial list.
				if (database.HasErrors)
					throw new RepositoryException(database.Err.Description);
			}

			return accessGroupsFromDb;
		}
	}
}
