/*
 * A template whose InstantiateIn adds no controls, so its container stays empty.
 */
using System;
using System.Web.UI;
using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine.WebControls
{
    [Obsolete("This class is obsolete. Please do not use it anymore.")]
	public class DefaultTemplate: ITemplate 
	{

		public void InstantiateIn(Control container)
		{
		}
	}
}
