/*
 * Internal attributes whose Description is a resource key looked up in Resources.Messages.
 * WebSysDescriptionAttribute swaps the key for its text on first read, while WebSysTemplate looks
 * it up on every read. Each reports its base attribute type as TypeId.
 */
using System;
using System.ComponentModel;

namespace Telerik.Cms.Engine
{
	[AttributeUsage(AttributeTargets.All)]
	internal class WebSysDescriptionAttribute : DescriptionAttribute
	{
		private bool replaced;

		internal WebSysDescriptionAttribute(string key) : base(key)
		{
		}

		public override string Description
		{
			get
			{
				// The flag makes the swap happen once; a second lookup would use the resource text
				// itself as the key. A missing key makes GetString return null.
				if (!replaced)
				{
					replaced = true;
					DescriptionValue = Resources.Messages.ResourceManager.GetString(base.Description);
				}
				return base.Description;
			}
		}

		public override object TypeId
		{
			get { return typeof(DescriptionAttribute); }
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	internal class WebSysTemplate : Telerik.Web.EmbeddedTemplateAttribute
	{
		public WebSysTemplate(string resourceName, string description, string defaultExtPath, bool isFrontEnd, string lastModified)
			: base(resourceName, description, defaultExtPath, isFrontEnd, lastModified)
		{
		}

		public override string Description
		{
			get { return Resources.Messages.ResourceManager.GetString(base.Description); }
		}

		public override object TypeId
		{
			get { return typeof(Telerik.Web.EmbeddedTemplateAttribute); }
		}
	}
}
