/*
 * Contract for locally stored projects: find one by ProjectId, list all, remove one.
 */
using FenleBex.Repository;
using System.Collections.Generic;

namespace FenleBex.Service
{
    public interface IProjectService
    {
        Project GetProjectByProjectId(string projectId);
        List<Project> GetLocalProjects();
        void RemoveLocalProject(string projectId);
    }
}
