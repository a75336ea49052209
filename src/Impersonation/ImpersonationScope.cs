/*
 * Wraps WindowsIdentity.Impersonate in a disposable scope, so that a using block ends the
 * impersonation. BeginImpersonation creates a scope and starts impersonating the given token,
 * while Dispose or RevertImpersonation undoes it. A scope holds at most one impersonation context
 * at a time.
 */
namespace Impersonation
{
    using System;
    using System.Security.Principal;

    #region windows模拟

    /// <summary>
    /// windows模拟
    /// </summary>
    internal class ImpersonationScope : IDisposable
    {

        #region

        /// 模拟上下文
        private WindowsImpersonationContext impersonationContext = null;

        /// <summary>
        /// 静态初始化
        /// </summary>
        /// <returns></returns>
        public static IDisposable BeginAnonymous()
        {
            // A zero token makes WindowsIdentity.Impersonate switch the thread back to the process
            // identity.
            return ImpersonationScope.BeginImpersonation(IntPtr.Zero);
        }

        /// <summary>
        /// 静态初始化
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public static IDisposable BeginImpersonation(nint e)
        {
            ImpersonationScope scope = ImpersonationScope.Create();
            scope.ImpersonateToken(e);
            return scope;
        }

        /// <summary>
        /// 静态初始化
        /// </summary>
        /// <returns></returns>
        public static ImpersonationScope Create()
        {
            return new ImpersonationScope();
        }


        /// <summary>
        /// 禁止使用空构食
        /// </summary>
        private ImpersonationScope()
        {
        }

        #endregion


        /// <summary>
        /// 模拟用户
        /// </summary>
        /// <param name="handle"></param>
        public void ImpersonateToken(nint e)
        {
            RevertImpersonation();//不停的添加，会出错
            // e must be a valid token handle or zero; the returned context is kept so that
            // RevertImpersonation can undo it.
            impersonationContext = WindowsIdentity.Impersonate(e);
        }

        /// <summary>
        /// 反模拟用户
        /// </summary>
        public void RevertImpersonation()
        {
            // Does nothing when no context is held, so calling it again, or disposing after a
            // revert, has no effect.
            if (impersonationContext != null)
            {
                impersonationContext.Undo();
                impersonationContext.Dispose();
                impersonationContext = null;
            }
        }

        /// <summary>
        ///  销毁接口
        /// </summary>
        public void Dispose()
        {
            RevertImpersonation();
            GC.SuppressFinalize(this);
        }
    }
    #endregion
}
