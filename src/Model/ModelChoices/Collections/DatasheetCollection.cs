/*
 * Presents the Datasheet-kind entries of a component's model choice list as DatasheetModel
 * wrappers, with a private wrapper list kept in step with the underlying IModelChoiceList. Reads
 * use the wrapper list, which is snapshotted at construction. Add, Clear and Remove change both
 * lists, so changes made directly to the underlying list later do not show up here.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ComponentLib;
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Helpers;

namespace SingleComponentEditor.Model.ModelChoices.Collections
{
	internal class DatasheetCollection : ICollection<DatasheetModel>
	{
		private readonly IModelChoiceList interfacedList;
		private readonly IList<DatasheetModel> list;

		public DatasheetCollection(IModelChoiceList interfacedList, LibraryComponent libraryComponent)
		{
			this.interfacedList = interfacedList;

			// Only choices whose required model kind is exactly "Datasheet" are wrapped; entries
			// of other kinds stay in the underlying list untouched.
			list = interfacedList.AsEnumerable()
				.Where(modelChoice => modelChoice.GetRequiredModel().GetModelKind() == "Datasheet")
				.Select(datasheet => new DatasheetModel(datasheet, libraryComponent))
				.ToList();
		}

		public IEnumerator<DatasheetModel> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public int Count => list.Count();

		public bool IsReadOnly => false;

		public void Add(DatasheetModel item)
		{
			list.Add(item);
			interfacedList.Add(item.ModelChoice);
		}

		public void Clear()
		{
            // Walks backwards so that deleting index i does not shift the indices still to be
            // visited.
            for (var i = interfacedList.Count() - 1; i >= 0; i--)
			{
				var modelChoice = interfacedList.Get(i);
				if (modelChoice.GetRequiredModel().GetModelKind() == "Datasheet")
				{
					interfacedList.Delete(i);
				}
			}

			list.Clear();
		}

		public bool Contains(DatasheetModel item)
		{
			return list.Contains(item);
		}

		public void CopyTo(DatasheetModel[] array, int arrayIndex)
		{
			list.CopyTo(array, arrayIndex);
		}

		public bool Remove(DatasheetModel item)
		{
			var removed = list.Remove(item);
            	var index = -1;
            	// The underlying entry is matched by reference to the wrapper's ModelChoice, and
            	// only the first match is deleted; the return value reflects only the wrapper
            	// list.
            	for (var i = 0; i < interfacedList.Count(); i++)
            { 
                 if (ReferenceEquals(interfacedList.Get(i), item.ModelChoice))
                {
                     index = i;
                    break;
                }
            }
            if (index != -1)
            {
                interfacedList.Delete(index);
            }
			return removed;
		}
	}
}
