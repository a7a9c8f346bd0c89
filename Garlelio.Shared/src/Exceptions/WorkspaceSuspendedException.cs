/*
 * An exception for a suspended workspace that keeps the suspension details next to the inner
 * exception under a fixed message, so handlers can read why.
 */
using Garlelio.Shared.Model;
using System;

namespace Garlelio.Shared.Exceptions;

public class WorkspaceSuspendedException : Exception
{
    public WorkspaceSuspendedException(WorkspaceSuspendedData suspendedData, Exception innerException)
        : base("Workspace has been suspended", innerException)
    {
        SuspendedData = suspendedData;
    }

    public WorkspaceSuspendedData SuspendedData { get; }
}
