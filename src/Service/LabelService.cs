/*
 * Reads a project's labels from the local database, ordered by their Order value, and logs any
 * database error before rethrowing it to the caller. Each query opens its own context and disposes
 * it when done.
 */
using log4net;
using FenleBex.Repository;
using FenleBex.Util;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace FenleBex.Service
{
    public class LabelService: ILabelService
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each query replaces this and disposes it when its using block ends, so no open context
        /// is kept between calls.
        /// </summary>
        private LocalDBContext context;

        public LabelService()
        {
        }

        public List<Label> GetLabelsFromProjectId(string projectId)
        {
            List<Label> searchResult = new List<Label>();

            try
            {
                using (this.context = new LocalDBContext())
                {
                    // Filters through each label's Project, so a project id with no labels gives
                    // an empty list.
                    List<Label> result = context.Labels.Where(lb=> lb.Project.ProjectId == projectId).OrderBy(lb=> lb.Order).ToList();
                    if (result == null)
                        return searchResult;

                    searchResult = result;
                }
            }
            catch (DbEntityValidationException ex)
            {
                // Validation errors are logged in the form Utilities builds for them, then
                // rethrown.
                log.Error(Utilities.PrintDbEntityValidation(ex));
                throw ex;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                throw ex;
            }

            return searchResult;
        }

        public async Task<List<Label>> UpdateLabelsFromProjectIdAsync(List<Label> labels, String ProjectId)
        {
            throw new Exception("");
        }
    }
}
