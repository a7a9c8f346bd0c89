/*
 * Holds a list of projects together with a count value.
 */
using System.Collections.Generic;

namespace Garlelio.Shared.Model
{
    public class ProjectsResponse
    {
        public List<Project> list { get; set; }
        public int count { get; set; }
    }
}
