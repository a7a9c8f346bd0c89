/*
 * Identifies a suspended workspace by either its id or its name, depending on DataFieldType, and
 * checks whether a given workspace matches.
 */
using Garlelio.Shared.Enums;

namespace Garlelio.Shared.Model
{
    public class WorkspaceSuspendedData
    {
        public WorkspaceSuspendedData(string data, WorkspaceSuspendedField dataFieldType)
        {
            Data = data;
            DataFieldType = dataFieldType;
        }

        public string Data { get; }

        public WorkspaceSuspendedField DataFieldType { get; }

        public bool IsEqualToWorkspace(Workspace workspace)
        {
            // A null workspace never matches.
            if (workspace == null)
            {
                return false;
            }

            // WORKSPACE_ID compares ids; every other field type falls through to an ordinal,
            // case-sensitive comparison of names.
            if (DataFieldType == WorkspaceSuspendedField.WORKSPACE_ID)
            {
                return workspace.id == Data;
            }

            return workspace.name == Data;
        }
    }
}
