// Stand-in for the host SDK's component library document model (ComponentLib): the component set of a
// .CmpLib document, its groups, component definitions, parameters, models, part choice data and template.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ComponentLib
{
    /// <summary>
    /// Every list here is the same generic wrapper over a List&lt;T&gt;. In it, Get gives null or
    /// default for an index out of range, while Delete passes the index straight to RemoveAt. Each
    /// helper casts the interface to its own concrete list class before reading, so it works only
    /// on lists built by these classes. The Find helpers compare names, IDs and GUIDs without
    /// regard to case. A model link is never found when its revision GUID is null or empty, so
    /// FindOrCreate then adds a new link on each call.
    /// </summary>
    public interface IAbstractObjectList
    {
        int Count();
        int GetCount();
        void Delete(int index);
    }

    public class ObjectListObject<T> : IAbstractObjectList
    {
        internal readonly List<T> Items = new List<T>();

        public int Count() => Items.Count;

        public int GetCount() => Items.Count;

        public void Delete(int index) => Items.RemoveAt(index);

        public void Add(T item) => Items.Add(item);

        public T Get(int index) => index >= 0 && index < Items.Count ? Items[index] : default;
    }

    public interface IParameterList : IAbstractObjectList { void Add(IParameter item); IParameter Get(int index); }
    public interface IRequiredParameterList : IAbstractObjectList { void Add(IRequiredParameter item); }
    public interface IRequiredModelList : IAbstractObjectList { void Add(IRequiredModel item); }
    public interface IModelLinkList : IAbstractObjectList { void Add(IModelLink item); }
    public interface IModelChoiceList : IAbstractObjectList { void Add(IModelChoice item); IModelChoice Get(int index); }
    public interface IRequiredPartChoiceList : IAbstractObjectList { void Add(IRequiredPartChoice item); }
    public interface IPartChoiceDataList : IAbstractObjectList { void Add(IPartChoiceData item); }
    public interface ISubPartChoiceDataList : IAbstractObjectList { }
    public interface IComponentDefinitionList : IAbstractObjectList { void Add(IComponentDefinition item); }
    public interface IGroupList : IAbstractObjectList { void Add(IGroup item); }
    public interface IComponentTemplateParameterList : IAbstractObjectList { }
    public interface IComponentTemplateModelLinkList : IAbstractObjectList { }

    public class ParameterListObject : ObjectListObject<IParameter>, IParameterList { }
    public class RequiredParameterListObject : ObjectListObject<IRequiredParameter>, IRequiredParameterList { }
    public class RequiredModelListObject : ObjectListObject<IRequiredModel>, IRequiredModelList { }
    public class ModelLinkListObject : ObjectListObject<IModelLink>, IModelLinkList { }
    public class ModelChoiceListObject : ObjectListObject<IModelChoice>, IModelChoiceList { }
    public class RequiredPartChoiceListObject : ObjectListObject<IRequiredPartChoice>, IRequiredPartChoiceList { }
    public class PartChoiceDataListObject : ObjectListObject<IPartChoiceData>, IPartChoiceDataList { }
    public class SubPartChoiceDataListObject : ObjectListObject<IPartChoiceData>, ISubPartChoiceDataList { }
    public class ComponentDefinitionListObject : ObjectListObject<IComponentDefinition>, IComponentDefinitionList { }
    public class GroupListObject : ObjectListObject<IGroup>, IGroupList { }
    public class ComponentTemplateParameterListObject : ObjectListObject<IComponentTemplateParameter>, IComponentTemplateParameterList { }
    public class ComponentTemplateModelLinkListObject : ObjectListObject<IComponentTemplateModelLink>, IComponentTemplateModelLinkList { }

    public static class IAbstractObjectListHelper
    {
        public static int Count(IAbstractObjectList list) => list.Count();
    }

    public static class IParameterListHelper
    {
        public static IParameter Get(IParameterList list, int index) => ((ParameterListObject)list).Get(index);
    }

    public static class IRequiredParameterListHelper
    {
        public static IRequiredParameter Get(IRequiredParameterList list, int index) => ((RequiredParameterListObject)list).Get(index);

        public static IRequiredParameter Find(IRequiredParameterList list, string name) =>
            ((RequiredParameterListObject)list).Items.FirstOrDefault(p => string.Equals(p.GetParameterName(), name, StringComparison.OrdinalIgnoreCase));
    }

    public static class IRequiredModelListHelper
    {
        public static IRequiredModel Get(IRequiredModelList list, int index) => ((RequiredModelListObject)list).Get(index);

        public static IRequiredModel Find(IRequiredModelList list, string id) =>
            ((RequiredModelListObject)list).Items.FirstOrDefault(m => string.Equals(m.GetID(), id, StringComparison.OrdinalIgnoreCase));
    }

    public static class IModelLinkListHelper
    {
        public static IModelLink Get(IModelLinkList list, int index) => ((ModelLinkListObject)list).Get(index);

        public static IModelLink Find(IModelLinkList list, string vaultGuid, string revisionGuid) =>
            ((ModelLinkListObject)list).Items.FirstOrDefault(l => !string.IsNullOrEmpty(revisionGuid)
                && string.Equals(l.GetVaultGUID(), vaultGuid, StringComparison.OrdinalIgnoreCase)
                && string.Equals(l.GetRevisionGUID(), revisionGuid, StringComparison.OrdinalIgnoreCase));

        public static IModelLink FindOrCreate(IModelLinkList list, string vaultGuid, string revisionGuid)
        {
            var link = Find(list, vaultGuid, revisionGuid);
            if (link == null)
            {
                link = new ModelLinkObject();
                link.SetVaultGUID(vaultGuid);
                link.SetRevisionGUID(revisionGuid);
                list.Add(link);
            }

            return link;
        }
    }

    public static class IRequiredPartChoiceListHelper
    {
        public static IRequiredPartChoice Get(IRequiredPartChoiceList list, int index) => ((RequiredPartChoiceListObject)list).Get(index);
    }

    public static class IPartChoiceDataListHelper
    {
        public static IPartChoiceData Get(IPartChoiceDataList list, int index) => ((PartChoiceDataListObject)list).Get(index);
    }

    public static class ISubPartChoiceDataListHelper
    {
        public static IPartChoiceData Get(ISubPartChoiceDataList list, int index) => ((SubPartChoiceDataListObject)list).Get(index);
    }

    public static class IComponentDefinitionListHelper
    {
        public static IComponentDefinition Get(IComponentDefinitionList list, int index) => ((ComponentDefinitionListObject)list).Get(index);
    }

    public static class IGroupListHelper
    {
        public static IGroup Get(IGroupList list, int index) => ((GroupListObject)list).Get(index);
    }

    public static class IComponentTemplateParameterListHelper
    {
        public static IComponentTemplateParameter Get(IComponentTemplateParameterList list, int index) => ((ComponentTemplateParameterListObject)list).Get(index);
    }

    public static class IComponentTemplateModelLinkListHelper
    {
        public static IComponentTemplateModelLink Get(IComponentTemplateModelLinkList list, int index) => ((ComponentTemplateModelLinkListObject)list).Get(index);
    }
}
