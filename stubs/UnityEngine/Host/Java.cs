// Stand-in for the Unity engine: host side of the Java bridge (Java-side stand-ins registered by Java class name).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Host
{
    public static class Java
    {
        private static readonly Dictionary<string, Type> classes = new Dictionary<string, Type>
        {
            { "java.lang.String", typeof(string) },
            { "java.util.HashMap", typeof(JavaHashMap) },
            { "com.unity3d.player.UnityPlayer", typeof(UnityPlayer) }
        };

        private static readonly Dictionary<long, object> handles = new Dictionary<long, object>();
        private static readonly ConditionalWeakTable<object, object> handleOf = new ConditionalWeakTable<object, object>();
        private static long nextHandle;

        // Calls on the Java class javaClassName go to the public members of type (static methods for AndroidJavaClass, instance methods for AndroidJavaObject).
        public static void Register(string javaClassName, Type type)
        {
            lock (classes)
            {
                classes[javaClassName] = type;
            }
        }

        internal static Type Find(string javaClassName)
        {
            lock (classes)
            {
                Type t;
                if (classes.TryGetValue(javaClassName, out t))
                {
                    return t;
                }
            }
            throw new AndroidJavaException("java.lang.ClassNotFoundException: " + javaClassName);
        }

        internal sealed class MethodRef
        {
            internal readonly Type type;
            internal readonly string name;
            internal readonly string signature;

            internal MethodRef(Type type, string name, string signature)
            {
                this.type = type;
                this.name = name;
                this.signature = signature;
            }
        }

        internal static IntPtr Handle(object o)
        {
            if (o == null)
            {
                return IntPtr.Zero;
            }
            lock (handles)
            {
                object h;
                if (!o.GetType().IsValueType && handleOf.TryGetValue(o, out h))
                {
                    return new IntPtr((long)h);
                }
                long id = ++nextHandle;
                handles[id] = o;
                if (!o.GetType().IsValueType)
                {
                    handleOf.Add(o, id);
                }
                return new IntPtr(id);
            }
        }

        internal static object FromHandle(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            lock (handles)
            {
                object o;
                if (!handles.TryGetValue(handle.ToInt64(), out o))
                {
                    throw new AndroidJavaException("invalid JNI reference " + handle);
                }
                return o;
            }
        }

        internal static object[] Unwrap(object[] args)
        {
            if (args == null)
            {
                return new object[0];
            }
            object[] plain = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                AndroidJavaObject j = args[i] as AndroidJavaObject;
                plain[i] = j != null ? j.instance : args[i];
            }
            return plain;
        }

        internal static object Construct(Type type, object[] args)
        {
            if (type == typeof(string))
            {
                // Only the empty and the one-string forms of java.lang.String's constructor work
                // here. Java's String constructors that take char or byte arrays end in an
                // InvalidCastException from this cast.
                return args.Length == 0 ? string.Empty : (string)args[0];
            }
            return Activator.CreateInstance(type, args);
        }

        internal static T Convert<T>(object result)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return result == null ? default(T) : (T)(object)new AndroidJavaObject(result.GetType(), result);
            }
            if (result == null || result is T)
            {
                return (T)result;
            }
            return (T)System.Convert.ChangeType(result, typeof(T));
        }

        internal static object Invoke(Type type, object target, string methodName, object[] args)
        {
            object[] plain = Unwrap(args);
            Type on = type ?? target.GetType();
            BindingFlags flags = BindingFlags.Public | BindingFlags.Static | (target == null ? 0 : BindingFlags.Instance);
            foreach (MethodInfo m in on.GetMethods(flags))
            {
                object[] converted;
                if (m.Name == methodName && Fits(m.GetParameters(), plain, out converted))
                {
                    try
                    {
                        return m.Invoke(m.IsStatic ? null : target, converted);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + on.FullName + "." + methodName + " with " + plain.Length + " arguments");
        }

        private static bool Fits(ParameterInfo[] ps, object[] args, out object[] converted)
        {
            converted = null;
            if (ps.Length != args.Length)
            {
                return false;
            }
            object[] result = new object[args.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type p = ps[i].ParameterType;
                object a = args[i];
                if (a == null ? p.IsValueType : !p.IsInstanceOfType(a))
                {
                    if (a == null || !p.IsPrimitive || !(a is IConvertible) || a is string)
                    {
                        return false;
                    }
                    a = System.Convert.ChangeType(a, p);
                }
                result[i] = a;
            }
            converted = result;
            return true;
        }

        internal static object GetStatic(Type type, string name)
        {
            return GetField(type, null, name);
        }

        internal static object GetField(Type type, object target, string name)
        {
            BindingFlags flags = BindingFlags.Public | BindingFlags.Static | (target == null ? 0 : BindingFlags.Instance);
            FieldInfo f = type.GetField(name, flags);
            if (f != null)
            {
                return f.GetValue(target);
            }
            PropertyInfo p = type.GetProperty(name, flags);
            if (p != null)
            {
                return p.GetValue(target, null);
            }
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + type.FullName + "." + name);
        }
    }

    // java.util.HashMap as the Java-side stand-ins receive it.
    public sealed class JavaHashMap : Dictionary<object, object>
    {
        public object put(object key, object value)
        {
            object old;
            TryGetValue(key, out old);
            this[key] = value;
            return old;
        }

        public object get(object key)
        {
            object v;
            return TryGetValue(key, out v) ? v : null;
        }
    }

    // com.unity3d.player.UnityPlayer: the player's Java class; currentActivity is the one activity of the app.
    public static class UnityPlayer
    {
        public static readonly object currentActivity = new Activity();

        /// <summary>
        /// This Activity has no members of its own, so any Java method called on currentActivity
        /// through Invoke ends in NoSuchMethodError. On Android the real Activity answers such
        /// calls.
        /// </summary>
        public sealed class Activity
        {
        }

        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            Player.SendMessage(gameObjectName, methodName, message);
        }
    }
}

namespace UnityEngine
{
    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }
    }
}
