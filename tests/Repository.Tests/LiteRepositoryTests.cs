/*
 * Repository tests written once and run against each database server by subclasses that supply
 * CreateSettings and Open. The constructor registers the subclass's settings and reads them back
 * by its class name into Settings, which every repository is built with. Each test creates its own
 * tables through plain ADO.NET commands, with columns taken by reflection from the entity's
 * properties, and fills them in the stored form the repositories read. The tests then check a
 * repository's context filter, pending changes, all-or-nothing SaveChanges and Select mapping.
 */
using BD;
using CommonData.LiteRepository;
using CommonData.LiteRepositorys;
using IRepository.Exceptions;
using LiteRepository.Classes.Repository;
using System;
using System.Collections;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Repository.Tests
{
    /// <summary>
    /// The repositories' jobs, run once per server by the subclasses below. Tables are made by the
    /// test with a column per entity property (text for codes and yyyyMMdd dates, numbers for
    /// booleans and ints, a blob for Foto) in company "1".
    /// </summary>
    public abstract class LiteRepositoryTests
    {
        protected const string Company = "1";
        protected readonly DbSettings Settings;

        /// <summary>
        /// Runs before each test; GetType().Name is the concrete subclass's name, so the lookup
        /// matches the Id CreateSettings gives.
        /// </summary>
        protected LiteRepositoryTests()
        {
            TELVORIAProvider.AddTELVORIAConfig(CreateSettings(null));
            Settings = TELVORIAProvider.GetDbSettings(GetType().Name);
        }

        /// <summary>Settings with Id = the class name, on the test database or the one named.</summary>
        protected abstract DbSettings CreateSettings(string database);

        /// <summary>
        /// Must return an open connection: Execute creates and runs a command on it without opening
        /// it, then disposes it.
        /// </summary>
        protected abstract DbConnection Open();

        [Fact]
        public void UnitOfWorkLoadsAFilteredContextAndSavesItsChanges()
        {
            CreateTable("CENTROS1", typeof(LiteCentros));
            foreach (var code in new[] { "01", "02", "03" })
                Insert("CENTROS1", new LiteCentros { Codigo = code, Descripcion = "Centro " + code });
            var repository = new LiteCentrosRepository(Settings);
            // second is a captured local, so the filter has to read closure values as well as
            // constants.
            string second = "02";

            repository.GetContext(c => c.Codigo == "01" || c.Codigo == second);

            Assert.True(repository.Contains(new LiteCentros { Codigo = "02" }));
            Assert.False(repository.Contains(new LiteCentros { Codigo = "03" }));
            // 03 is in the table but outside the loaded context, so Find does not see it.
            Assert.Throws<EntityNotFoundException>(() => repository.Find(c => c.Codigo == "03"));
            Assert.Throws<DuplicatedEntityException>(() => repository.Add(new LiteCentros { Codigo = "01" }));
            // Add, Update and Delete only change the context; nothing reaches the table until
            // SaveChanges.
            repository.Add(new LiteCentros { Codigo = "04", Descripcion = "Nuevo" });
            repository.Update(new LiteCentros { Codigo = "01", Descripcion = "Cambiado" });
            // Reloading the context keeps the pending changes: the next Find sees the new
            // description before anything is saved.
            repository.GetContext(c => c.Codigo == "01" || c.Codigo == second);
            Assert.Equal("Cambiado", repository.Find(c => c.Codigo == "01").Descripcion);
            repository.Add(new LiteCentros { Codigo = "05", Descripcion = "Anulado" });
            // 05 is added and deleted before saving, so it never reaches the table.
            repository.Delete(repository.Find(c => c.Codigo == "05"));
            repository.Delete(repository.Find(c => c.Codigo == "02"));
            repository.SaveChanges();

            // 03 was never in the context and survives; Select with no filter reads the whole
            // table.
            Assert.Equal(new[] { "01 Cambiado", "03 Centro 03", "04 Nuevo" },
                repository.Select().Select(c => c.Codigo + " " + c.Descripcion).OrderBy(c => c));
        }

        [Fact]
        public void SaveChangesWritesNothingWhenOneStatementFails()
        {
            // The primary key makes the table refuse the second 02.
            CreateTable("CENTROS1", typeof(LiteCentros), ", PRIMARY KEY (Codigo)");
            Insert("CENTROS1", new LiteCentros { Codigo = "02", Descripcion = "Existente" });
            var repository = new LiteCentrosRepository(Settings);
            repository.GetContext(c => c.Codigo == "01");

            repository.Add(new LiteCentros { Codigo = "01", Descripcion = "Nuevo" });
            // 02 is outside the context filter, so Add accepts it and the clash shows only at
            // SaveChanges.
            repository.Add(new LiteCentros { Codigo = "02", Descripcion = "Duplicado" });

            Assert.Throws<RepositoryException>(() => repository.SaveChanges());
            // 01 is missing too: the failed statement left none of the batch in the table.
            Assert.Equal(new[] { "02 Existente" }, repository.Select().Select(c => c.Codigo + " " + c.Descripcion));
        }

        [Fact]
        public void TestConnectionReportsAWrongDatabase()
        {
            new LiteCentrosRepository(Settings).TestConnection();

            // A database that does not exist is reported as a RepositoryException.
            Assert.Throws<RepositoryException>(() => new LiteCentrosRepository(CreateSettings("repository_missing")).TestConnection());
        }

        [Theory]
        [InlineData("EMPRESAS", typeof(LiteEmpresasRepository))]
        [InlineData("CENTROS1", typeof(LiteCentrosRepository))]
        [InlineData("EMPLEADOS1", typeof(LiteEmpleadosRepository))]
        [InlineData("EMPLEADOS_ACCESO1", typeof(LiteEmpleadosAccesoRepository))]
        [InlineData("EMPLEADOS_HUELLAS1", typeof(LiteEmpleadosHuellasRepository))]
        [InlineData("EMPLEADOS_SIN_ACCESO1", typeof(LiteEmpleadosSinAccesoRepository))]
        [InlineData("ACCESOS_FRANJAS1", typeof(LiteAccesosFranjasRepository))]
        [InlineData("ACCESOS_GRUPOS1", typeof(LiteAccesosGruposRepository))]
        public void SelectReadsEveryColumnOfItsTable(string table, Type repositoryType)
        {
            // DeclaredOnly finds the Select the repository class declares itself; its return
            // type's generic argument gives the entity type.
            var select = repositoryType.GetMethod("Select", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            var entityType = select.ReturnType.GetGenericArguments()[0];
            var sample = Sample(entityType);
            CreateTable(table, entityType);
            Insert(table, sample);

            // A null filter reads every row.
            var rows = (IEnumerable)select.Invoke(Activator.CreateInstance(repositoryType, Settings), new object[] { null });

            AssertSameValues(sample, Assert.Single(rows.Cast<object>()));
            // Builds x => false for the entity type at run time, so a filter matching nothing
            // returns no rows.
            var none = Expression.Lambda(typeof(Func<,>).MakeGenericType(entityType, typeof(bool)), Expression.Constant(false), Expression.Parameter(entityType)).Compile();
            Assert.Empty((IEnumerable)select.Invoke(Activator.CreateInstance(repositoryType, Settings), new object[] { none }));
        }

        [Fact]
        public void ContextFilterKeepsComparisonsAndGroupedConditions()
        {
            CreateTable("EMPLEADOS_SIN_ACCESO1", typeof(LiteEmpleadosSinAcceso));
            var day = new DateTime(2024, 1, 10);
            // Dates are stored as yyyyMMdd text, so text order matches date order for the Desde >
            // day comparison.
            Insert("EMPLEADOS_SIN_ACCESO1", new LiteEmpleadosSinAcceso { IdEmpleado = "1", Desde = day.AddDays(5), Hasta = day.AddDays(9) });
            Insert("EMPLEADOS_SIN_ACCESO1", new LiteEmpleadosSinAcceso { IdEmpleado = "2", Desde = day.AddDays(-5), Hasta = day.AddDays(9) });
            Insert("EMPLEADOS_SIN_ACCESO1", new LiteEmpleadosSinAcceso { IdEmpleado = "3", Desde = day.AddDays(5), Hasta = day.AddDays(9) });
            var repository = new LiteEmpleadosSinAccesoRepository(Settings);

            // Only employee 1 passes both parts: 2 fails the date and 3 fails the grouped OR.
            repository.GetContext(p => p.Desde > day && (p.IdEmpleado == "1" || p.IdEmpleado == "2"));

            Assert.True(repository.Contains(new LiteEmpleadosSinAcceso { IdEmpleado = "1", Desde = day.AddDays(5) }));
            Assert.False(repository.Contains(new LiteEmpleadosSinAcceso { IdEmpleado = "2", Desde = day.AddDays(-5) }));
            Assert.False(repository.Contains(new LiteEmpleadosSinAcceso { IdEmpleado = "3", Desde = day.AddDays(5) }));
        }

        [Fact]
        public void AccessTimeSlotIsAddedOncePerCodeAndDeletedByTerminalAndCode()
        {
            CreateTable("ACCESOS_FRANJAS1", typeof(LiteAccesosFranjas));
            var repository = new LiteAccesosFranjasRepository(Settings);
            var slot = (LiteAccesosFranjas)Sample(typeof(LiteAccesosFranjas));
            var otherTerminal = (LiteAccesosFranjas)Sample(typeof(LiteAccesosFranjas));
            otherTerminal.IdTerminal = "2";
            // Sample sets IdTerminal to its own name, so the two slots differ in terminal and in
            // Sin1.
            otherTerminal.Sin1 = false;

            repository.Add(slot);
            repository.Add(otherTerminal);
            var withoutMondays = new LiteAccesosFranjasRepository(Settings);
            // Combines a flag used on its own with a not-equal test; slot passes both,
            // otherTerminal fails Sin1.
            withoutMondays.GetContext(f => f.Sin1 && f.IdTerminal != "9");
            Assert.True(withoutMondays.Contains(slot) && !withoutMondays.Contains(otherTerminal));
            AssertSameValues(slot, Assert.Single(repository.Select()));

            // Only otherTerminal's row is removed, leaving slot.
            repository.Delete(otherTerminal);
            Assert.Single(repository.Select());
            repository.Delete(slot);
            Assert.Empty(repository.Select());
        }

        #region Helpers

        /// <summary>An entity whose every property is set: texts to the column name, flags to true,
        /// numbers and dates by position, Foto to a 2x3 image.</summary>
        private static object Sample(Type entityType)
        {
            // Needs a public parameterless constructor.
            var entity = Activator.CreateInstance(entityType);
            int position = 0;
            foreach (var property in entityType.GetProperties())
            {
                position++;
                var type = property.PropertyType;
                // For a third property of type int the value is 3, and a DateTime in fourth place
                // is 2020-01-05; any type other than string, bool, int or DateTime must accept a
                // Bitmap.
                property.SetValue(entity, type == typeof(string) ? property.Name : type == typeof(bool) ? true
                    : type == typeof(int) ? position : type == typeof(DateTime) ? new DateTime(2020, 1, 1).AddDays(position)
                    : (object)new Bitmap(2, 3));
            }
            return entity;
        }

        private static void AssertSameValues(object expected, object actual)
        {
            foreach (var property in expected.GetType().GetProperties())
            {
                // Images come back decoded from PNG, so only their size is compared.
                if (property.PropertyType == typeof(Image))
                    Assert.Equal(new Size(2, 3), ((Image)property.GetValue(actual)).Size);
                else
                    Assert.Equal(property.GetValue(expected), property.GetValue(actual));
            }
        }

        private void CreateTable(string table, Type entityType, string constraints = "")
        {
            // bool and int map to INT, Image to BLOB, anything else, DateTime included, to
            // VARCHAR(50).
            var columns = entityType.GetProperties().Select(p => p.Name + (p.PropertyType == typeof(Image) ? " BLOB"
                : p.PropertyType == typeof(bool) || p.PropertyType == typeof(int) ? " INT" : " VARCHAR(50)"));
            // constraints is pasted inside the parentheses, so it must begin with a comma, as in
            // ", PRIMARY KEY (Codigo)".
            Execute($"CREATE TABLE {table} ({string.Join(", ", columns)}{constraints})");
        }

        /// <summary>Writes the entity as the readers expect it: yyyyMMdd dates, 1/0 flags, PNG photos.</summary>
        private void Insert(string table, object entity)
        {
            var properties = entity.GetType().GetProperties();
            // true becomes 1, 2020-01-05 becomes "20200105", and a Bitmap becomes PNG bytes; other
            // values pass through.
            var values = properties.Select(p => p.GetValue(entity)).Select(v => v is bool ? ((bool)v ? 1 : 0)
                : v is DateTime ? ((DateTime)v).ToString("yyyyMMdd") : v is Image ? Png((Image)v) : v).ToArray();
            // One @p parameter per property, numbered in property order, to match the names
            // Execute gives.
            Execute($"INSERT INTO {table} ({string.Join(", ", properties.Select(p => p.Name))}) VALUES ({string.Join(", ", values.Select((v, i) => "@p" + i))})", values);
        }

        private static byte[] Png(Image image)
        {
            using (var stream = new MemoryStream())
            {
                // Saving into the stream returns the PNG bytes the BLOB column stores.
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        protected void Execute(string sql, params object[] values)
        {
            // Each call opens and disposes its own connection.
            using (var connection = Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    var parameter = command.CreateParameter();
                    // Names @p0, @p1 and so on match the placeholders Insert builds; with no
                    // values the SQL runs as written.
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = values[i];
                    command.Parameters.Add(parameter);
                }
                command.ExecuteNonQuery();
            }
        }

        #endregion Helpers
    }
}
