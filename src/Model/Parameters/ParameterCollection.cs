/*
 * Presents a component's parameters as an editable collection while keeping three lists in step:
 * the ParameterModel list that callers enumerate, the component set's required parameters, and the
 * native parameter list. On construction, each required parameter is matched by name to an
 * existing component parameter, or gets a new one holding its default value; if the component does
 * not exist yet, no models are built. Add and Remove change all three lists together, and Clear
 * removes only entries that are not predefined. Unique new names come from the required-parameter
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ComponentLib;

using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Wrappers;

namespace SingleComponentEditor.Model.Parameters;

internal class ParameterCollection : ICollection<ParameterModel>
{
    private readonly IParameterList interfacedList;
    private readonly IList<ParameterModel> list;

    private readonly RequiredParameterList requiredParameters;

    public ParameterCollection(IParameterList interfacedList, LibraryComponent libraryComponent)
    {
        this.interfacedList = interfacedList;

        // Required parameters are read first because they decide which models exist; the nulls
        // that GetOrCreateParameterFromRequired returns when the component is not created are
        // filtered out.
        requiredParameters = new RequiredParameterList(IComponentSetHelper.RequiredParameters(libraryComponent.CmpSet));
        list = [.. requiredParameters
            .Select(requiredParameter => GetOrCreateParameterFromRequired(requiredParameter, libraryComponent))
            .Where(parameter => parameter is not null)
            .Select(parameter => new ParameterModel(parameter, libraryComponent))
            ];
    }

    public IEnumerator<ParameterModel> GetEnumerator() => list.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();



    public int Count => list.Count();

    public bool IsReadOnly => false;

    public void Add(ParameterModel item)
    {
        list.Add(item);
        // Both the item's required parameter and its parameter are handed on to the other lists,
        // so an added item must carry both.
        requiredParameters.Add(item.RequiredParameter!);
        interfacedList.Add(item.Parameter!);
    }

    public void Clear()
    {
        // Walks backwards because Remove shrinks the list: with three items where 0 and 2 are not
        // predefined, index 2 goes, 1 stays, then 0 goes, and no index is skipped.
        for (int index = list.Count() - 1; index >= 0; index--)
        {
            var item = list[index];
            if (item.IsPredefined is false)
            {
                Remove(item);
            }
        }
    }

    public bool Contains(ParameterModel item) => list.Contains(item);

    public void CopyTo(ParameterModel[] array, int arrayIndex)
    {
        for (int i = 0; i < Count; i++)
        {
            array.SetValue(list[i], i + arrayIndex);
        }
    }

    public bool Remove(ParameterModel item)
    {
        // IndexOf below searches the native list by the item's parameter, so removing the model
        // first does not hide its native position.
        var isRemoved = list.Remove(item);

        // Get required parameter, to lookup names support.
        var paramRequired = item.RequiredParameter;
        var index = IndexOf(item);
        if (index != -1)
        {
            interfacedList.Delete(index);
        }
        if (paramRequired is not null)
        {
            requiredParameters.Remove(paramRequired);
        }
        // Reports only whether the model list held the item.
        return isRemoved;
    }

    private int IndexOf(ParameterModel item)
    {
        var result = -1;
        for (int i = 0; i < IAbstractObjectListHelper.Count(interfacedList); i++)
        {
            // Compares references, so only the same parameter object counts as a match, and the
            // first match wins.
            if (IParameterListHelper.Get(interfacedList, i) == item.Parameter)
            {
                result = i;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Gets unique parameter name based on the current collection of Parameters
    /// </summary>
    /// <returns>Unique parameter name</returns>
    public string GetUniqueName() => requiredParameters.GetUniqueName();

    private IParameter? GetOrCreateParameterFromRequired(
        IRequiredParameter requiredParameter,
        LibraryComponent libraryComponent)
    {
        IParameter? result = null;
        // Item is not created yet, no need to search.
        if (libraryComponent.Component is not null)
        {
            var parameterName = requiredParameter.GetParameterName();
            // Names match ignoring case, and the first matching owned parameter is reused.
            for (int i = 0; i < IAbstractObjectListHelper.Count(IAbstractItemHelper.Parameters(libraryComponent.Component)); i++)
            {
                var parameter = IParameterListHelper.Get(IAbstractItemHelper.Parameters(libraryComponent.Component), i);
                if (string.Equals(parameterName, parameter.GetName(), StringComparison.OrdinalIgnoreCase))
                {
                    result = parameter;
                    break;
                }
            }
            // There are no owned parameters that would match a required one, create it and add it to the collection.
            if (result is null)
            {
                // A new parameter is built from the required definition, attached to the
                // component, then given the definition's default value.
                result = libraryComponent.NewParameter(requiredParameter);
                IAbstractItemHelper.Parameters(libraryComponent.Component).Add(result);

                var defaultValueString = requiredParameter.GetDefaultValue();
                result.SetValue(defaultValueString);
            }
        }
        return result;
    }


}
