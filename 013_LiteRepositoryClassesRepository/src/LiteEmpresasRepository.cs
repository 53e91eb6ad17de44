/*
 * Reads the company list from EMPRESAS, a single table with no CompanyId suffix, unlike the
 * per-company tables used by the other repositories. Every row is loaded, copied into a
 * LiteEmpresas with its BorrarFichajes flag and two label strings, and then filtered in memory
 * with the caller's predicate. A database error reported after the reader closes becomes a
 * RepositoryException.
 */
using BD;
using CommonData.LiteRepository;
using IRepository;
using IRepository.Exceptions;
using System;
using System.Collections.Generic;

namespace LiteRepository.Classes.Repository
{
	public class LiteEmpresasRepository : LiteGeneralRepository<LiteEmpresas>, IRepository<LiteEmpresas>
	{
		public LiteEmpresasRepository(DbSettings databaseSettings)
			: base(databaseSettings)
		{ }

		/// <summary>
		/// EMPRESAS has no CompanyId suffix.
		/// </summary>
		protected override string GetTableName(string companyId = null)
		{
			// The companyId argument is ignored, so every caller receives the same table name.
			return "EMPRESAS";
		}

		/// <summary>
		/// Returns the companies matching the predicate, or every company when it is null.
		/// </summary>
		public IEnumerable<LiteEmpresas> Select(Func<LiteEmpresas, bool> predicate = null)
		{
			return Filter(RetrieveAllCompaniesFromDatabase(), predicate);
		}

		private IEnumerable<LiteEmpresas> RetrieveAllCompaniesFromDatabase()
		{
			List<LiteEmpresas> companiesFromDb = new List<LiteEmpresas>();

			using (TELVORIA database = GetTELVORIA())
			{
				// The query names EMPRESAS directly rather than using GetTableName or
				// database.CompanyId.
				database.Query("SELECT * FROM EMPRESAS");

				while (database.Read())
				{
					companiesFromDb.Add(
						new LiteEmpresas
						{
							BorrarFichajes = database.GetBool("BorrarFichajes"),
							Codigo = database.GetString("Codigo"),
							Descripcion = database.GetString("Descripcion"),
							EtiquetaCentro = database.GetString("EtiquetaCentro"),
							EtiquetaUbicacion = database.GetString("EtiquetaUbicacion")
						}
					);
				}

				database.CloseReader();

				if (database.HasErrors)
					throw new RepositoryException(database.Err.Description);
			}

			return companiesFromDb;
		}
	}
}
