/*
 * Declares asynchronous tag operations returning ServiceResponse; tags are fetched all at once, by
 * id, by one name, by a list of names or from one string.
 */
using System.Threading.Tasks; 
using MobileInventory.Models;
using System.Collections.Generic;

namespace MobileInventory.Data.Interfaces
{
    public interface ITagsService
    {
		Task<ServiceResponse> GetTags(string tagNames);
		Task<ServiceResponse> GetTag(string name);
		Task<ServiceResponse> GetTags();
		Task<ServiceResponse> GetCertainTags(List<string> tags);
		Task<ServiceResponse> GetTag(int id);
		Task<ServiceResponse> DeleteTag(int id);
		Task<ServiceResponse> InsertTag(Tag tag);
		Task<ServiceResponse> UpdateTag(Tag tag);
    }
}
