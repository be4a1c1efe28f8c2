/*
 * Contract for a project's labels: a synchronous read by project id and an asynchronous update
 * that returns a label list.
 */
using FenleBex.Repository;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FenleBex.Service
{
    public interface ILabelService
    {
        List<Label> GetLabelsFromProjectId(string projectId);
        Task<List<Label>> UpdateLabelsFromProjectIdAsync(List<Label> labels, String ProjectId);
    }
}
