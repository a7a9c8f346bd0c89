/*
 * Wraps a list of workspaces under a content property.
 */
using System.Collections.Generic;

namespace Garlelio.Shared.Model
{
    public class CakeWorkspaceList
    {
        public List<CakeWorkspace> content { get; set; }
    }
}
