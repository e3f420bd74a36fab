/*
 * Renders an unordered list of letter links and re-raises each link's click as the LetterCommand
 * event. CreateChildControls splits the alphabet resource on semicolons and adds one li with a
 * LinkButton per piece, then a final show-all item. Each button's command argument is its own
 * text, so handlers read the chosen letter from CommandArgument.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Telerik.Cms;
using Telerik.Cms.Engine;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine.WebControls
{
	public class ContentAlphabetLinks : CompositeControl
	{
		#region Events

		/// <summary>
		/// Key under which LetterCommand handlers are stored in the control's Events list.
		/// </summary>
		private static readonly object EventLetterCommand = new object();
		public event CommandEventHandler LetterCommand
		{
			add { this.Events.AddHandler(EventLetterCommand, value); }
			remove { this.Events.RemoveHandler(EventLetterCommand, value); }
		}

		protected virtual void OnLetterCommand(CommandEventArgs e)
		{
			// Nothing is raised when no handler is attached.
			CommandEventHandler eventHandler = (CommandEventHandler)this.Events[EventLetterCommand];
			if (eventHandler != null) eventHandler(this, e);
		}

		#endregion

		#region Declarations

		private string parameterValue;

		private string providerName;
		public string ProviderName
		{
			get { return this.providerName; }
			set { this.providerName = value; }
		}
		
		private string providerNameImpl;
		
		#endregion
		
		protected override HtmlTextWriterTag TagKey
		{
			get{return HtmlTextWriterTag.Ul;}
		}

		protected override void AddAttributesToRender(System.Web.UI.HtmlTextWriter writer)
		{
			if (string.IsNullOrEmpty(this.CssClass))
			{
				// The default is written into CssClass itself, so later reads return "alphabet"
				// too.
				this.CssClass = "alphabet";
			}

			writer.AddAttribute(HtmlTextWriterAttribute.Class, this.CssClass);
		}

		protected override void CreateChildControls()
		{
			this.Controls.Clear();

			string letters = Resources.Messages.AlphabetLetters;

			// Split keeps empty pieces, so "A;B;" yields three links, the last with empty text.
			foreach (string letter in letters.Split(';'))
			{
				this.CreateLetter(letter);
			}

			this.CreateLetter(Resources.Messages.ShowAllLetters);
		}
		
		private void CreateLetter(string letter)
		{
			HtmlGenericControl li = new HtmlGenericControl("li");
			this.Controls.Add(li);

			LinkButton letterLink = new LinkButton();
			letterLink.Text = letter;
			letterLink.CommandArgument = letter;
			letterLink.Command += new CommandEventHandler(letterLink_Command);
			li.Controls.Add(letterLink);
		}

		private void letterLink_Command(object sender, CommandEventArgs e)
		{
			this.OnLetterCommand(e);
		}
	}
}
