/*
 * Reads, inserts and deletes access time slot rows in a per-company table whose name is
 * ACCESOS_FRANJAS followed by the connection's CompanyId. Select loads every row into memory and
 * then passes the list and the caller's predicate to the inherited Filter. Add first counts rows
 * with the same Codigo and inserts only when there are none, so an existing code is left as it is
 * rather than updated. Each private helper opens its own connection from GetTELVORIA inside a
 * using block and turns a reported database error into a RepositoryException.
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
	public class LiteAccesosFranjasRepository : LiteGeneralRepository<LiteAccesosFranjas>, IRepository<LiteAccesosFranjas>
	{
		/// <summary>
		/// Column names used for inserts, matched to values by position: entry i here pairs with
		/// entry i of the values array built in AddNewAccessTimeSlotToDatabase, and both hold 24
		/// entries in the same order.
		/// </summary>
		private string[] m_databaseColumns =
			new string[]
			{
				"Codigo",
				"Descripcion",
				"Desde1",
				"Desde2",
				"Desde3",
				"Desde4",
				"Desde5",
				"Desde6",
				"Desde7",
				"Hasta1",
				"Hasta2",
				"Hasta3",
				"Hasta4",
				"Hasta5",
				"Hasta6",
				"Hasta7",
				"IdTerminal",
				"Sin1",
				"Sin2",
				"Sin3",
				"Sin4",
				"Sin5",
				"Sin6",
				"Sin7"
			};

		public LiteAccesosFranjasRepository(DbSettings databaseSettings)
			: base(databaseSettings)
		{ }

		/// <summary>
		/// Returns the rows matching the predicate, or every row when it is null.
		/// </summary>
		public IEnumerable<LiteAccesosFranjas> Select(Func<LiteAccesosFranjas, bool> predicate = null)
		{
			return Filter(RetrieveAllAccessTimeSlotsFromDb(), predicate);
		}

		public void Add(LiteAccesosFranjas entity)
		{
			// The existence check and the insert each open their own connection. The check matches
			// on Codigo alone, while Delete matches on IdTerminal and Codigo.
			if (!AccessTimeSlotExistsInDatabase(entity))
				AddNewAccessTimeSlotToDatabase(entity);
		}

		public void Delete(LiteAccesosFranjas entity)
		{
			DeleteAccessTimeSlotFromDatabase(entity);
		}

		private IEnumerable<LiteAccesosFranjas> RetrieveAllAccessTimeSlotsFromDb()
		{
			List<LiteAccesosFranjas> accessTimeSlotsFromDb =
				new List<LiteAccesosFranjas>();

			using (TELVORIA database = GetTELVORIA())
			{
				// The table name carries the company suffix, so a CompanyId of 01 reads from
				// ACCESOS_FRANJAS01.
				string query = $"SELECT * FROM ACCESOS_FRANJAS{database.CompanyId}";

				database.Query(query);

				while (database.Read())
				{
					accessTimeSlotsFromDb.Add(
						new LiteAccesosFranjas
						{
							Codigo = database.GetString("Codigo"),
							Descripcion = database.GetString("Descripcion"),
							Desde1 = database.GetString("Desde1"),
							Desde2 = database.GetString("Desde2"),
							Desde3 = database.GetString("Desde3"),
							Desde4 = database.GetString("Desde4"),
							Desde5 = database.GetString("Desde5"),
							Desde6 = database.GetString("Desde6"),
							Desde7 = database.GetString("Desde7"),
							Hasta1 = database.GetString("Hasta1"),
							Hasta2 = database.GetString("Hasta2"),
							Hasta3 = database.GetString("Hasta3"),
							Hasta4 = database.GetString("Hasta4"),
							Hasta5 = database.GetString("Hasta5"),
							Hasta6 = database.GetString("Hasta6"),
							Hasta7 = database.GetString("Hasta7"),
							IdTerminal = database.GetString("IdTerminal"),
							Sin1 = database.GetBool("Sin1"),
							Sin2 = database.GetBool("Sin2"),
							Sin3 = database.GetBool("Sin3"),
							Sin4 = database.GetBool("Sin4"),
							Sin5 = database.GetBool("Sin5"),
							Sin6 = database.GetBool("Sin6"),
							Sin7 = database.GetBool("Sin7")
						}
					);
				}

				// The reader is closed before HasErrors is checked. A failure during the read loop
				// therefore discards the rows already collected and raises a RepositoryException
				// instead of returning them.
				database.CloseReader();

				if (database.HasErrors)
					throw new RepositoryException(database.Err.Description);
			}

			return accessTimeSlotsFromDb;
		}

		private void AddNewAccessTimeSlotToDatabase(LiteAccesosFranjas entity)
		{
			using (TELVORIA database = GetTELVORIA())
			{
				// The seven Sin flags go through ToStringExt so that every entry is a string,
				// since Save takes a string array alongside m_databaseColumns.
				string[] values =
					new string[]
					{
						entity.Codigo,
						entity.Descripcion,
						entity.Desde1,
						entity.Desde2,
						entity.Desde3,
						entity.Desde4,
						entity.Desde5,
						entity.Desde6,
						entity.Desde7,
						entity.Hasta1,
						entity.Hasta2,
						entity.Hasta3,
						entity.Hasta4,
						entity.Hasta5,
						entity.Hasta6,
						entity.Hasta7,
						entity.IdTerminal,
						entity.Sin1.ToStringExt(),
						entity.Sin2.ToStringExt(),
						entity.Sin3.ToStringExt(),
						entity.Sin4.ToStringExt(),
						entity.Sin5.ToStringExt(),
						entity.Sin6.ToStringExt(),
						entity.Sin7.ToStringExt()
					};

				string tableName = $"ACCESOS_FRANJAS{database.CompanyId}";

				if (!database.Save(tableName, m_databaseColumns, values))
					throw new RepositoryException(database.Err.Description);
			}
		}

		private bool AccessTimeSlotExistsInDatabase(LiteAccesosFranjas entity)
		{
			using (TELVORIA database = GetTELVORIA())
			{
				string query =
					$"SELECT COUNT(*) FROM ACCESOS_FRANJAS{database.CompanyId} WHERE Codigo='{EscapeSqlValue(entity.Codigo)}'";

				long contexts = database.Scalar(query);

				// A scalar result of -1 is treated as a failed query. Any count above zero means
				// the Codigo is already present.
				if (contexts == -1)
					throw new RepositoryException(database.Err.Description);

				if (contexts == 0)
					return false;

				return true;
			}
		}

		private void DeleteAccessTimeSlotFromDatabase(LiteAccesosFranjas entity)
		{
			using (TELVORIA database = GetTELVORIA())
			{
				// Both IdTerminal and Codigo must match, so a slot with the same code on another
				// terminal is kept.
				string query =
					$"DELETE FROM ACCESOS_FRANJAS{database.CompanyId}"
					+ $" WHERE IdTerminal='{EscapeSqlValue(entity.IdTerminal)}' AND Codigo='{EscapeSqlValue(entity.Codigo)}'";

				if (!database.NonQuery(query))
					throw new RepositoryException(database.Err.Description);
			}
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
		/// it's becomes it''s. A null input returns null, which string interpolation writes as
		/// nothing between the quotes.
		/// </summary>
		private static string EscapeSqlValue(string value)
		{
			return value?.Replace("'", "''");
		}
	}
}
