/*
 * Turns a predicate lambda into the text of a SQL WHERE condition. GetWhereClause hands the lambda
 * body to GetValueAsString, which splits each binary node into left and right, maps its operator
 * through GetEqualty, and recurses through AND/OR groups until it reaches a member compared with a
 * value. Values from constants or captured variables pass through GetAdaptedValueToDatabase and
 * are written as quote-escaped text inside single quotes. GetValueFromMemberExpression and
 * GetValue read the value of a member chain by reflection. Everything is static and keeps no
 * state.
 */
using ExtensionMethods;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace IRepository
{
    internal class LambdaExpressionToSQL
    {
        /// <summary>
        /// The lambda's parameter name is dropped and only member names reach the output, so x
        /// =&gt; x.Age &gt; 30 gives "Age&gt;'30'".
        /// </summary>
        internal static string GetWhereClause<T>(Expression<Func<T, bool>> expression)
        {
            return GetValueAsString(expression.Body);
        }

        #region Private Region

        private static string GetValueAsString(Expression expression)
        {
            string output = "";

            // A boolean member on its own, such as x => x.Sin1, is a comparison with true.
            if (expression is MemberExpression && expression.Type == typeof(bool))
                expression = Expression.Equal(expression, Expression.Constant(true));

            // Left and Right are read through dynamic binding, so the node must be a binary
            // expression here; this is why a lone boolean member is rewritten into an equality
            // above.
            var left = GetLeftNode(expression);
            var right = GetRightNode(expression);
            // Comparisons involving nullable or widened types wrap a side in Convert, and
            // unwrapping it lets the member and constant checks below see the underlying node.
            if (left is UnaryExpression && left.NodeType == ExpressionType.Convert)
                left = ((UnaryExpression)left).Operand;
            if (right is UnaryExpression && right.NodeType == ExpressionType.Convert)
                right = ((UnaryExpression)right).Operand;

            string equalty = GetEqualty(expression);
            // Both sides of AND and OR are whole conditions, a lone boolean member among them.
            if (expression.NodeType == ExpressionType.AndAlso || expression.NodeType == ExpressionType.OrElse)
                return $"({GetValueAsString(left)} {equalty} {GetValueAsString(right)})";

            if (left is MemberExpression)
            {
                /**
                Creacion del lado izquierdo
                "C = '{0}'"
                */
                var memberExpression = left as MemberExpression;
                // The operator has no spaces around it and the value slot is quoted, so every
                // value, numbers included, is written as a SQL string literal; the {0} slot is
                // filled by string.Format below.
                output = $"{memberExpression.Member.Name}{equalty}'{"{0}"}'";
            }

            /**
            División del lado derecho en varios casos
            */
            if (right is ConstantExpression)
            {
                /**
                Creación del lado derecho
                "C = 'BOSTON' "
                */
                var constantExpression = right as ConstantExpression;
                Object value = GetAdaptedValueToDatabase(constantExpression.Value);
                // With the constant "O'Hare" compared to City, the escaped value O''Hare fills the
                // slot to give "City='O''Hare'".
                output = string.Format(output, value);
            }

            if (right is MemberExpression)
            {
                /**
                Obtener el valor
                "Text = "HOLA"
                */
                var rightMemberExpresionName = ((MemberExpression)right).Member.Name;

                /// Obtiene la expresión completa.
                var rightMemberExpression = ((MemberExpression)right);
                // A captured local or a property of an outer object has no constant node, so a
                // parameterless lambda over the member is compiled and run to get its current
                // value.
                var rightMemberExpressionValue = Expression.Lambda(rightMemberExpression).Compile().DynamicInvoke();

                object rightValue = GetAdaptedValueToDatabase(rightMemberExpressionValue);

                output = string.Format(output, rightValue);
            }

            // Reached when neither side matched the member-and-value pattern; both sides are
            // translated recursively and joined with the operator inside parentheses.
            if (output == "")
            {
                var outputLeft = GetValueAsString(left);
                var outputRight = GetValueAsString(right);

                output = $"({outputLeft} {equalty} {outputRight})";
            }

            return output;
        }

        /// <summary>
        /// Booleans, TimeSpans and DateTimes use the ExtensionMethods formatters. Strings and all
        /// other values have single quotes doubled so they cannot close the literal early. A null
        /// value formats as an empty string, giving ''.
        /// </summary>
        private static object GetAdaptedValueToDatabase(object val)
        {
            if (val is Boolean)
                return ((Boolean)val).ToStringExt();
            else if (val is TimeSpan)
                return ((TimeSpan)val).ToDatabaseString(TimeStringFormat.HoursMinutesSeconds);
            else if (val is DateTime)
                return ((DateTime)val).ToDatabaseString();
            else if (val is string)
                return ((string)val).Replace("'", "''");
            else return string.Format("{0}", val).Replace("'", "''");
        }

        /// <summary>
        /// Evaluates a member chain from the inside out: for a.b.c the inner a.b is resolved first,
        /// then c is read from that result. A constant body is typically the closure object holding
        /// captured variables, and a method-call body is compiled and invoked. Any other body,
        /// including the null body of a static member, yields null.
        /// </summary>
        private static object GetValueFromMemberExpression(MemberExpression expression)
        {
            /// Obtenemos el valor de cualquier expresion.
            ///
            Expression body = expression.Expression;
            object value = null;
            if (body is MemberExpression)
            {
                value = GetValueFromMemberExpression(body as MemberExpression);
                value = GetValue(expression, value);

                return value;
            }

            if (body is ConstantExpression)
            {
                /// Obtenemos el valor del Valor destino? y obtenemos el valor de la propiedad.
                ///
                ConstantExpression constantExpression = (body as ConstantExpression);
                object expressionValue = constantExpression.Value;
                value = GetValue(expression, expressionValue);
            }

            if (body is MethodCallExpression)
            {
                MethodCallExpression methodCall = (body as MethodCallExpression);
                value = Expression.Lambda(methodCall).Compile().DynamicInvoke();
                value = GetValue(expression, value);
            }

            return value;
        }

        private static object GetValue(MemberExpression expression, object expressionValue)
        {
            object expressionPropertyValue;
            // The member is looked up by name on its declaring type. Fields are read through
            // FieldInfo, and every other member kind is treated as a property with no index
            // arguments.
            Type expressionType = expression.Member.DeclaringType;
            MemberTypes expressionMemberType = expression.Member.MemberType;

            /// Preguntar por el tipo de elemento.
            if (expressionMemberType == MemberTypes.Field)
            {
                FieldInfo expressionTypeField = expressionType.GetField(expression.Member.Name);
                expressionPropertyValue = expressionTypeField.GetValue(expressionValue);
            }
            else
            {
                PropertyInfo expressionTypeProperty = expressionType.GetProperty(expression.Member.Name);
                expressionPropertyValue = expressionTypeProperty.GetValue(expressionValue, null);
            }

            return expressionPropertyValue;
        }

        #endregion Private Region

        #region Translation

        /// <summary>
        /// Maps comparison and logical node types to SQL operators. Any other node type, such as
        /// arithmetic, returns an empty string.
        /// </summary>
        private static string GetEqualty(Expression expression)
        {
            switch (expression.NodeType)
            {
                case ExpressionType.Equal:
                    return "=";

                case ExpressionType.AndAlso:
                    return "AND";

                case ExpressionType.OrElse:
                    return "OR";

                case ExpressionType.NotEqual:
                    return "<>";

                case ExpressionType.GreaterThanOrEqual:
                    return ">=";

                case ExpressionType.LessThanOrEqual:
                    return "<=";

                case ExpressionType.GreaterThan:
                    return ">";

                case ExpressionType.LessThan:
                    return "<";

                default:
                    return string.Empty;
            }
        }

        private static Expression GetLeftNode(Expression expression)
        {
            // Resolved at run time, so it works for any node that exposes a Left property, in
            // practice a BinaryExpression.
            return (expression as dynamic).Left;
        }

        private static Expression GetRightNode(Expression expression)
        {
            return (expression as dynamic).Right;
        }

        #endregion Translation
    }
}
