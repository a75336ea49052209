namespace MyServices
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    internal sealed partial class MyHost
    {
        internal sealed partial class MyForms
        {
            /// <summary>
            /// Reuses a live instance and makes a new one when there is none or it was disposed. A
            /// form whose construction asks for its own default instance is refused, since that
            /// would recurse without end.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining), DebuggerHidden]
            private T Create__Instance__<T>(T instance) where T : Form, new()
            {
                if (instance != null && !instance.IsDisposed)
                {
                    return instance;
                }
                if (formBeingCreated == null)
                {
                    formBeingCreated = new Hashtable();
                }
                else if (formBeingCreated.ContainsKey(typeof(T)))
                {
                    throw new InvalidOperationException("窗体在创建过程中再次请求了自身的默认实例。");
                }
                formBeingCreated.Add(typeof(T), null);
                try
                {
                    return new T();
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    throw new InvalidOperationException(ex.InnerException.Message, ex.InnerException);
                }
                finally
                {
                    formBeingCreated.Remove(typeof(T));
                }
            }
        }
    }
}
