using System;
using System.Diagnostics;

namespace Quarolia.Threading.Performance
{
    ///<summary>
    ///  功能描述:代码性能计时器
    ///</summary>
    public static class CodeTimer
    {
        public delegate void TimedOp();

        /// <summary>
        /// Runs op iteration times and prints the name, the count and the elapsed time.
        /// </summary>
        public static void Time(string name, int iteration, TimedOp op)
        {
            Stopwatch watch = Stopwatch.StartNew();
            for (int i = 0; i < iteration; i++)
            {
                op();
            }
            watch.Stop();
            Console.WriteLine("{0}\titeration: {1:#,0}\telapsed: {2:#,0} ms", name, iteration, watch.ElapsedMilliseconds);
        }
    }
}
