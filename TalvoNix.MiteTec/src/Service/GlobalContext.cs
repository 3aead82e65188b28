/*
 * Builds a GlobalResponse from a job and an EntityFlags value. Contacts and actual resources come
 * from the job filtered by the flags. Cost categories, field document types and resource types
 * come from the flags alone.
 */
using TalvoNix.DataProvider;
using TalvoNix.JobServices;

namespace TalvoNix.MiteTec.Service
{
    public class GlobalContext : ContextBase
    {
        public GlobalResponse CreateResponse(Job libraryJob, EntityFlags entities)
        {
            return new GlobalResponse
            {
                Contacts = libraryJob.CreateContacts(entities),
                CostCategories = entities.CreateCostCategories(),
                FieldDataDocumentTypes = entities.CreateFieldDocumentTypes(),
                ResourceTypes = entities.CreateResourceTypes(),
                ActualResources = libraryJob.CreateActualResources(entities),
            };     
        }
    }
}
