/*
 * Tracks progress as a counter against a maximum. Increase adds one atomically, SetEnd marks
 * completion and fills the counter, and GetRate turns the count into a percentage. Result carries
 * an optional payload.
 */
using System.Threading;

namespace Kingdee.BOS.Guard.Core
{
    /// <summary>
    /// 进度条，线程安全计数
    /// </summary>
    public class ProgressBar
    {
        private int _maxValue;

        private int _value;

        public object Result { get; private set; }

        public bool IsEnd { get; private set; }

        public void SetMaxValue(int maxValue)
        {
            _maxValue = maxValue;
        }

        public void SetResult(object result)
        {
            Result = result;
        }

        public void Increase()
        {
            Interlocked.Increment(ref _value);
        }

        public void SetEnd()
        {
            IsEnd = true;
            // Filling the counter to the maximum makes GetRate report 100 even if some Increase
            // calls never came.
            Interlocked.Exchange(ref _value, _maxValue);
        }

        /// <summary>
        /// 完成百分比
        /// </summary>
        public int GetRate()
        {
            // CompareExchange with equal arguments is an atomic read that leaves the value
            // unchanged.
            int value = Interlocked.CompareExchange(ref _value, 0, 0);
            if (_maxValue <= 0)
            {
                return IsEnd ? 100 : 0;
            }
            // Integer division rounds down, so 3 of 8 gives 37. Counts at or above the maximum are
            // capped at 100.
            return value >= _maxValue ? 100 : value * 100 / _maxValue;
        }
    }
}
