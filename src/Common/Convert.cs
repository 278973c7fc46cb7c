/*
 * Casts any object to T as an extension, giving default(T) for null or when the cast throws, after
 * printing the exception.
 */
using System;

namespace calvaVan.Common
{
    public static class Convert
    {
        public static T ToObject<T>(this object obj)
        {
            if (obj == null) return default(T);
            try
            {
                var corresponding = (T)obj;
                return corresponding;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return default(T);
            }
        }
    }
}
