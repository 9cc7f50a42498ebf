// Stand-in for Mono.Android's Java.Lang, Java.Lang.Reflect and Java.Interop (Android is the host and is
// not on this machine): the Java base object, exceptions, Runtime/Process (commands are recorded, not run),
// JavaSystem.Exit (recorded, handed to the host) and a reflection API that finds only the stand-in classes,
// constructors, methods and fields marked with the Java name they answer to (hidden APIs reached by reflection).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return Java.Interop.JavaObjectExtensions.JavaCast<TResult>(instance);
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}

namespace Java.Interop
{
    public static class JavaObjectExtensions
    {
        /// <summary>A plain cast: objects here are already of their .NET type; null stays null.</summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            if (instance == null)
            {
                return null;
            }

            if (instance is TResult result)
            {
                return result;
            }

            throw new InvalidCastException($"{instance.GetType().FullName} is not a {typeof(TResult).FullName}");
        }
    }
}

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        public Object()
        {
        }

        protected Object(IntPtr handle, JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }

        public Class Class => new Class(GetType());

        public static implicit operator Object(int value) => new BoxedValue(value);

        public static explicit operator int(Object value) => Convert.ToInt32(((BoxedValue)value).Value);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>A .NET value held as a Java object (what the implicit conversions give).</summary>
    internal sealed class BoxedValue : Object
    {
        internal BoxedValue(object value)
        {
            Value = value;
        }

        internal object Value { get; }

        public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);

        public override bool Equals(object obj) => obj is BoxedValue other && Equals(Value, other.Value);

        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }

    public sealed class Boolean : Object
    {
        public static readonly Boolean True = new Boolean(true);
        public static readonly Boolean False = new Boolean(false);

        public Boolean(bool value)
        {
            Value = value;
        }

        internal bool Value { get; }

        public bool BooleanValue() => Value;

        public static implicit operator bool(Boolean value) => value.Value;

        public override string ToString() => Value ? "true" : "false";
    }

    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception cause) : base(message, cause)
        {
        }

        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }

        public Exception(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    public class ReflectiveOperationException : Exception
    {
        public ReflectiveOperationException(string message) : base(message)
        {
        }
    }

    public class ClassNotFoundException : ReflectiveOperationException
    {
        public ClassNotFoundException(string message) : base(message)
        {
        }
    }

    public class NoSuchMethodException : ReflectiveOperationException
    {
        public NoSuchMethodException(string message) : base(message)
        {
        }
    }

    public class NoSuchFieldException : ReflectiveOperationException
    {
        public NoSuchFieldException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A Java class. There is no Java runtime on this host: ForName finds only a stand-in class marked
    /// [Register("java.name")]; GetConstructor a public constructor of exactly the given parameter classes;
    /// GetMethod a public method and GetField/GetDeclaredField a field or property marked [Register("javaName")].
    /// Anything else throws as Java does for a missing class or member.
    /// </summary>
    public sealed class Class : Object
    {
        private readonly Type type;

        internal Class(Type type)
        {
            this.type = type;
        }

        public string Name => type?.FullName;

        public static Class ForName(string className)
        {
            var type = typeof(Class).Assembly.GetTypes().FirstOrDefault(t => JavaName(t) == className);
            return type == null ? throw new ClassNotFoundException(className) : new Class(type);
        }

        public Reflect.Constructor GetConstructor(params Class[] parameterTypes)
        {
            var constructor = type?.GetConstructor(parameterTypes.Select(c => c.type).ToArray());
            return constructor == null ? throw new NoSuchMethodException($"{Name}.<init>") : new Reflect.Constructor(constructor);
        }

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            foreach (var method in type?.GetMethods() ?? Array.Empty<System.Reflection.MethodInfo>())
            {
                if (method.GetParameters().Length == parameterTypes.Length && JavaName(method) == name)
                {
                    return new Reflect.Method(method);
                }
            }

            throw new NoSuchMethodException($"{Name}.{name}");
        }

        public Reflect.Field GetField(string name) => GetDeclaredField(name);

        public Reflect.Field GetDeclaredField(string name)
        {
            var member = type?.GetMembers().FirstOrDefault(m => (m is System.Reflection.FieldInfo || m is System.Reflection.PropertyInfo) && JavaName(m) == name);
            return member == null ? throw new NoSuchFieldException($"{Name}.{name}") : new Reflect.Field(member);
        }

        public Object Cast(Object obj)
        {
            if (obj != null && type != null && !type.IsInstanceOfType(obj))
            {
                throw new InvalidCastException($"{obj.GetType().FullName} is not a {Name}");
            }

            return obj;
        }

        internal IEnumerable<object> StaticValues() =>
            type?.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Select(f => f.GetValue(null)) ?? Enumerable.Empty<object>();

        private static string JavaName(System.Reflection.MemberInfo member) =>
            (Attribute.GetCustomAttribute(member, typeof(RegisterAttribute)) as RegisterAttribute)?.Name;

        public override string ToString() => "class " + Name;
    }

    /// <summary>A Java enum: ValueOf gives the public static constant of that name on a stand-in enum class.</summary>
    public abstract class Enum : Object
    {
        private readonly string name;

        protected Enum(string name)
        {
            this.name = name;
        }

        public static Enum ValueOf(Class enumType, string name)
        {
            return enumType.StaticValues().OfType<Enum>().FirstOrDefault(e => e.name == name)
                ?? throw new IllegalArgumentException($"No enum constant {enumType?.Name}.{name}");
        }

        public override string ToString() => name;
    }

    [Register("java.lang.Integer")]
    public sealed class Integer : Object
    {
        /// <summary>The class of the primitive int.</summary>
        [Register("TYPE")]
        public static readonly Class Type = new Class(typeof(int));
    }

    /// <summary>
    /// The Java runtime. Exec records each command line in <see cref="ExecutedCommands"/> (a test or the host
    /// reads it) and does not run it: the commands are the panel's (ip, svc power ...), not this host's.
    /// </summary>
    public sealed class Runtime : Object
    {
        private static readonly Runtime runtime = new Runtime();
        private static readonly List<string[]> executed = new List<string[]>();

        public static IReadOnlyList<string[]> ExecutedCommands
        {
            get
            {
                lock (executed)
                {
                    return executed.ToArray();
                }
            }
        }

        public static Runtime GetRuntime() => runtime;

        public Process Exec(string[] cmdarray)
        {
            lock (executed)
            {
                executed.Add((string[])cmdarray.Clone());
            }

            return new Process(0);
        }
    }

    public class Process : Object
    {
        private readonly int exitCode;

        internal Process(int exitCode)
        {
            this.exitCode = exitCode;
        }

        public int WaitFor() => exitCode;

        public int ExitValue() => exitCode;
    }

    /// <summary>
    /// java.lang.System. Exit records the status and calls the host's <see cref="ExitHandler"/> if one is set
    /// (the host decides how its process ends).
    /// </summary>
    public static class JavaSystem
    {
        public static int? ExitStatus { get; private set; }

        public static Action<int> ExitHandler { get; set; }

        public static void Exit(int status)
        {
            ExitStatus = status;
            ExitHandler?.Invoke(status);
        }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Constructor : Java.Lang.Object
    {
        private readonly System.Reflection.ConstructorInfo constructor;

        internal Constructor(System.Reflection.ConstructorInfo constructor)
        {
            this.constructor = constructor;
        }

        public Java.Lang.Object NewInstance(params Java.Lang.Object[] initargs) =>
            (Java.Lang.Object)constructor.Invoke(initargs.Select(a => a is Java.Lang.BoxedValue boxed ? boxed.Value : a).ToArray());
    }

    public sealed class Method : Java.Lang.Object
    {
        private readonly System.Reflection.MethodInfo method;

        internal Method(System.Reflection.MethodInfo method)
        {
            this.method = method;
        }

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args) => (Java.Lang.Object)method.Invoke(obj, args);
    }

    /// <summary>A stand-in's field or property; obj is null for a static one.</summary>
    public sealed class Field : Java.Lang.Object
    {
        private readonly System.Reflection.MemberInfo member;

        internal Field(System.Reflection.MemberInfo member)
        {
            this.member = member;
        }

        public Java.Lang.Object Get(Java.Lang.Object obj) =>
            (Java.Lang.Object)(member is System.Reflection.FieldInfo field ? field.GetValue(obj) : ((System.Reflection.PropertyInfo)member).GetValue(obj));

        public void Set(Java.Lang.Object obj, Java.Lang.Object value)
        {
            if (member is System.Reflection.FieldInfo field)
            {
                field.SetValue(obj, value);
            }
            else
            {
                ((System.Reflection.PropertyInfo)member).SetValue(obj, value);
            }
        }
    }
}
