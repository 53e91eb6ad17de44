/*
 * Loads every row of the per-company EMPLEADOS table into LiteEmpleados objects and applies the
 * caller's predicate in memory. Most columns are copied as strings. Privilegios and TipoCorte are
 * read as ints, Foto goes through GetFoto, and Nacimiento is read as a string and then passed to
 * ToDate. The connection is disposed by the using block, and an error reported after the reader
 * closes becomes a RepositoryException.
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
	public class LiteEmpleadosRepository : LiteGeneralRepository<LiteEmpleados>, IRepository<LiteEmpleados>
	{
		public LiteEmpleadosRepository(DbSettings databaseSettings)
			: base(databaseSettings)
		{ }

		/// <summary>
		/// Returns the rows matching the predicate, or every row when it is null.
		/// </summary>
		public IEnumerable<LiteEmpleados> Select(Func<LiteEmpleados, bool> predicate = null)
		{
			return Filter(RetrieveLiteEmpleadosFromDatabase(), predicate);
		}

		private IEnumerable<LiteEmpleados> RetrieveLiteEmpleadosFromDatabase()
		{
			List<LiteEmpleados> empleadosFromDb = new List<LiteEmpleados>();

			using (TELVORIA database = GetTELVORIA())
			{
				string query = $"SELECT * FROM EMPLEADOS{database.CompanyId}";

				database.Query(query);

				while (database.Read())
				{
					empleadosFromDb.Add(
						new LiteEmpleados
						{
							Alias = database.GetString("Alias"),
							Apellidos = database.GetString("Apellidos"),
							Codigo = database.GetString("Codigo"),
							CP = database.GetString("CP"),
							Direccion = database.GetString("Direccion"),
							DNI = database.GetString("DNI"),
							Foto = database.GetFoto("Foto"),
							HoraCorte = database.GetString("HoraCorte"),
							IdCentro = database.GetString("IdCentro"),
							IdUbicacion = database.GetString("IdUbicacion"),
							Mail = database.GetString("Mail"),
							Movil = database.GetString("Movil"),
							Nacimiento = database.GetString("Nacimiento").ToDate(),
							Nombre = database.GetString("Nombre"),
							Password = database.GetString("Password"),
							Poblacion = database.GetString("Poblacion"),
							Privilegios = database.GetInt("Privilegios"),
							Provincia = database.GetString("Provincia"),
							Tarjeta = database.GetString("Tarjeta"),
							Telefono = database.GetString("Telefono"),
							TipoCorte = database.GetInt("TipoCorte")
						}
					);
				}

				database.CloseReader();

				// Checked only after all rows are read and the reader is closed, so a failed read
				// returns nothing.
				if (database.HasErrors)
					throw new RepositoryException(database.Err.Description);
			}

			return empleadosFromDb;
		}
	}
}
