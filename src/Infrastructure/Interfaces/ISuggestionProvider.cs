/*
 * Gives part suggestions for a filter text, either directly or as a task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SingleComponentEditor.Infrastructure.Interfaces;

public interface ISuggestionProvider
{
    IEnumerable<IPartModel> GetSuggestions(string filter);
    Task<IEnumerable<IPartModel>> GetSuggestionsAsync(string filter);
}
