// Stand-in for UnityEngine.ResourceManagement.AsyncOperations: handles (yieldable in coroutines) onto stand-in
// operations that finish over frames (Addressables downloads) or are done at once (Localization's initialization).
using System;
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
    }

    internal class StandInOperation
    {
        public AsyncOperationStatus status;
        public Exception exception;
        public object result;
        public long totalBytes, downloadedBytes;
        public bool released;
        public bool IsDone => status != AsyncOperationStatus.None;

        public float PercentComplete => IsDone ? 1f : totalBytes > 0 ? (float)downloadedBytes / totalBytes : 0f;

        public void Succeed(object value) { result = value; status = AsyncOperationStatus.Succeeded; }
        public void Fail(Exception e) { exception = e; status = AsyncOperationStatus.Failed; }

        public StandInOperation Check()
        {
            if (released) throw new Exception("Attempting to use an invalid operation handle");
            return this;
        }
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly StandInOperation op;
        internal AsyncOperationHandle(StandInOperation op) { this.op = op; }

        public bool IsValid() => op != null && !op.released;
        public bool IsDone => !IsValid() || op.IsDone;
        public AsyncOperationStatus Status => op.Check().status;
        public Exception OperationException => op.Check().exception;
        public float PercentComplete => op.Check().PercentComplete;
        public DownloadStatus GetDownloadStatus() => IsValid() ? new DownloadStatus { TotalBytes = op.totalBytes, DownloadedBytes = op.downloadedBytes } : default;

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly StandInOperation op;
        internal AsyncOperationHandle(StandInOperation op) { this.op = op; }

        /// <summary>
        /// The operation is done before it is returned, while Unity's operations, such as
        /// Localization's initialization, may finish frames later.
        /// </summary>
        internal static AsyncOperationHandle<TObject> Done(TObject value)
        {
            var op = new StandInOperation();
            op.Succeed(value);
            return new AsyncOperationHandle<TObject>(op);
        }

        public bool IsValid() => op != null && !op.released;
        public bool IsDone => !IsValid() || op.IsDone;

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}
