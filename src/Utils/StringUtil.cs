/*
 * String helpers. IsNullOrEmpty counts null and any value whose ToString is empty as empty; ToInt
 * parses leniently.
 */
using System;

namespace MeltaZa.Utils
{
	public class StringUtil
	{

		public static bool IsNullOrEmpty(object obj){
			return obj == null || obj.ToString() =="";
		}

		public static int ToInt(string s){
			// "2.6" gives 3 through double. When that fails, leading digits are used instead, so
			// "12kg" gives 12, and text without leading digits throws.
			try{
				double d = Convert.ToDouble(s);
				return Convert.ToInt32(d);
			}catch(Exception){

				string tmp = "";
				for (int i = 0; i < s.Length; i++)
				{
					if (Char.IsNumber(s, i))
					{
						tmp += s[i];
					}
					else break;
				}
				return Convert.ToInt32(tmp);
			}
		}
	}
}
