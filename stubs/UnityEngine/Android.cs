// Stand-in for the Unity engine: the Android Java bridge, dispatching to C# classes registered with UnityEngine.Host.Java.
using System;
using System.Reflection;
using UnityEngine.Host;

namespace UnityEngine
{
    public struct jvalue
    {
        public IntPtr l;
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly Type type;
        internal readonly object instance;

        public AndroidJavaObject(string className, params object[] args)
        {
            type = Java.Find(className);
            instance = Java.Construct(type, Java.Unwrap(args));
        }

        internal AndroidJavaObject(Type type, object instance)
        {
            this.type = type;
            this.instance = instance;
        }

        public void Call(string methodName, params object[] args)
        {
            Java.Invoke(type, instance, methodName, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Java.Convert<ReturnType>(Java.Invoke(type, instance, methodName, args));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Java.Invoke(type, null, methodName, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return Java.Convert<ReturnType>(Java.Invoke(type, null, methodName, args));
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return Java.Convert<FieldType>(Java.GetStatic(type, fieldName));
        }

        public IntPtr GetRawObject()
        {
            return Java.Handle(instance);
        }

        public IntPtr GetRawClass()
        {
            return Java.Handle(type);
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Dispose releases the Java object's
        /// reference.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(Java.Find(className), null)
        {
        }
    }

    public sealed class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
        {
            return Java.Handle(new Java.MethodRef((Type)Java.FromHandle(javaClass), methodName, signature));
        }

        public static jvalue[] CreateJNIArgArray(object[] args)
        {
            jvalue[] result = new jvalue[args.Length];
            object[] plain = Java.Unwrap(args);
            for (int i = 0; i < args.Length; i++)
            {
                result[i].l = Java.Handle(plain[i]);
            }
            return result;
        }
    }

    public sealed class AndroidJNI
    {
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            Java.MethodRef method = (Java.MethodRef)Java.FromHandle(methodID);
            object target = Java.FromHandle(obj);
            object[] plain = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                plain[i] = Java.FromHandle(args[i].l);
            }
            return Java.Handle(Java.Invoke(method.type, target, method.name, plain));
        }
    }
}
