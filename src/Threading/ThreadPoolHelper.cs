using System.Threading;
#if !SILVERLIGHT
using System.Windows.Forms;
#endif

namespace Quarolia.Threading
{
    ///<summary>
    ///  功能描述:线程开发辅助类，用于处理线程池方法获取方法运行前的状态（通过间接途径获取某些上下文方法）
    ///</summary>
    public sealed class ThreadPoolHelper
    {
        /// <summary>
        /// 当前线程是否在主线程中运行，该方法用于通用线程管理UI线程操作显示
        /// </summary>
        internal static bool IsRunningInMessageLoop
        {
            get
            {
                return SynchronizationContext.Current is WindowsFormsSynchronizationContext;
            }
        }
    }
}
