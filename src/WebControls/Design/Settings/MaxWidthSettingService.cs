namespace Telerik.Cms.Engine.WebControls.Design.Settings
{
	using System.Web.UI;
	using System.Web.UI.WebControls;

	/// <summary>
	/// Provides logic for applying settings to content view.
	/// </summary>
	public class MaxWidthSettingService : IContentViewSettingService
	{
		#region Methods

		/// <summary>
		/// Applies the settings to HTML in response to events.
		/// </summary>		
		/// <param name="sender"></param>
		/// <param name="settingValue"></param>
		/// <param name="container"></param>
		/// <returns></returns>
		public virtual bool ApplySettings(ContentView sender, Telerik.Cms.Engine.Design.BaseSettingValue settingValue, Control container)
		{
			MaxWidthSetting.MaxWidthSettingValue value = settingValue as MaxWidthSetting.MaxWidthSettingValue;

			if(value != null)
			{
				WebControl webControl = value.FindControl<WebControl>(container);
				if(webControl != null)
				{
					// Visibility is applied even when the width is empty or invalid.
					webControl.Visible = value.TargetControlVisible;

					if(!string.IsNullOrEmpty(value.Width))
					{
						int width = 0;
						// The width must parse as a plain positive integer. Text such as "50%" or
						// "300px" fails to parse, so the width is left unchanged.
						int.TryParse(value.Width, out width);

						if(width > 0)
						{									
							// Images get only a width. Other controls also get a height computed
							// from the parsed width.
							webControl.Width = new Unit(value.Width);
							if(!(webControl is Image) && value.AutoCalculateHeight)
							{
								//set the height using the 4:3 ratio								
								webControl.Height = GetAspectHeight((int)webControl.Width.Value);
							}
						}
					}
				}				
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets the height of the aspect.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <returns></returns>
		private int GetAspectHeight(int width)
		{
			switch(width)
			{
				case 640: return 480;
				case 1024: return 768;
			}
			// The ratio is 4:3 using integer division. For example, 800 gives 600 and 801 gives
			// 600.
			return 3 * width / 4;
		}

		#endregion
	}
}
