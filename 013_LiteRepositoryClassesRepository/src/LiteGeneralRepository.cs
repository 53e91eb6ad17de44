using BD;
using ExtensionMethods;
using IRepository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;

namespace LiteRepository.Classes.Repository
{
	/// <summary>
	/// Base of the Lite repositories: GeneralRepository's unit of work over the table named as the
	/// entity (LiteEmpleadosSinAcceso -> EMPLEADOS_SIN_ACCESO plus the CompanyId), whose columns are
	/// named as the entity's properties. The key columns are the properties marked
	/// [DataObjectField(true)].
	/// </summary>
	public abstract class LiteGeneralRepository<T> : GeneralRepository<T> where T : IEquatable<T>, new()
	{
		private static readonly PropertyInfo[] m_properties = typeof(T).GetProperties();

		/// <summary>
		/// Photos are read with GetFoto but not written as text.
		/// </summary>
		private static readonly PropertyInfo[] m_textProperties =
			m_properties.Where(property => property.PropertyType != typeof(Image)).ToArray();

		protected LiteGeneralRepository(DbSettings databaseSettings)
			: base(databaseSettings)
		{ }

		/// <summary>
		/// The rows that match the predicate, or all of them when it is null.
		/// </summary>
		protected static IEnumerable<T> Filter(IEnumerable<T> rows, Func<T, bool> predicate)
		{
			return predicate == null ? rows : rows.Where(predicate).ToList();
		}

		protected override string GetTableName(string companyId = null)
		{
			string name = typeof(T).Name.Substring("Lite".Length);
			return Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", "_").ToUpper() + companyId;
		}

		protected override string[] GetColumnNames()
		{
			return m_textProperties.Select(property => property.Name).ToArray();
		}

		protected override string[] GetValuesFromEntity(T entity)
		{
			return m_textProperties.Select(property => ToDatabaseValue(property.GetValue(entity))).ToArray();
		}

		/// <summary>
		/// The key columns equal to the entity's, written by the repository's own lambda translator.
		/// </summary>
		protected override string GetCondition(T entity)
		{
			ParameterExpression row = Expression.Parameter(typeof(T));
			Expression condition = null;

			foreach (PropertyInfo key in m_properties.Where(property => property.GetCustomAttribute<DataObjectFieldAttribute>()?.PrimaryKey == true))
			{
				Expression equal = Expression.Equal(Expression.Property(row, key), Expression.Constant(key.GetValue(entity), key.PropertyType));
				condition = condition == null ? equal : Expression.AndAlso(condition, equal);
			}

			return ParseLambdaIntoSQL.Invoke(Expression.Lambda<Func<T, bool>>(condition, row));
		}

		protected override T GetEntityFromDb(TELVORIA dr)
		{
			T entity = new T();

			foreach (PropertyInfo property in m_properties)
				property.SetValue(entity, GetValue(dr, property));

			return entity;
		}

		/// <summary>
		/// Reads a column as the Lite repositories do: dates are yyyyMMdd text, photos are images.
		/// </summary>
		private static object GetValue(TELVORIA dr, PropertyInfo property)
		{
			if (property.PropertyType == typeof(bool))
				return dr.GetBool(property.Name);
			if (property.PropertyType == typeof(int))
				return dr.GetInt(property.Name);
			if (property.PropertyType == typeof(DateTime))
				return dr.GetString(property.Name).ToDate();
			if (property.PropertyType == typeof(Image))
				return dr.GetFoto(property.Name);

			return dr.GetString(property.Name);
		}

		private static string ToDatabaseValue(object value)
		{
			if (value is bool)
				return ((bool)value).ToStringExt();
			if (value is DateTime)
				return ((DateTime)value).ToDatabaseString();

			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
