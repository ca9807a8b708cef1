/*
 * Try-style lookups of a lifecycle definition, keyed either by content type GUID or by the
 * definition's own GUID.
 */
using DXP;

namespace SingleComponentEditor.Infrastructure.Interfaces;

public interface ILifeCycleDefinitionManager
{
    bool TryGetDefinitionByContentType(string contentTypeGuid, out IULB_LifeCycleDefinition lifeCycleDefinition);
    bool TryGetDefinitionByGuid(string definitionGuid, out IULB_LifeCycleDefinition lifeCycleDefinition);
}
