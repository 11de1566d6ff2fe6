// Stand-in for the FDT common component's operation machinery: operations run their body
// synchronously or on a thread of their own, End/GetResult return the result or rethrow, and the
// controller keeps groups for WaitAll and CancelAll.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

namespace Fdt.Dtm.CommonComponent.Contract.DtmOperations
{
    public enum DtmOperationExecutionType { Default, Asynchronous, Async, Synchronous, Sync, Blocking, Domain, LongRunning, Common }

    public enum DtmOperationThreadType { Any, GuiThread }

    public interface IDtmOperationController
    {
        void Start(DtmOperation operation);
        void Start(DtmOperation operation, DtmOperationExecutionType executionType);
        void Start(DtmOperation operation, DtmOperationExecutionType executionType, DtmOperationThreadType threadType);
        void Start(string group, DtmOperation operation);
        void Start(string group, DtmOperation operation, DtmOperationExecutionType executionType);
        void Start(string group, DtmOperation operation, DtmOperationExecutionType executionType, DtmOperationThreadType threadType);
        void WaitAll(Func<string, bool> groupFilter);
        void WaitAll(string group);
        void CancelAll(string group);
    }
}

namespace Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations
{
    using Fdt.Dtm.CommonComponent.Contract.DtmOperations;

    public class DtmOperationContext
    {
        internal DtmOperationContext(DtmOperation operation) { Operation = operation; }

        public DtmOperation Operation { get; }
    }

    public class DtmOperationCancellationToken
    {
        private volatile bool _cancelled;

        public bool IsCancellationRequested => _cancelled;

        public void ThrowIfCancellationRequested()
        {
            if (_cancelled) throw new FdtOperationCancelledException("The operation was cancelled.");
        }

        internal void Cancel() => _cancelled = true;
    }

    public class DtmOperation : IAsyncResult, IDisposable
    {
        private readonly Action<DtmOperationContext, DtmOperationCancellationToken> _body;
        private readonly AsyncCallback _callback;
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private readonly List<Action<DtmOperation, DtmOperationContext>> _continuations = new List<Action<DtmOperation, DtmOperationContext>>();
        private readonly object _sync = new object();
        private Exception _exception;

        public DtmOperation(string name, Action<DtmOperationContext> body, AsyncCallback callback = null, object asyncState = null)
            : this(name, asyncState, callback)
        {
            _body = (context, token) => body(context);
        }

        public DtmOperation(string name, Action<DtmOperationContext, DtmOperationCancellationToken> body, AsyncCallback callback = null, object asyncState = null)
            : this(name, asyncState, callback)
        {
            _body = body;
        }

        private protected DtmOperation(string name, object asyncState, AsyncCallback callback)
        {
            Name = name;
            AsyncState = asyncState;
            _callback = callback;
            Context = new DtmOperationContext(this);
            CancellationToken = new DtmOperationCancellationToken();
        }

        public string Name { get; }

        public object AsyncState { get; }

        public bool IsCompleted { get; private set; }

        public WaitHandle AsyncWaitHandle => _done;

        /// <summary>
        /// Always false in this stub, even when the controller runs a Synchronous, Sync or Blocking
        /// operation to completion on the caller's thread before Start returns; under the .NET
        /// IAsyncResult convention this property is true when the work finished during the Begin
        /// call.
        /// </summary>
        public bool CompletedSynchronously => false;

        internal string Group { get; set; }

        internal event Action<DtmOperation> Finished;

        private protected DtmOperationContext Context { get; }

        private protected DtmOperationCancellationToken CancellationToken { get; }

        internal void Run()
        {
            try
            {
                Execute();
            }
            catch (Exception ex)
            {
                Complete(ex);
            }
        }

        /// <summary>
        /// An ordinary operation is complete when its body returns.
        /// </summary>
        private protected virtual void Execute()
        {
            _body(Context, CancellationToken);
            Complete(null);
        }

        private protected void Complete(Exception exception)
        {
            List<Action<DtmOperation, DtmOperationContext>> continuations;
            lock (_sync)
            {
                if (IsCompleted) return;
                _exception = exception;
                IsCompleted = true;
                continuations = _continuations.ToList();
            }
            _done.Set();
            Finished?.Invoke(this);
            _callback?.Invoke(this);
            foreach (var continuation in continuations)
            {
                continuation(this, Context);
            }
        }

        public void Cancel()
        {
            if (IsCompleted) throw new FdtCancelFailedException("The operation '" + Name + "' has already finished.");
            CancellationToken.Cancel();
        }

        public static void Cancel(IAsyncResult asyncResult) => ((DtmOperation)asyncResult).Cancel();

        public void Wait()
        {
            _done.WaitOne();
            if (_exception != null) ExceptionDispatchInfo.Capture(_exception).Throw();
        }

        public static void End(IAsyncResult asyncResult) => ((DtmOperation)asyncResult).Wait();

        public DtmOperation ContinueWith(Action<DtmOperation, DtmOperationContext> continuation)
        {
            lock (_sync)
            {
                if (!IsCompleted)
                {
                    _continuations.Add(continuation);
                    return this;
                }
            }
            continuation(this, Context);
            return this;
        }

        public void Dispose()
        {
        }
    }

    public class DtmOperation<T> : DtmOperation
    {
        private readonly Func<DtmOperationContext, DtmOperationCancellationToken, T> _body;
        private T _result;

        public DtmOperation(string name, Func<DtmOperationContext, T> body, AsyncCallback callback = null, object asyncState = null)
            : base(name, asyncState, callback)
        {
            _body = (context, token) => body(context);
        }

        public DtmOperation(string name, Func<DtmOperationContext, DtmOperationCancellationToken, T> body, AsyncCallback callback = null, object asyncState = null)
            : base(name, asyncState, callback)
        {
            _body = body;
        }

        private protected DtmOperation(string name, object asyncState, AsyncCallback callback)
            : base(name, asyncState, callback)
        {
        }

        private protected override void Execute() => CompleteWith(_body(Context, CancellationToken));

        private protected void CompleteWith(T result)
        {
            _result = result;
            Complete(null);
        }

        public T GetResult()
        {
            Wait();
            return _result;
        }

        public static new T End(IAsyncResult asyncResult) => ((DtmOperation<T>)asyncResult).GetResult();
    }

    /// <summary>
    /// Completes only when SetCompleted is called, not when its body returns.
    /// </summary>
    public class ManualDtmOperation : DtmOperation
    {
        private readonly Action<ManualDtmOperation> _body;

        public ManualDtmOperation(string name, Action<ManualDtmOperation> body, AsyncCallback callback = null, object asyncState = null)
            : base(name, asyncState, callback)
        {
            _body = body;
        }

        private protected override void Execute() => _body(this);

        public void SetCompleted() => Complete(null);
    }

    /// <summary>
    /// Completes only through SetResult, SetCancelled or SetException.
    /// </summary>
    public class ManualDtmOperation<T> : DtmOperation<T>
    {
        private readonly Action<ManualDtmOperation<T>, DtmOperationCancellationToken> _body;

        public ManualDtmOperation(string name, Action<ManualDtmOperation<T>, DtmOperationCancellationToken> body, AsyncCallback callback = null, object asyncState = null)
            : base(name, asyncState, callback)
        {
            _body = body;
        }

        private protected override void Execute() => _body(this, CancellationToken);

        public void SetResult(T result) => CompleteWith(result);

        public void SetCancelled(string message) => Complete(new FdtOperationCancelledException(message));

        public void SetException(Exception exception) => Complete(exception);
    }

    /// <summary>
    /// Runs operations for one DTM or UI function: the synchronous kinds on the caller's thread,
    /// all others on a thread of their own.
    /// </summary>
    public class DtmOperationController : IDtmOperationController
    {
        private readonly List<DtmOperation> _running = new List<DtmOperation>();

        [ThreadStatic]
        private static Stack<DtmOperation> _executing;

        public void Start(DtmOperation operation) => Start(null, operation, DtmOperationExecutionType.Default, DtmOperationThreadType.Any);

        public void Start(DtmOperation operation, DtmOperationExecutionType executionType) => Start(null, operation, executionType, DtmOperationThreadType.Any);

        public void Start(DtmOperation operation, DtmOperationExecutionType executionType, DtmOperationThreadType threadType) => Start(null, operation, executionType, threadType);

        public void Start(string group, DtmOperation operation) => Start(group, operation, DtmOperationExecutionType.Default, DtmOperationThreadType.Any);

        public void Start(string group, DtmOperation operation, DtmOperationExecutionType executionType) => Start(group, operation, executionType, DtmOperationThreadType.Any);

        public void Start(string group, DtmOperation operation, DtmOperationExecutionType executionType, DtmOperationThreadType threadType)
        {
            operation.Group = group;
            lock (_running)
            {
                _running.Add(operation);
            }
            operation.Finished += finished =>
            {
                lock (_running)
                {
                    _running.Remove(finished);
                }
            };

            switch (executionType)
            {
                case DtmOperationExecutionType.Synchronous:
                case DtmOperationExecutionType.Sync:
                case DtmOperationExecutionType.Blocking:
                    Execute(operation);
                    break;
                default:
                    new Thread(() => Execute(operation)) { IsBackground = true, Name = operation.Name }.Start();
                    break;
            }
        }

        private static void Execute(DtmOperation operation)
        {
            _executing ??= new Stack<DtmOperation>();
            _executing.Push(operation);
            try
            {
                operation.Run();
            }
            finally
            {
                _executing.Pop();
            }
        }

        /// <summary>
        /// Waits for the running operations whose group passes the filter, except those this
        /// thread is executing (a wait from inside an operation does not wait for itself).
        /// </summary>
        public void WaitAll(Func<string, bool> groupFilter)
        {
            List<DtmOperation> operations;
            lock (_running)
            {
                operations = _running.Where(operation => groupFilter(operation.Group) && (_executing == null || !_executing.Contains(operation))).ToList();
            }
            foreach (var operation in operations)
            {
                operation.AsyncWaitHandle.WaitOne();
            }
        }

        public void WaitAll(string group) => WaitAll(name => name == group);

        public void CancelAll(string group)
        {
            List<DtmOperation> operations;
            lock (_running)
            {
                operations = _running.Where(operation => operation.Group == group).ToList();
            }
            foreach (var operation in operations)
            {
                try
                {
                    operation.Cancel();
                }
                catch (FdtCancelFailedException)
                {
                }
            }
        }
    }
}
