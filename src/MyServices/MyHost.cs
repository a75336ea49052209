/*
 * Supplies lazily created, per-thread instances of the computer, application, user, forms and
 * web-service objects. Each static property asks its ThreadLocalHolder, which creates an instance
 * on a thread's first access and returns that same one on later calls from the thread. MyForms
 * keeps one field per form. GetX stores whatever Create__Instance__ returns for that field. SetX
 * accepts only the current form or null, and null disposes and clears it. AppStartup reaches its
 * main form through Forms.GetForm1.
 */
namespace MyServices
{
    using App;
    using ComputerServices;
    using IISManager;
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.ApplicationServices;
    using Microsoft.VisualBasic.CompilerServices;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [StandardModule, HideModuleName, GeneratedCode("MyTemplate", "8.0.0.0")]
    internal sealed partial class MyHost
    {
        /// <summary>
        /// Each holder's slot is a static of ThreadLocalHolder&lt;T&gt;, so it is per thread and
        /// shared by any holder with the same T.
        /// </summary>
        private static readonly ThreadLocalHolder<MyComputer> computerHolder;
        private static readonly ThreadLocalHolder<AppStartup> applicationHolder;
        private static readonly ThreadLocalHolder<User> userHolder;
        private static ThreadLocalHolder<MyForms> formsHolder;
        private static readonly ThreadLocalHolder<MyWebServices> webServicesHolder;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static MyHost()
        {
            computerHolder = new ThreadLocalHolder<MyComputer>();
            applicationHolder = new ThreadLocalHolder<AppStartup>();
            userHolder = new ThreadLocalHolder<User>();
            formsHolder = new ThreadLocalHolder<MyForms>();
            webServicesHolder = new ThreadLocalHolder<MyWebServices>();
        }

        /// <summary>
        /// Each of these getters may run a constructor, since the calling thread's first access
        /// creates the object.
        /// </summary>
        [HelpKeyword("My.Computer")]
        internal static MyComputer Computer
        {
            [MethodImpl(MethodImplOptions.NoInlining), DebuggerHidden]
            get
            {
                return computerHolder.GetInstance();
            }
        }

        /// <summary>
        /// Main reads this on its own thread, so the AppStartup it runs belongs to that thread;
        /// reading it from another thread creates a separate AppStartup.
        /// </summary>
        [HelpKeyword("My.Application")]
        internal static AppStartup Application
        {
            [MethodImpl(MethodImplOptions.NoInlining), DebuggerHidden]
            get
            {
                return applicationHolder.GetInstance();
            }
        }

        [HelpKeyword("My.User")]
        internal static User User
        {
            [MethodImpl(MethodImplOptions.NoInlining), DebuggerHidden]
            get
            {
                return userHolder.GetInstance();
            }
        }

        [HelpKeyword("My.Forms")]
        internal static MyForms Forms
        {
            [MethodImpl(MethodImplOptions.NoInlining), DebuggerHidden]
            get
            {
                return formsHolder.GetInstance();
            }
        }

        [HelpKeyword("My.WebServices")]
        internal static MyWebServices WebServices
        {
            [MethodImpl(MethodImplOptions.NoInlining), DebuggerHidden]
            get
            {
                return webServicesHolder.GetInstance();
            }
        }

        [MyGroupCollection("System.Windows.Forms.Form", "Create__Instance__", "Dispose__Instance__", "My.MyProject.Forms"), EditorBrowsable(EditorBrowsableState.Never)]
        internal sealed partial class MyForms
        {
            /// <summary>
            /// One field per form, holding what the matching GetX last stored or null after SetX
            /// disposed it.
            /// </summary>
            public Dialog DialogInstance;
            public Form1 Form1Instance;
            public Register RegisterInstance;
            [ThreadStatic]
            private static Hashtable formBeingCreated;

            /// <summary>
            /// Disposes the form, then clears the caller's field through ref, so the field no
            /// longer refers to a disposed form. SetX only calls this when the field is non-null.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            [DebuggerHidden]
            private void Dispose__Instance__<T>(ref T instance) where T: Form
            {
                instance.Dispose();
                instance = default(T);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            [DebuggerHidden, EditorBrowsable(EditorBrowsableState.Never)]
            public MyForms()
            {
            }

            /// <summary>
            /// Equals, GetHashCode and ToString only forward to object, so equality is reference
            /// identity.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining), EditorBrowsable(EditorBrowsableState.Never)]
            public override bool Equals(object o)
            {
                return base.Equals(RuntimeHelpers.GetObjectValue(o));
            }

            [EditorBrowsable(EditorBrowsableState.Never), MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            [EditorBrowsable(EditorBrowsableState.Never), MethodImpl(MethodImplOptions.NoInlining)]
            internal Type GetFormsType()
            {
                return typeof(MyForms);
            }

            [EditorBrowsable(EditorBrowsableState.Never), MethodImpl(MethodImplOptions.NoInlining)]
            public override string ToString()
            {
                return base.ToString();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            [SpecialName]
            public Dialog GetDialog()
            {
                // Passes the current field to Create__Instance__ and keeps the result, so the
                // field matches what this call returns.
                this.DialogInstance = this.Create__Instance__<Dialog>(this.DialogInstance);
                return this.DialogInstance;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            [SpecialName]
            public Form1 GetForm1()
            {
                this.Form1Instance = this.Create__Instance__<Form1>(this.Form1Instance);
                return this.Form1Instance;
            }

            [SpecialName, MethodImpl(MethodImplOptions.NoInlining)]
            public Register GetRegister()
            {
                this.RegisterInstance = this.Create__Instance__<Register>(this.RegisterInstance);
                return this.RegisterInstance;
            }

            [SpecialName, MethodImpl(MethodImplOptions.NoInlining)]
            public void SetDialog(Dialog value)
            {
                // Rules: the same instance, or null when the field is already null, changes
                // nothing. Null disposes and clears the current form. Any other form throws
                // ArgumentException, so a form can be reset but not replaced.
                if (!ReferenceEquals(value, this.DialogInstance))
                {
                    if (value != null)
                    {
                        throw new ArgumentException("属性值不能是 Me。");
                    }
                    this.Dispose__Instance__<Dialog>(ref this.DialogInstance);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining), SpecialName]
            public void SetForm1(Form1 value)
            {
                // Same rule as SetDialog, applied to Form1Instance.
                if (!ReferenceEquals(value, this.Form1Instance))
                {
                    if (value != null)
                    {
                        throw new ArgumentException("属性值不能是 Me。");
                    }
                    this.Dispose__Instance__<Form1>(ref this.Form1Instance);
                }
            }

            [SpecialName, MethodImpl(MethodImplOptions.NoInlining)]
            public void SetRegister(Register value)
            {
                // Same rule as SetDialog, applied to RegisterInstance.
                if (!ReferenceEquals(value, this.RegisterInstance))
                {
                    if (value != null)
                    {
                        throw new ArgumentException("属性值不能是 Me。");
                    }
                    this.Dispose__Instance__<Register>(ref this.RegisterInstance);
                }
            }
        }

        [ComVisible(false), EditorBrowsable(EditorBrowsableState.Never)]
        internal sealed class ThreadLocalHolder<T> where T: new()
        {
            [ThreadStatic]
            private static T instance;

            [MethodImpl(MethodImplOptions.NoInlining), DebuggerHidden, SpecialName]
            internal T GetInstance()
            {
                // On each thread the ThreadStatic field starts as default(T), so every thread
                // builds its own instance; no lock is needed because only that thread sees the
                // slot.
                if (instance == null)
                {
                    instance = Activator.CreateInstance<T>();
                }
                return instance;
            }

            [MethodImpl(MethodImplOptions.NoInlining), DebuggerHidden, EditorBrowsable(EditorBrowsableState.Never)]
            public ThreadLocalHolder()
            {
            }
        }

        /// <summary>
        /// Holds no web-service fields; its helpers create an instance when given null and clear a
        /// reference without disposing it.
        /// </summary>
        [MyGroupCollection("System.Web.Services.Protocols.SoapHttpClientProtocol", "Create__Instance__", "Dispose__Instance__", ""), EditorBrowsable(EditorBrowsableState.Never)]
        internal sealed class MyWebServices
        {
            [DebuggerHidden, MethodImpl(MethodImplOptions.NoInlining), EditorBrowsable(EditorBrowsableState.Never)]
            public override bool Equals(object o)
            {
                return base.Equals(RuntimeHelpers.GetObjectValue(o));
            }

            [MethodImpl(MethodImplOptions.NoInlining), DebuggerHidden, EditorBrowsable(EditorBrowsableState.Never)]
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            [DebuggerHidden, EditorBrowsable(EditorBrowsableState.Never), MethodImpl(MethodImplOptions.NoInlining)]
            internal Type GetWebServicesType()
            {
                return typeof(MyWebServices);
            }

            [DebuggerHidden, EditorBrowsable(EditorBrowsableState.Never), MethodImpl(MethodImplOptions.NoInlining)]
            public override string ToString()
            {
                return base.ToString();
            }

            [DebuggerHidden, MethodImpl(MethodImplOptions.NoInlining)]
            private static T Create__Instance__<T>(T instance) where T: new()
            {
                // Example: a null field yields a new T, and a set field yields itself unchanged.
                if (instance == null)
                {
                    return Activator.CreateInstance<T>();
                }
                return instance;
            }

            [MethodImpl(MethodImplOptions.NoInlining), DebuggerHidden]
            private void Dispose__Instance__<T>(ref T instance)
            {
                // Unlike the MyForms version, this only clears the reference and does not call
                // Dispose.
                instance = default(T);
            }

            [MethodImpl(MethodImplOptions.NoInlining), DebuggerHidden, EditorBrowsable(EditorBrowsableState.Never)]
            public MyWebServices()
            {
            }
        }
    }
}
