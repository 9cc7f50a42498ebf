using System;
using System.Linq;

namespace Jalmenex.Base.Android
{
    public class Reflection
    {
        // Create a new object with a default constructor.
        public static Java.Lang.Object NewInstance(string className)
        {
            return NewInstance(className, new Java.Lang.Class[] { }, new Java.Lang.Object[] { });
        }

        // Create a new object with a particular constructor.
        public static Java.Lang.Object NewInstance(string className, Java.Lang.Class[] parameterClasses, Java.Lang.Object[] parameterValues)
        {
            var cls = Java.Lang.Class.ForName(className);
            // An empty class array selects the no-argument constructor; values must match the
            // classes in count and order.
            var constructor = cls.GetConstructor(parameterClasses);
            return constructor.NewInstance(parameterValues);
        }

        // Get the value of a particular enum.
        public static Java.Lang.Object GetEnumValue(string enumClassName, string enumValue)
        {
            return Java.Lang.Enum.ValueOf(Java.Lang.Class.ForName(enumClassName), enumValue);
        }

        // Set a field for an object.
        public static void SetField(Java.Lang.Object obj, string fieldName, Java.Lang.Object value)
        {
            // GetDeclaredField sees only fields declared on the object's own runtime class, not
            // inherited ones, and throws if the name is absent.
            obj.Class.GetDeclaredField(fieldName).Set(obj, value);
        }

        // Get a field for an object and cast it to a specified type.
        public static Java.Lang.Object GetField(Java.Lang.Object obj, string fieldName, Java.Lang.Class type = null)
        {
            var field = obj.Class.GetDeclaredField(fieldName);
            if (type == null)
            {
                return field.Get(obj);
            }
            else
            {
                // Cast throws if the stored value is not assignable to the given type; null passes
                // through.
                return type.Cast(field.Get(obj));
            }
        }

        // Call a method without parameters.
        public static Java.Lang.Object CallMethod(Java.Lang.Object obj, string methodName)
        {
            return CallMethod(obj, methodName, new string[] { }, new Java.Lang.Object[] { });
        }

        // Call a method
        public static Java.Lang.Object CallMethod(Java.Lang.Object obj, string methodName, string[] parameterTypes, Java.Lang.Object[] parameterValues)
        {
            // Class.ForName needs fully qualified names, so primitive parameter types cannot be
            // named here and must be wrapped types.
            Java.Lang.Class[] parameterClasses = new Java.Lang.Class[parameterTypes.Length];
            for (int i = 0; i < parameterTypes.Length; i++)
            {
                parameterClasses[i] = Java.Lang.Class.ForName(parameterTypes[i]);
            }

            // GetMethod finds only public methods, including inherited ones, unlike the
            // declared-only field lookups above.
            var method = obj.Class.GetMethod(methodName, parameterClasses);
            return method.Invoke(obj, parameterValues);
        }
    }
}
