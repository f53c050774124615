/*
 * IFlow exposes a step-by-step operation as an enumerable of ints, together with its outcome. Each
 * subclass builds its iterator from Start in its constructor, and the body runs only as that
 * iterator is advanced.
 */
using System.Collections;
using System.Collections.Generic;

namespace MainFlow
{
    public interface IFlow : IEnumerable<int>
    {
        bool Result { get; }
        string ErrorLog { get; }
        string ErrorMessage { get; }
    }
    public abstract class FlowBase : IFlow
    {
        protected string mErrorLog;
        protected string mErrorMessage;
        protected IEnumerator<int> mProcess;

        public bool Result
        {
            get;
            protected set;
        }
        public string ErrorLog
        {
            get{ return mErrorLog;}
        }
        public string ErrorMessage
        {
            get{ return mErrorMessage;}
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            yield return 0;
        }
        public IEnumerator<int> GetEnumerator()
        {
            // Returns the one stored iterator, so enumerating a flow a second time does not run
            // Start again.
            return mProcess;
        }

        protected abstract IEnumerator<int> Start();
    }
}
