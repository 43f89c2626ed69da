/*
 * Orders two field values for sorting, returning a negative number, zero or a positive number.
 * Empty values are settled first. After that, the type of the first value picks the comparison:
 * booleans, text, dates, or numbers converted to double.
 */
namespace MeltaZa.Utils
{
    using System;
	
	public class Comparer
	{
		
		private static Type boolType = typeof(bool);
		private static Type BooleanType = typeof(bool);
		private static Type charType = typeof(char);
		private static Type stringType = typeof(string);
		private static Type CharType = typeof(char);
		private static Type StringType = typeof(string);
		private static Type intType = typeof(int);
		private static Type longType = typeof(long);
		private static Type shortType = typeof(short);
		private static Type floatType = typeof(float);
		private static Type doubleType = typeof(double);
		
		private static Type Int16Type = typeof(System.Int16);
		private static Type Int32Type = typeof(System.Int32);
		private static Type Int64Type = typeof(System.Int64);
		private static Type DoubleType = typeof(System.Double);
		private static Type decimalType = typeof(decimal);
		private static Type DecimalType = typeof(System.Decimal);

		private static Type DateTimeType = typeof(DateTime);

		public static int CompareTo(object obj1, object obj2)
		{
			// Emptiness is decided by StringUtil.IsNullOrEmpty. An empty value sorts before any
			// non-empty one, and two empty values are equal.
			bool firstEmpty = StringUtil.IsNullOrEmpty(obj1);
			bool secondEmpty = StringUtil.IsNullOrEmpty(obj2);

			if (firstEmpty && secondEmpty)
				return 0;

			if ((!firstEmpty) && (secondEmpty))
				return 1;

			if (firstEmpty && !secondEmpty)
				return -1;

			// Only obj1's type is checked. obj2 is converted by Convert to that kind, which throws
			// if it cannot be read as such.
			Type type = obj1.GetType();

			if (type == boolType || type == BooleanType)
			{
                // False sorts before true. Equal booleans fall through every later branch and
                // reach the final return 0.
                if (!(bool)obj1 && (bool)obj2)
				return -1;
                if ((bool)obj1 && !(bool)obj2)
				return 1;
			}

			if (type ==  charType || type == CharType || type == stringType || type == StringType)
			{
				// Chars and strings compare as text with String.CompareTo, which follows the
				// current culture.
				return obj1.ToString().CompareTo(obj2.ToString());
			}
			else if (type == DateTimeType)
			{
				DateTime dt1 = Convert.ToDateTime(obj1);
				DateTime dt2 = Convert.ToDateTime(obj2);

				return dt1.CompareTo(dt2);
			}
			else if  (type ==  intType || type == longType || type == shortType || type ==floatType  ||
				type == stringType || type == StringType || type ==  doubleType 
				|| type == Int16Type || type == Int32Type || type == Int64Type || type == DoubleType
				|| type == decimalType || type == doubleType || type == DecimalType)
			{
				// Every listed numeric type compares as a double, so an int 2 and a decimal 2.0
				// are equal.
				double d1 = Convert.ToDouble(obj1);
				double d2 = Convert.ToDouble(obj2);

				return d1.CompareTo(d2);
			}

			// Any other type, such as a hashtable or an enum, compares as equal.
			return 0;
		}
	}
}
