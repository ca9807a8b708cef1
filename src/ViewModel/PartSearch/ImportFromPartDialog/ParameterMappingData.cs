/*
 * Pairs a parameter item with the template parameter it maps to and calls the owner back whenever
 * that mapping is set.
 */
using Altium.Controls.Wpf;
using System;

namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog
{
	public class ParameterMappingData : NotifyPropertyChangedBase
	{
		private readonly Action handleTemplateParameterSet;

		private string templateParameter;

		public string TemplateParameter
		{
			get
			{
				return templateParameter;
			}
			set
			{
				// The "-None-" entry is stored as null; the callback runs on every set, including
				// unchanged values.
				string val = (string.Equals(value, "-None-") ? null : value);
				Set(ref templateParameter, val, "TemplateParameter");
				handleTemplateParameterSet();
			}
		}

		public ParameterItemViewModel ParameterItem { get; set; }

		public ParameterMappingData(ParameterItemViewModel parameterItem, Action handleTemplateParameterSet)
		{
			this.handleTemplateParameterSet = handleTemplateParameterSet;
			ParameterItem = parameterItem;
			// This runs the callback once during construction, so the callback must already be
			// usable.
			TemplateParameter = null;
		}
	}
}
