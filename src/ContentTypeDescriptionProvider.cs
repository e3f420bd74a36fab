using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using Telerik.Localization;

namespace Telerik.Cms.Engine
{
	/// <summary>
	/// Provides meta data for all content types
	/// </summary>
	public class ContentTypeDescriptionProvider : TypeDescriptionProvider
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ContentTypeDescriptionProvider"/> class.
		/// </summary>
		public ContentTypeDescriptionProvider() : base( TypeDescriptor.GetProvider( typeof( object ) ) )
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ContentTypeDescriptionProvider"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		public ContentTypeDescriptionProvider( TypeDescriptionProvider parent )
			: base( parent )
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gets a custom type descriptor for the given type and object.
		/// </summary>
		/// <param name="instance">The instance of the type.</param>
		/// <returns>
		/// An <see cref="T:System.ComponentModel.ICustomTypeDescriptor"/> that can provide metadata for the type.
		/// </returns>
		public override ICustomTypeDescriptor GetExtendedTypeDescriptor( object instance )
		{
			// IContent instances get a descriptor from the manager of their own provider. Any
			// other object falls back to the parent provider.
			if ( instance is IContent )
			{
				// A new ContentManager is created on every call, so the provider is resolved by
				// name each time.
				ContentManager manager = new ContentManager( ( ( IContent )instance ).ProviderName );
				return manager.GetDescriptor( GetTypeDescriptor( instance ), ( IContent )instance );
			}
			else
			{
				return base.GetExtendedTypeDescriptor( instance );
			}
		}

		#endregion
	}


	/// <summary>
	/// Provides meta properties for IContent objects
	/// Merges IContent properties and IMetaInfo object for grid and form view
	/// </summary>
	public class ContentTypeDescriptor : CustomTypeDescriptor
	{
		#region Fields

		private IContent instance;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ContentTypeDescriptor"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="instance">The instance.</param>
		public ContentTypeDescriptor( ICustomTypeDescriptor parent, IContent instance )
			: base( parent )
		{
			this.instance = instance;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gets the properties.
		/// </summary>
		/// <returns></returns>
		public override PropertyDescriptorCollection GetProperties()
		{
			// Returns the type's own properties followed by one descriptor per meta key.
			PropertyDescriptorCollection basic = base.GetProperties();

			List<PropertyDescriptor> extended = new List<PropertyDescriptor>( basic.Count );

			foreach ( PropertyDescriptor d in basic )
				extended.Add( d );
			
			ContentManager manager = new ContentManager( instance.ProviderName );
			// Meta keys come from the instance's provider, not its type, so two items of one type
			// can expose different properties.
			foreach ( IMetaInfo info in manager.MetaKeys.Values )
			{
				extended.Add( new ContentPropertyDescriptor( info ) );
			}
			// The second argument makes the returned collection read-only.
			return new PropertyDescriptorCollection( extended.ToArray(), true );
		}

		#endregion
	}
}
