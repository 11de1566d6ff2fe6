// Stand-in for the FDT framework's core types (lists, progress, references, exceptions).
// Written from the callers in this repository; only what they use.
using System;
using System.Collections.Generic;

namespace Fdt
{
    public class FdtList<T> : List<T>
    {
        public FdtList() { }

        public FdtList(params T[] items) : base(items) { }
    }

    public delegate void ProgressCallback(ProgressInfo progressInfo, object asyncState);

    public delegate void ProgressCallback<T>(ProgressInfo<T> progressInfo, object asyncState);

    public class ProgressInfo
    {
        public ProgressInfo(int percent) { Percent = percent; }

        public int Percent { get; }

        public string Message { get; set; }
    }

    public class ProgressInfo<T>
    {
        public ProgressInfo(int percent) { Percent = percent; }

        public ProgressInfo(int percent, T intermediateResult) : this(percent) { IntermediateResult = intermediateResult; }

        public int Percent { get; }

        public T IntermediateResult { get; }
    }

    public class IdReference
    {
        public IdReference(object id) { Id = id; }

        public object Id { get; }
    }

    public class BusCategory
    {
        public enum CategoryType { Communication, DeviceCommunication }

        public BusCategory(Guid protocolId, CategoryType communicationType)
        {
            ProtocolId = protocolId;
            CommunicationType = communicationType;
        }

        public Guid ProtocolId { get; }

        public CategoryType CommunicationType { get; }
    }

    public class FdtException : Exception
    {
        public FdtException() { }

        public FdtException(string message) : base(message) { }
    }

    public class FdtOperationFailedException : FdtException
    {
        public FdtOperationFailedException() { }
        public FdtOperationFailedException(string message) : base(message) { }
    }

    public class FdtOperationCancelledException : FdtException
    {
        public FdtOperationCancelledException(string message) : base(message) { }
    }

    public class FdtCancelFailedException : FdtException
    {
        public FdtCancelFailedException(string message) : base(message) { }
    }

    public class FdtConnectionAbortedException : FdtException
    {
        public FdtConnectionAbortedException(string message) : base(message) { }
    }

    public class FdtInvalidReferenceException : FdtException
    {
        public FdtInvalidReferenceException(string message) : base(message) { }
    }

    public class FdtInvalidDataObjectException : FdtException
    {
        public FdtInvalidDataObjectException(string message) : base(message) { }
    }

    public class FdtInvalidValueException : FdtException
    {
        public FdtInvalidValueException(string message) : base(message) { }
    }

    public class FdtConfigurationErrorException : FdtException
    {
        public FdtConfigurationErrorException() { }
    }

    public class FdtInvalidStateException : FdtException
    {
        public FdtInvalidStateException() { }
        public FdtInvalidStateException(string message) : base(message) { }
    }
}
