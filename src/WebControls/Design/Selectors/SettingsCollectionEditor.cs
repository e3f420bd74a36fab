/*
 * SettingCollections is declared in the global namespace. The Selectors namespace holds a plain
 * changed-event delegate.
 */
using System;

public enum SettingCollections
{
	Master,
	Detail
}

namespace Telerik.Cms.Engine.WebControls.Design.Selectors
{
	#region Unsorted members declarations
	public delegate void ChangedEventHandler(object sender, System.EventArgs e);
	#endregion
}
