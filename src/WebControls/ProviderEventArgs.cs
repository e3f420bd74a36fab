using System;

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// Helper event args derivative class to be used with the managers.
    /// </summary>
    public class ProviderEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only after construction; may be null if null is passed.
        /// </summary>
        private string selectedProviderName;

        /// <summary>
        /// Gets the selected provider name.
        /// </summary>
        /// <value>The name of the selected provider.</value>
        public string SelectedProviderName
        {
            get { return this.selectedProviderName; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProviderEventArgs"/> class.
        /// </summary>
        /// <param name="selectedProviderName">Name of the selected provider.</param>
        public ProviderEventArgs(string selectedProviderName)
        {
            this.selectedProviderName = selectedProviderName;
        }
    }
}
