/*
 * Turns loosely typed values, such as Hashtables, ArrayLists, strings and numbers, into a
 * requested .NET type by reflection. The object overload of ToClass picks a conversion by the
 * target type. Collections are cast, simple types go through System.Convert, enums are parsed by
 * name or number, arrays go through ToArray, nullable types use their underlying type, and generic
 * lists and dictionaries go through ToGeneric. Anything else goes to the Hashtable overload, which
 * creates an instance and fills matching public fields and properties. These methods call each
 * other recursively, so nested structures convert element by element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace MeltaZa.Utils
{
    public class Converter
    {
        /// <summary>
        /// The keyword and framework-name pairs, such as bool and Boolean, are the same Type
        /// objects.
        /// </summary>
        static Type objectType = typeof(object);
        static Type boolType = typeof(bool);
        static Type charType = typeof(char);
        static Type stringType = typeof(string);
        static Type intType = typeof(int);
        static Type longType = typeof(long);
        static Type shortType = typeof(short);
        static Type floatType = typeof(float);
        static Type doubleType = typeof(double);
        static Type decimalType = typeof(decimal);
        static Type Int16Type = typeof(Int16);
        static Type Int32Type = typeof(Int32);
        static Type Int64Type = typeof(Int64);
        static Type ObjectType = typeof(Object);
        static Type CharType = typeof(Char);
        static Type StringType = typeof(String);
        static Type BooleanType = typeof(Boolean);
        static Type DoubleType = typeof(Double);
        static Type DateTimeType = typeof(DateTime);
        static Type HashtableType = typeof(Hashtable); 
        static Type ArrayListType = typeof(ArrayList); 
        static Type IListType = typeof(IList);
        static Type IDictionaryType = typeof(IDictionary);
        static Type ArrayType = typeof(Array);

        /// <summary>
        /// 转化
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="cls"></param>
        /// <returns></returns>
        public static object ToClass(object obj, Type cls)
        {
            if (obj == null) return null;
            // An empty string gives null even when the target is string.
            if (obj.ToString() == "") return null;

            if (cls == IDictionaryType)
            {
                // The four collection targets are casts of the same object, not copies; a
                // mismatched source throws InvalidCastException.
                return (IDictionary)obj;
            }
            if (cls == HashtableType)
            {
                return (Hashtable)obj;
            }
            if (cls == IListType)
            {
                return (IList)obj;
            }
            if (cls == ArrayListType)
            {
                return (ArrayList)obj;
            }

            if (cls == BooleanType || cls == boolType)
            {
                return Convert.ToBoolean(obj);
            }

            if (cls == DoubleType || cls == doubleType)
            {
                return Convert.ToDouble(obj);
            }

            if (cls == floatType)
            {
                return Convert.ToSingle(obj);
            }

            if (cls == decimalType)
            {
                return Convert.ToDecimal(obj);
            }

            if (cls.IsEnum)
            {
                // A string is parsed by member name, and any other value is treated as the numeric
                // value of the enum.
                return obj is string ? Enum.Parse(cls, (string)obj) : Enum.ToObject(cls, obj);
            }

            if (cls == Int16Type || cls == shortType)
            {
                return Convert.ToInt16(obj);
            }

            if (cls == Int32Type || cls == intType)
            {
                return Convert.ToInt32(obj);
            }

            if (cls == Int64Type || cls == longType)
            {
                return Convert.ToInt64(obj);
            }

            if (cls == CharType || cls == charType)
            {
                return Convert.ToChar(obj);
            }

            if (cls == StringType)
            {
                return obj.ToString();
            }

            if (cls == DateTimeType)
            {
                return Convert.ToDateTime(obj);
            }

            if (cls == ObjectType || cls == objectType)
            {
                return obj;
            }

            if (cls.IsArray)
            {
                // An array target requires an ArrayList source.
                return ToArray((ArrayList)obj, cls);
            }

            Type underlyingType = Nullable.GetUnderlyingType(cls);
            if (underlyingType != null)
            {
                // For example, int? converts as int, and the result is the boxed int.
                return ToClass(obj, underlyingType);
            }

            if (cls.IsGenericType)
            {
                // This covers targets such as List<int> or Dictionary<string, int>.
                return ToGeneric(obj, cls);
            }

            // Every remaining target must come from a Hashtable, or the cast throws.
            return ToClass((Hashtable)obj, cls);
        }

        public static Array ToArray(ArrayList list, Type arrayType)
        {
            // Invoking the array type's constructor with the list count creates an array of that
            // length, whose items are then converted to the element type.
            Array array = (Array)arrayType.InvokeMember("Set", BindingFlags.CreateInstance, null, null, new object[] { list.Count });
            Type itemType = arrayType.GetElementType();
            for (int i = 0, count = list.Count; i < count; i++)
            {
                object item = ToClass(list[i], itemType);
                array.SetValue(item, i);
            }
            return array;
        }

        public static Object ToGeneric(Object o, Type cls)
        {
            // The generic type needs a public parameterless constructor.
            Object ret = Activator.CreateInstance(cls);
            Type[] types = cls.GetGenericArguments();

            if (ret is IDictionary)
            {
                IDictionary dic = (IDictionary)ret;
                IDictionary src = (IDictionary)o;

                foreach (DictionaryEntry e in src)
                {
                    // Keys convert to the first type argument and values to the second. If two
                    // keys convert to the same value, Add throws.
                    dic.Add(ToClass(e.Key, types[0]), ToClass(e.Value, types[1]));
                }

                ret = dic;
            }
            else if (ret is IList)
            {
                IList list = (IList)ret;
                IList src = (IList)o;

                foreach (Object i in src)
                {
                    list.Add(ToClass(i, types[0]));
                }

                ret = list;
            }

            // A generic type that is neither a dictionary nor a list comes back as a new, empty
            // instance.
            return ret;
        }
        /// <summary>
        /// 类型转化
        /// </summary>
        /// <param name="o"></param>
        /// <param name="cls"></param>
        /// <returns></returns>
        public static Object ToClass(Hashtable o, Type cls)
        {
            if (o == null) return null;

            Object ret = Activator.CreateInstance(cls);
            // Converted values are kept by member name. A property with the same name as a field
            // reuses the value converted to the field's type.
            Hashtable fieldValues = new Hashtable();

            FieldInfo[] fis = cls.GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (FieldInfo fi in fis)
            {
                // Members without a matching key keep their default values; key matching is
                // case-sensitive.
                if (!o.Contains(fi.Name))
                {
                    continue;
                }

                try
                {
                    object fvalue = fieldValues[fi.Name];
                    if (!fieldValues.Contains(fi.Name))
                    {
                        fvalue = Converter.ToClass(o[fi.Name], fi.FieldType);
                        fieldValues[fi.Name] = fvalue;
                    }
                    fi.SetValue(ret, fvalue);
                }
                catch (Exception)
                {
                }
            }
            
            PropertyInfo[] pis = cls.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo pi in pis)
            {
                if (!o.Contains(pi.Name))
                {
                    continue;
                }
                try
                {
                    object ptvalue = fieldValues[pi.Name];
                    if (!fieldValues.Contains(pi.Name))
                    {
                        ptvalue = Converter.ToClass(o[pi.Name], pi.PropertyType);
                        fieldValues[pi.Name] = ptvalue;
                    }
                    // A property without a public setter throws here and is left unset.
                    pi.SetValue(ret, ptvalue, null);
                }
                catch (Exception)
                {
                }
            }

            return ret;
        }

        
    }
}
